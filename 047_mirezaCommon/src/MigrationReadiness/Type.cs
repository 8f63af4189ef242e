namespace mireza.Common.MigrationReadiness
{
    /// <summary>
    /// The readiness message keys and setting-group prefixes that settings name through nameof in
    /// their [MigrationReadiness] attributes; each member name is the key itself.
    /// </summary>
    public enum Type
    {
        Settings_AppointmentCommonUidPrefixValue,
        Settings_AppointmentSubjectTag,
        Settings_ChangePasswordFirstLogin,
        Settings_CreateAllFolderLabels,
        Settings_ExcludedAttachmentExtensions,
        Settings_ExplodeLabels,
        Settings_General_DateRange,
        Settings_IsMultipleSourceAllowed,
        Settings_MessageLabels,
        Settings_MigrateAllCalendars,
        Settings_MigrateAppointmentsFrom,
        Settings_MigrateAppointmentsTo,
        Settings_MigrateAttachments,
        Settings_MigrateCalendarACLs,
        Settings_MigrateChatsFrom,
        Settings_MigrateChatsTo,
        Settings_MigrateEmailsFrom,
        Settings_MigrateEmailsTo,
        Settings_MigrateFilesFrom,
        Settings_MigrateFilesTo,
        Settings_MigrationFolders,
        Settings_ModifyMessages,
        Settings_PrefixCommonId,
        Settings_Prefix_Calendar,
        Settings_Prefix_Email,
        Settings_Prefix_System,
        Settings_Prefix_User,
        Settings_SendCalendarSharingNotifications,
        Settings_UseAlternateCalendarImport
    }
}

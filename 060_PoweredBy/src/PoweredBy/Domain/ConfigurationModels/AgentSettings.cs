namespace PoweredBy.Domain.ConfigurationModels
{
    /// <summary>
    /// Keys of the GroupWise platform: configuration setting names (ConfigurationMap) and settings
    /// section names (SettingsSection). A key equal to its member name is a setting or section of
    /// that name.
    /// </summary>
    public static class GroupwiseAgentSetting
    {
        public const string AddressBookMigration = "AddressBookMigration";
        public const string AdminDomainPath = "GroupWiseDomainPath";
        public const string AlternateMessageExport = "AlternateMessageExport";
        public const string ArchiveMigration = "ArchiveMigration";
        public const string CategoryLabels = "CategoryLabels";
        public const string Domain = "GroupWiseDomain";
        public const string ExcludedFrequentContactAddresses = "ExcludedFrequentContactAddresses";
        public const string ExcludedSyncAddresses = "ExcludedSyncAddresses";
        public const string ExportAllGroupMembers = "ExportAllGroupMembers";
        public const string GroupWiseAdminPort = "GroupWiseAdminPort";
        public const string GroupWiseArchiveName = "GroupWiseArchiveName";
        public const string GroupWiseArchiveNaming = "GroupWiseArchiveNaming";
        public const string GroupWiseDelegateUsers = "GroupWiseDelegateUsers";
        public const string GroupWiseFieldsLanguagePreference = "GroupWiseFieldsLanguagePreference";
        public const string GroupWiseFilters = "GroupWiseFilters";
        public const string GroupWiseMaintainCabinetNameInFolderHierarchy = "GroupWiseMaintainCabinetNameInFolderHierarchy";
        public const string GroupWiseMaxOverallAttachmentSize = "GroupWiseMaxOverallAttachmentSize";
        public const string GroupWiseMessageNotes = "GroupWiseMessageNotes";
        public const string GroupWiseMigrateAppointmentAttachments = "GroupWiseMigrateAppointmentAttachments";
        public const string GroupWiseServerMimeGeneration = "GroupWiseServerMimeGeneration";
        public const string GroupWiseServerPort = "GroupWiseServerPort";
        public const string GroupWiseSignature = "GroupWiseSignature";
        public const string GroupWiseUseMailExpandedRecipients = "GroupWiseUseMailExpandedRecipients";
        public const string LegacySettings = "LegacySettings";
        public const string MigrateSharedCalendars = "MigrateSharedCalendars";
        public const string MigrateSharedContacts = "MigrateSharedContacts";
        public const string PasswordKey = "GroupwisePassword";
        public const string PlainTextOnly = "PlainTextOnly";
        public const string ServerAddressKey = "GroupWiseServerAddress";
        public const string ServerDetails = "ServerDetails";
        public const string SystemAddressBookSyncType = "SystemAddressBookSyncType";
        public const string TrustedAppKey = "TrustedAppKey";
        public const string TrustedAppName = "TrustedAppName";
        public const string TrustedApplication = "TrustedApplication";
        public const string UserNameKey = "GroupwiseUserName";
    }

    /// <summary>
    /// Keys of the Lotus Notes platform: configuration setting names and settings section names.
    /// </summary>
    public static class LotusNotesAgentSetting
    {
        public const string ClientAuthorizationSettings = "ClientAuthorizationSettings";
        public const string IdFile = "NotesIdPath";
        public const string LotusAdminPassword = "NotesAdminPassword";
        public const string LotusAdminUsername = "NotesAdminUsername";
        public const string LotusNotesLogonType = "NotesLogonType";
        public const string LotusWindowsPassword = "NotesWindowsPassword";
        public const string LotusWindowsUserName = "NotesWindowsUserName";
        public const string ResourceDatabase = "NotesResourceDatabase";
        public const string ResourceDatabaseDetails = "ResourceDatabaseDetails";
        public const string ServerAddress = "NotesServerAddress";
        public const string ServerDetails = "ServerDetails";
        public const string UserDatabase = "NotesUserDatabase";
        public const string UserDatabaseDetails = "UserDatabaseDetails";
        public const string WindowsAuthorizationSettings = "WindowsAuthorizationSettings";
    }
}

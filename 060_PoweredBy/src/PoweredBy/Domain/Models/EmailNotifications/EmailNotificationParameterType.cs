/*
 * Lists the values an email notification template can have filled in, each tied by its
 * Localization attribute to the key of its display name.
 */
using System;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.Models.EmailNotifications;

public enum EmailNotificationParameterType
{
    [Localization("Common.Current_Date_Time")]
    CurrentDateTime,
    [Localization("Common.Machine_Name")]
    MachineName,
    [Localization("Common.Project_Name")]
    ProjectName,
    /// <summary>
    /// Removing this member would renumber the ones after it, since the values are implicit:
    /// BatchName is 4 and would become 3.
    /// </summary>
    [Localization("Common.Configuration_Name")]
    [Obsolete("ConfigurationName is obsolete. Use BatchName instead. This parameter is maintained only for backward compatibility with existing legacy data.")]
    ConfigurationName,
    [Localization("Common.Batch_Name")]
    BatchName,
    [Localization("Common.Project_Summary")]
    ProjectSummary,
    [Localization("Common.In_Progress_Migration_Summary")]
    InProgressMigrationSummary,
    [Localization("Common.Migration_Summary")]
    MigrationSummary,
    [Localization("Common.Failure_Reason")]
    FailureReason,
    [Localization("Common.Failed_Users_Summary")]
    FailedUsersSummary,
    [Localization("Common.User_Name")]
    UserName,
    [Localization("Common.Users_Summary")]
    UsersSummary
}

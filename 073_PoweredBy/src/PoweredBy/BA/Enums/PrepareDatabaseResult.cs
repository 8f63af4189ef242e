/*
 * Outcomes of database preparation: None is zero, then Success, then which preparation step
 * failed.
 */
using System.Diagnostics.CodeAnalysis;


namespace PoweredBy.BA.Enums;

public enum PrepareDatabaseResult
{
    None,
    Success,
    FailedCreateSqlLogin,
    FailedPrepareMainDatabase,
    FailedPrepareDomainDatabases,
    FailedPrepareConfigurationDatabases,
    FailedBackupDatabases
}

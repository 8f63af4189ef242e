/*
 * Readiness warnings as bit flags in a long-based enum.
 */
using System;

namespace mireza.Common
{
    /// <summary>
    /// Each member is its own power of two, 1 &lt;&lt; 0 through 1 &lt;&lt; 14, so values combine
    /// with |: ScanError | UserList is 1 + 128 = 129, and None (0) means no warning set.
    /// </summary>
    [Flags]
    public enum MigrationReadinessWarning : long
    {
        None = 0,

        ScanError = 1<<0,
        DriveSharingDiffers = 1 << 1,
        MigrateAllDriveItems = 1 << 2,
        MigrateItemsFromListedUsers = 1 << 3,
        MigrateNonOwnedFolderContents = 1 << 4,
        MigratingToNewAccount = 1 << 5,
        EnableDeltaDriveMigration = 1 << 6,
        UserList = 1 << 7,
        ExtraAccountsToMigrate = 1 << 8,
        MigrateMissingUsers = 1 << 9,
        MissingGroups = 1 << 10,
        MissingGroupMembers = 1 << 11,
        DomainReplacements = 1 << 12,
        ConflictedMigrateItemSettings = 1 << 13,
        MigrateToSameAccount = 1<<14
    }
}

using System;

namespace mireza.Common
{
    /// <summary>
    /// Bit flags, so combine them with |. The long base leaves room for up to 64 flags.
    /// </summary>
    [Flags]
    public enum MigrationReadinessWarning : long
    {
        None = 0,

        /// <summary>
        /// Each new flag must take the next unused shift; never reuse a bit, because stored values
        /// depend on it.
        /// </summary>
        ScanError = 1<<0,
        ExternalSharing = 1 << 1,
        MigrateAllDriveItems = 1 << 2,
        MigrateItemsFromListedUsers = 1 << 3,
        MigrateNonOwnedFolderContents = 1 << 4,
        AllowAlternateUser = 1 << 5,
        EnableDeltaDriveMigration = 1 << 6,
        UserList = 1 << 7,
        UserListExtras = 1 << 8,
        Users = 1 << 9,
        Groups = 1 << 10,
        GroupMembers = 1 << 11,
        AddressReplacements = 1 << 12,
        ConflictedSettings = 1 << 13,
        SameAccount = 1<<14
    }
}

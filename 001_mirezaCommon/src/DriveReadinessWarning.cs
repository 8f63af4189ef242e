/*
 * Warnings raised by a drive readiness check. Each value is a separate bit, so several warnings
 * can be combined in one value and tested one at a time.
 */
using System;

namespace mireza.Common {
  /// <summary>
  /// The Flags attribute and the power-of-two values let warnings combine, so ScanError |
  /// DriveSharing is 3.
  /// </summary>
  [Flags]
  public enum DriveReadinessWarning {
    None=0,
    ScanError = 1,
    
    DriveSharing = 2,
    NotMigratingAllDriveItems = 4,
    MigrateItemsFromListedUsersRun = 8,
    MigrateNonOwnedFolderContentsRun = 16,
    AllowAlternateUser = 32,
    EnableDeltaDriveMigration = 64,
    
    InvalidUsers = 128,
    InvalidExtraUsers = 256,
    NoMatchingUsers = 512,
    NoMatchingGroups = 1024,
    MissingGroupMembers = 2048,
    AddressReplacementsError = 4096,
    BothConflictedDriveItemsMigrationSettings = 8192,
    SameUserMigratedToSelf = 16384
  }
}

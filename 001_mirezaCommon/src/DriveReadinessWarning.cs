using System;

namespace mireza.Common {
  /// <summary>
  /// Each warning is its own bit, so several can be combined; None is zero and a new value needs
  /// the next unused power of two.
  /// </summary>
  [Flags]
  public enum DriveReadinessWarning {
    None=0,
    ScanError = 1,
    
    ExternalSharing = 2,
    MigrateAllDriveItems = 4,
    MigrateItemsFromListedUsers = 8,
    MigrateNonOwnedFolderContents = 16,
    AllowAlternateUser = 32,
    EnableDeltaDriveMigration = 64,
    
    UserList = 128,
    UserListExtras = 256,
    Users = 512,
    Groups = 1024,
    GroupMembers = 2048,
    AddressReplacements = 4096,
    ConflictedSettings = 8192,
    SameAccount = 16384
  }
}

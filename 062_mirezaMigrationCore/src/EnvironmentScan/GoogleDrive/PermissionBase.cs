/*
 * Declares two Drive permission records. SimpleDrivePermission is one permission entry with item
 * title, ids, scope, role, domain, external flags and an is-file flag. UniqueDrivePermission keeps
 * only user id, access level and the external-sharing flag.
 */
namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive {
  public class SimpleDrivePermission : PermissionBase {
    public string Title {
      get;
      set;
    }
    public string PermissionId {
      get;
      set;
    }
    public string UserId {
      get;
      set;
    }
    public string Scope {
      get;
      set;
    }
    public DriveAclEnum Role {
      get;
      set;
    }
    public string Domain {
      get;
      set;
    }
    public bool ExternallyShared {
      get;
      set;
    }
    public bool ExternallyOwned {
      get;
      set;
    }
    public bool IsFile {
      get;
      set;
    }

  }
  public class UniqueDrivePermission {
    public string UserId {
      get;
      set;
    }
    public DriveAclEnum Level {
      get;
      set;
    }
    public bool ExternallyShared {
      get;
      set;
    }


  }
}

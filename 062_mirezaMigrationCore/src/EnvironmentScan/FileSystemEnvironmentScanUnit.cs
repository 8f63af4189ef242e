/*
 * Extends the base scan unit with fourteen int properties, one per file system access right from
 * full control to take ownership. Each is set on its own, and neither constructor gives them a
 * value.
 */
using mireza.Migration.Core.EnvironmentScan.Validation;
using NLog;

namespace mireza.Migration.Core.EnvironmentScan {
  public class FileSystemEnvironmentScanUnit : BaseEnvironmentScanUnit {
    public int FullControl {
      get;
      set;
    }
    public int TraverseFolderExecuteFile {
      get;
      set;
    }
    public int ListFolderReadData {
      get;
      set;
    }
    public int ReadAttributes {
      get;
      set;
    }
    public int ReadExtendedAttributes {
      get;
      set;
    }
    public int CreateFilesWriteData {
      get;
      set;
    }
    public int CreateFoldersAppendData {
      get;
      set;
    }
    public int WriteAttributes {
      get;
      set;
    }
    public int WriteExtendedAttributes {
      get;
      set;
    }
    public int DeleteSubdirectoriesAndFiles {
      get;
      set;
    }
    public int Remove {
      get;
      set;
    }
    public int ReadPermissions {
      get;
      set;
    }
    public int ChangePermissions {
      get;
      set;
    }
    public int TakeOwnership {
      get;
      set;
    }

    /// <summary>
    /// Leaves every access-right property at zero.
    /// </summary>
    public FileSystemEnvironmentScanUnit() {
    }


    /// <summary>
    /// Passes the validation result on to the base unit; the access-right properties declared here
    /// still start at zero.
    /// </summary>
    public FileSystemEnvironmentScanUnit(ScanItemValidationResult validationResult)
      : base(validationResult) {
    }
  }
}

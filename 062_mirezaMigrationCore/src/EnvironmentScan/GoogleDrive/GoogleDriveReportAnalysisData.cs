/*
 * Adds Google Drive counters to the file report summary: externally shared and externally owned
 * folders and files, unique domain and external users, and users different from the owner.
 */
namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive {
  public class GoogleDriveReportAnalysisData : FileReportDataBase {
    public GoogleDriveReportAnalysisData()
      : base() {
    }

    /// <summary>
    /// Copies the base counters from data; the Drive counters declared here start at zero.
    /// </summary>
    public GoogleDriveReportAnalysisData(FileReportDataBase data)
      : base(data) {
    }


    public long FolderCountSharedExternally {
      get;
      set;
    }
    public long FileCountSharedExternally {
      get;
      set;
    }
    public long FolderCountOwnedExternally {
      get;
      set;
    }
    public long FileCountOwnedExternally {
      get;
      set;
    }

    public long UniqueDomainUsers {
      get;
      set;
    }
    public long UniqueExternalUsers { get; set; }
    
    public long UsersDifferentfromOwnerCount { get; set; }
  }
}

/*
 * One Google Drive file row of a scan report: title, user id, edit and total permission counts,
 * and flags for external sharing and ownership.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive {

  public class DriveFileReportItem : ReportItemBase {
    /// <summary>
    /// Tags the item with the Google Drive files report type through the base class, so callers
    /// need not set it.
    /// </summary>
    public DriveFileReportItem():base(global::MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType.GoogleDriveFilesReport) {
    }
    public string Title {
      get;
      set;
    }

    public string UserId {
      get;
      set;
    }

    public long PermissionCountEdit {
      get;
      set;
    }
    public long PermissionCountTotal {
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
  }
}

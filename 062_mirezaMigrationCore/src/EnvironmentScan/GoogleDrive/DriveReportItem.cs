/*
 * A Google Drive report row with parent ids and flags for Google document, migratable and
 * externally shared. Like DriveFileReportItem, its constructor tags it with the Google Drive files
 * report type.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive {
  public class DriveReportItem : ReportItemBase {
    public DriveReportItem() : base(global::MelveVia.Grpc.Common.Models.Enums.EnvironmentScanReportType.GoogleDriveFilesReport) {
    }

    public List<string> ParentIds {
      get;
      set;
    }

    public bool IsGoogleDocument {
      get;
      set;
    }

    public bool IsMigratable {
      get;
      set;
    }
    public bool IsExternallyShared {
      get;
      set;
    }

  }
}

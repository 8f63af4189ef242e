/*
 * Marked obsolete. Extends the Google Drive analysis summary with raw per-file rows, permissions,
 * unique permissions and per-user differences. It also adds counts of files and folders that are
 * too deep and the largest path depth.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive {
  [Obsolete]
  public class DriveReportAnalysisData : GoogleDriveReportAnalysisData {
    public List<UniqueDrivePermission> UniquePermissions {
      get;
      set;
    }

    public IEnumerable<DriveFileReportItem> Data {
      get;
      set;
    }

    public IEnumerable<DriveItemDifferences> Differences {
      get;
      set;
    }

    public IEnumerable<SimpleDrivePermission> Permissions {
      get;
      set;
    }

    public long FileCountTooDeep { get; set; }
    public long FolderCountTooDeep { get; set; }
    public long MaxPathDepth { get; set; }

  }
}

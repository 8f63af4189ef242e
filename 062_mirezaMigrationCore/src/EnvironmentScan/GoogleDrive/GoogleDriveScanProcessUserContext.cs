/*
 * Per-user Google Drive scan context, built from an item to scan and holding long values for
 * externally shared and externally owned items.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive {
  public class GoogleDriveScanProcessUserContext : ScanProcessUserContextBase {
    public long SharedExternally {
      get;
      set;
    }
    public long OwnedExternally {
      get;
      set;
    }

    /// <summary>
    /// A null item throws NullReferenceException before the base constructor runs.
    /// </summary>
    public GoogleDriveScanProcessUserContext(ItemToScan item)
      : base(item.ExportUserName, item.ImportUserName, item.Folder, item.ImportType) {
    }
  }
}

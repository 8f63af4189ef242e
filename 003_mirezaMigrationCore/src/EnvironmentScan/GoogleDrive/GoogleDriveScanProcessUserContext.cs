/*
 * Per-user context for a Google Drive scan, built from an ItemToScan and tracking counts of
 * externally shared and externally owned items.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Core.Jobs;

namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class GoogleDriveScanProcessUserContext: ScanProcessUserContextBase
    {
        /// <summary>
        /// Passes the item's export and import user names, folder and import type to the base; a
        /// null item throws.
        /// </summary>
        public GoogleDriveScanProcessUserContext(ItemToScan item) : base(item.ExportUserName, item.ImportUserName, item.Folder, item.ImportType)
        {
        }

        public long SharedExternally { get; set; }
        public long OwnedExternally { get; set; }
    }
}

/*
 * Describes a single list export: site and list, items per batch, flags for environment scan and
 * Google shared drive, the report item delegate, and the SharePoint scan context.
 */
using System;
using mireza.Migration.Core.EnvironmentScan.SharePoint;

namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
   public interface IMigrationExportConfiguration
   {
      int MaxItemsPerBatch { get; set; }
      string ListUrl { get; set; }
      string SiteUrl { get; }
      Guid ListId { get; }
      bool IsEnvironmentScan { get; set; }
      Delegates.ProcessReportItemDelegate ProcessItem { get; set; }
      SharePointScanProcessUserContext SharePointUserContext { get; set; }
      bool IsGoogleSharedDrive { get; set; }
   }
}

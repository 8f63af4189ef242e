/*
 * Declares an export service that creates and deletes queue containers and processes an export
 * configuration. It also exposes the highest list item id and string-to-int maps for groups and
 * users.
 */
using System.Collections.Generic;
using mireza.Migration.Core.EnvironmentScan.SharePoint;

namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
   // ReSharper disable UnusedMemberInSuper.Global
   public interface IMigrationApiExportService
   {
      void DeleteQueueContainers();
      void Process(IMigrationExportConfiguration migrationExportConfiguration);
      int MaxListItemId { get; set; }
      Dictionary<string, int> Groups { get; }
      Dictionary<string, int> Users { get; }
      void CreateQueueContainers();
   }
}

/*
 * Declares batch handling for exporting file versions: adding a file's total size and count,
 * listing partial and completed batches, and clearing them.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
   public interface IExportBatchManager
   {
      void ProcessAllFileVersions(string id, long fileVersionsTotalSize, int fileVersionsTotalCount);
      List<string> PartialBatches();
      List<string> CompletedBatches();
      void ClearBatches();
   }
}

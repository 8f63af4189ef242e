/*
 * Wraps the list of earlier scan files. PreviousItems is not initialised here, so it stays null
 * until a caller assigns it.
 */
using System.Collections.Generic;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class EnvironmentScanHistoryModel
    {
        public EnvironmentScanHistoryModel()
        {
        }

        public List<EnvironmentScanHistoryItemModel> PreviousItems { get; set; }
    }
}

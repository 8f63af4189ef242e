/*
 * Describes one earlier scan file: its name, where it is stored, and the file's date.
 */
using System;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class EnvironmentScanHistoryItemModel
    {
        public EnvironmentScanHistoryItemModel()
        {
        }

        public string Name { get; set; }

        public string Location { get; set; }

        public DateTime FileDate { get; set; }
    }
}

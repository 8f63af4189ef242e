/*
 * Mutable holder pairing an export identifier with its start time; the parameterless constructor
 * leaves the id null and the date at DateTime.MinValue.
 */
using System;

namespace mireza.Migration.Google.Vault
{
    internal class ExportQueueData
    {
        private string _exportId;
        private DateTime _exportStartDate;

        public ExportQueueData()
        {

        }

        public string ExportId { get => _exportId; set => _exportId = value; }
        public DateTime ExportStartDate { get => _exportStartDate; set => _exportStartDate = value; }
    }
}

/*
 * Describes one account to scan and the event data raised when it finishes. ItemToScan holds
 * source and target users and types, archive path, password and per-category scan flags under a
 * key that the stats aggregators use to find per-user totals.
 */
using MelveVia.Grpc.Common.Models;
using System;

namespace mireza.Migration.Core.EnvironmentScan
{
    public class ItemScanCompletedEventArgs : EventArgs
    {
        public Guid ItemKey { get; set; }

        public string Name { get; set; }
    }

    public class ItemToScan
    {
        /// <summary>
        /// Each new instance gets a fresh random key, so two items built for the same user are
        /// tracked separately.
        /// </summary>
        public Guid ItemKey { get; set; } = Guid.NewGuid();
        public string Folder { get; set; }
        public string ExportUserName { get; set; }
        public string ImportUserName { get; set; }

        public String ImportType { get; set; }
        public string ExportType { get; set; }
        public string ArchivePath { get; set; }
        public string Password { get; set; }

        public bool ScanEmails { get; set; }
        public bool ScanCalendar { get; set; }
        public bool ScanTasks { get; set; }
        public bool ScanContacts { get; set; }
        public bool ScanNotes { get; set; }


        /// <summary>
        /// Returns ExportUserName, which is null when unset.
        /// </summary>
        public override string ToString() => ExportUserName;
    }
}

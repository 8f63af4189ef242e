using System;

namespace MelveVia.Grpc.Common.Models.Events
{
    /// <summary>
    /// A secondary service stopped the items of one migration.
    /// </summary>
    public class MigrationStoppedEventArgs : EventArgs
    {
        public string MigrationId { get; set; }
        public string MachineName { get; set; }
    }
}

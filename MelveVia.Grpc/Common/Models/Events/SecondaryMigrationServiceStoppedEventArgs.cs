using System;

namespace MelveVia.Grpc.Common.Models.Events
{
    /// <summary>
    /// A secondary service stopped.
    /// </summary>
    public class SecondaryMigrationServiceStoppedEventArgs : EventArgs
    {
        public string ServiceId { get; set; }
        public string SlaveName { get; set; }
        public DateTime Timestamp { get; set; }
    }
}

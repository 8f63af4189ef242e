/*
 * Describes one remote machine by its name, status, version, task and worker counts, the last
 * migration start in UTC, its uptime as text and any pending operation.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace PoweredBy.Web.Models
{
    public class RemoteConnectionModel
    {
        public string MachineName { get; set; }
        public DateTime LastMigrationStartTimeUtc { get; set; }
        public string Uptime { get; set; }
        public int NumberOfRunningTasks { get; set; }
        public int ActiveProcessWorkers { get; set; }
        public SecondaryServiceStatus Status { get; set; }
        public string Version { get; set; }
        public PendingOperation PendingOperation { get; set; }
    }
}

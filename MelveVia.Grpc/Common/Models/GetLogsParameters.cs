using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.IO;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Which logs to download from a migration service, and the stream the client writes them to.
    /// </summary>
    public class GetLogsParameters
    {
        public LogType LogType { get; set; }
        public string ApplicationName { get; set; }
        public string ConfigurationId { get; set; }
        public string ConfigurationName { get; set; }
        public Guid CustomerId { get; set; }
        public string ExportUserName { get; set; }
        public bool ParallelMigrationMode { get; set; }
        public ParallelMigrationType ParallelMigrationType { get; set; }

        /// <summary>
        /// Where the downloaded logs are written; not sent over the channel.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Stream Stream { get; set; }
    }
}

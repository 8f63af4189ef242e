using MelveVia.Grpc.Common.Models;
using System;
using mireza.Migration.Core.EnvironmentScan;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Command starting an environment scan of the export domain for a configuration, with scan
    /// options.
    /// </summary>
    public class EnvironmentScanRequest
    {
        public Guid ConfigurationId { get; set; }
        public string ExportDomainName { get; set; }
        public Guid CustomerId { get; set; }
        public Guid UserId { get; set; }
        // The options are a subclass per source (ImapScanEnvironmentOptions...), whose type gives the
        // report type: the JSON channel carries it as $type (only BaseScanEnvironmentOptions types bind).
        [Newtonsoft.Json.JsonProperty(TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto)]
        public BaseScanEnvironmentOptions Options { get; set; }
    }
}

/*
 * Bundles what a dispatch call needs: the configuration, the names used for bucket paths, the
 * migration start date, which kind of files to send, the SlaveId and the trace type.
 */
using mireza.Migration.Core;
using System;

namespace PoweredBy.MigrationInterface.Models
{
    public class CloudStorageDispatchParameters
    {
        public Configuration Configuration { get; set; }
        public string DomainName { get; set; }
        public string ConfigurationName { get; set; }
        public string ParentConfigurationName { get; set; }
        public DateTime StartMigrationDate { get; set; }
        public DispatchFilesType DispatchType { get; set; }
        public string SlaveId { get; set; }
        public CloudStorageTraceType TraceType { get; set; }
    }
}

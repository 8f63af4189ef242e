/*
 * NServiceBus message asking for the scan status of one configuration and customer, optionally
 * including the per-test results.
 */
using System;

namespace PoweredBy.MigrationInterface.NServiceBus.DriveReadiness
{
    public class DriveReadinessScanStatusRequest : global::NServiceBus.IMessage
    {
        public Guid ConfigurationId { get; set; }

        public Guid CustomerId { get; set; }

        public bool IncludeTests { get; set; }
    }
}

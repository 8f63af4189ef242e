/*
 * Command naming, by configuration Guid, the environment scan to stop.
 */
using NServiceBus;
using System;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class StopEnvironmentScanRequest : ICommand
    {
        public Guid ConfigurationId { get; set; }
    }
}

using NServiceBus;
using System;

namespace PoweredBy.MigrationInterface.NServiceBus.CoExistence
{
    /// <summary>
    /// Command to stop Office coexistence for the given configuration.
    /// </summary>
    public class StopOfficeCoExistence : global::NServiceBus.ICommand
    {
        public string Id { get; set; }
        public Guid ConfigurationId { get; set; }
    }
}

/*
 * NServiceBus command that names a migration for trace-file dispatch by id, configuration and
 * parent configuration names, domain, customer and migration start date.
 */
using System;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class DispatchMigrationTraceFilesCommand : global::NServiceBus.ICommand
    {
        public string MigrationId { get; set; }

        public string ConfigurationName { get; set; }

        public string ParentConfigurationName { get; set; }

        public string DomainName { get; set; }

        public Guid CustomerId { get; set; }

        public DateTime StartMigrationDate { get; set; }
    }
}

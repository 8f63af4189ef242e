/*
 * Bus command describing a migration-history export. CustomerId and ProjectId are nullable, and
 * IdItems holds a list of string item ids.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using System;
    using System.Collections.Generic;
    using global::NServiceBus;

    public class ExportMigrationHistoryCommand : ICommand
    {
        public ExportMigrationHistoryCommand()
        {
        }

        public Guid? CustomerId { get; set; }
        public Guid? ProjectId { get; set; }
        public string ImportDomain { get; set; }
        public List<string> IdItems { get; set; }
    }
}

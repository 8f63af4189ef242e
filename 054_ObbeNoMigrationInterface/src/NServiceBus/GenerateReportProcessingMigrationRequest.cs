/*
 * Bus command that identifies one migration item, by configuration id and item id, for report
 * generation.
 */
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using System;
    using global::NServiceBus;

    public class GenerateReportProcessingMigrationRequest : ICommand
    {
        public GenerateReportProcessingMigrationRequest()
        {
        }

        public Guid ConfigurationId { get; set; }
        public string MigrationItemId { get; set; }
    }
}

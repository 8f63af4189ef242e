/*
 * Command that SlaveClient.Stop sends to halt a whole migration, identified only by its id.
 */
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class SlaveStopOverallMigrationCommand : ICommand
    {
        public string MigrationId { get; set; }
    }
}

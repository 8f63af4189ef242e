/*
 * Command naming the application whose migration should stop.
 */
using NServiceBus;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class StopMigrationCommand : ICommand
    {
        public string ApplicationName { get; set; }
    }
}

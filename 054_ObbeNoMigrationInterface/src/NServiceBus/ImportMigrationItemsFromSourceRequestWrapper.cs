/*
 * Bus message that wraps an ImportMigrationItemsFromSourceRequest so it can be sent through the
 * bus.
 */
using MelveVia.Grpc.Common.Models;
namespace PoweredBy.MigrationInterface.NServiceBus
{
    using global::NServiceBus;
    using PoweredBy.Common.Requests;

    public class ImportMigrationItemsFromSourceRequestWrapper : IMessage
    {
        public ImportMigrationItemsFromSourceRequestWrapper()
        {
        }

        public ImportMigrationItemsFromSourceRequest Request { get; set; }
    }
}

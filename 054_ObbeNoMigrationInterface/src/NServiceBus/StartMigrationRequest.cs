
/*
 * Plain request model holding a migration id. Unlike the bus types here, it implements no
 * NServiceBus message interface.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class StartMigrationRequest
    {
        public string MigrationId { get; set; }
    }
}

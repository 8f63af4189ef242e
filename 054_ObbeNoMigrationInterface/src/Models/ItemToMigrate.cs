namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// One item to migrate within a migration process, identified by Id.
    /// </summary>
    public class ItemToMigrate
    {
        public ItemToMigrate()
        {
        }

        public string MigrationProcessId { get; set; }
        public string Id { get; set; }
        public bool PreMigrationStepFail { get; set; }
        public bool EnableTrace { get; set; }
    }
}

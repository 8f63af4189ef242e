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
        /// <summary>Which parallel part of the item this is; None for the whole item.</summary>
        public Enums.ParallelMigrationType ParallelMigrationType { get; set; }
        /// <summary>Only the item's failed items are migrated again.</summary>
        public bool RetryFailedItemsMode { get; set; }
    }
}

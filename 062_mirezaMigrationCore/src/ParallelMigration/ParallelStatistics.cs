using MelveVia.Grpc.Common.Models.Enums;

namespace mireza.Migration.Core.ParallelMigration
{
    /// <summary>
    /// One row of a migration's "ParallelStatistics" table: the run of one user's migration on a
    /// secondary service (SlaveId), with its state, result and item counts.
    /// </summary>
    public class ParallelStatistics
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string SlaveId { get; set; }
        public long SizeImported { get; set; }
        public DateTime? StartedOnUtc { get; set; }
        public DateTime? CompletedOnUtc { get; set; }
        public ResultStatus ResultStatus { get; set; }
        public MigrationState State { get; set; }
        public string Status { get; set; }
        public ParallelMigrationType ParallelMigrationType { get; set; }
        public string TypesToMigrate { get; set; }
        public int TotalImportSuccess { get; set; }
        public int TotalImportFailure { get; set; }
        public int TotalExportSuccess { get; set; }
        public int TotalExportFailure { get; set; }
    }
}

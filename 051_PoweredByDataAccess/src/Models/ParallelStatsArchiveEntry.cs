/*
 * Archived statistics of one user's parallel migration: imported size, start and completion times,
 * result status, state, status text, migration type, and import and export success and failure
 * counts.
 */
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;

namespace PoweredBy.DataAccess.Models;

public class ParallelStatsArchiveEntry
{
    public int Id { get; set; }
    public long SizeImported { get; set; }
    /// <summary>
    /// Start and completion times are plain strings, so nothing here parses or checks them.
    /// </summary>
    public string StartedOnUtc { get; set; }
    public string CompletedOnUtc { get; set; }
    public ResultStatus ResultStatus { get; set; }
    public MigrationState State { get; set; }
    public string Status { get; set; }
    public ParallelMigrationType ParallelMigrationType { get; set; }
    public string UserId { get; set; }
    public string TypesToMigrate { get; set; }
    public int TotalImportSuccess { get; set; }
    public int TotalImportFailure { get; set; }
    public int TotalExportSuccess { get; set; }
    public int TotalExportFailure { get; set; }
}

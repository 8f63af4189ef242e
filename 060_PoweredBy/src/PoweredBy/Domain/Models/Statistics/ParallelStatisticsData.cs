using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;

namespace PoweredBy.Domain.Models.Statistics;

/// <summary>
/// Figures for one parallel migration run, holding both the raw imported size and its display text,
/// with separate success and failure counts for import and export.
/// </summary>
public class ParallelStatisticsData
{
    /// <summary>
    /// Gets or sets size imported.
    /// </summary>
    public long SizeImported { get; set; }

    /// <summary>
    /// Gets or sets size imported formatted.
    /// </summary>
    public string SizeImportedFormatted { get; set; }

    /// <summary>
    /// Gets or sets migration start date time.
    /// </summary>
    public DateTime? StartedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets migration stop date time.
    /// </summary>
    public DateTime? CompletedOnUtc { get; set; }

    /// <summary>
    /// Gets or sets result status.
    /// </summary>
    public ResultStatus ResultStatus { get; set; }

    /// <summary>
    /// Gets or sets state.
    /// </summary>
    public MigrationState State { get; set; }

    /// <summary>
    /// Gets or sets migration status.
    /// </summary>
    public string Status { get; set; }

    /// <summary>
    /// Gets or sets parallel migration type.
    /// </summary>
    public ParallelMigrationType ParallelMigrationType { get; set; }

    /// <summary>
    /// Gets or sets parallel types to migrate.
    /// </summary>
    public string TypesToMigrate { get; set; }

    /// <summary>
    /// Gets or sets total import success.
    /// </summary>
    public int TotalImportSuccess { get; set; }

    /// <summary>
    /// Gets or sets total import failures.
    /// </summary>
    public int TotalImportFailure { get; set; }

    /// <summary>
    /// Gets or sets total export success.
    /// </summary>
    public int TotalExportSuccess { get; set; }

    /// <summary>
    /// Gets or sets total export failures.
    /// </summary>
    public int TotalExportFailure { get; set; }
}

using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using System;

namespace PoweredBy.DataAccess.Models;

/// <summary>
/// Overview row for one batch of a project connection with its source and destination sides.
/// </summary>
public class ProjectConnectionBatchesOverviewEntry
{
    public int ProjectConnectionId { get; set; }
    public Guid ProjectId { get; set; }
    public string ProjectName { get; set; }
    public Guid ConfigurationId { get; set; }
    public MigrationPhase MigrationPhase { get; set; }
    public string BatchName { get; set; }
    /// <summary>
    /// Nullable because a row may have no creation date.
    /// </summary>
    public DateTime? CreatedOn { get; set; }
    public MigrationItemsBatchType MainBatchType { get; set; }
    public string SourceDomain { get; set; }
    public string SourceName { get; set; }
    public int SourceConnectionId { get; set; }
    /// <summary>
    /// Source and destination platform ids are typed as export and import platform enums.
    /// </summary>
    public MigrationPlatformExport SourcePlatformId { get; set; }
    public string DestinationDomain { get; set; }
    public string DestinationName { get; set; }
    public int DestinationConnectionId { get; set; }
    public MigrationPlatformImport DestinationPlatformId { get; set; }
    public string LicenseKey { get; set; } = string.Empty;
    public string Tags { get; set; }
    /// <summary>
    /// Null when the connection batch has no migration process state.
    /// </summary>
    public MigrationProcessState? ConnectionBatchLatestMigrationProcessState { get; set; }
    /// <summary>
    /// The batch's item types as stored (the numbers of MigrationItemsBatchType, comma-separated);
    /// null when the row does not carry them, and the batch page then reads the configuration's type.
    /// </summary>
    public string BatchTypes { get; set; }
    /// <summary>
    /// The configuration's status key (for example "Status_Created").
    /// </summary>
    public string Status { get; set; }
    /// <summary>
    /// Number of stored archives of the batch; null when the row has none.
    /// </summary>
    public int? Archive { get; set; }
}

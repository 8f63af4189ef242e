using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using PoweredBy.Common.Models;

namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A stored migration configuration of a project: the serialized engine configuration, its
/// source and destination connections, its place in a batch hierarchy (ParentId) and its state.
/// Phase and batch type are stored as smallint.
/// </summary>
public class ConfigurationEntry : EntityBase<Guid>
{
    public Guid ProjectId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Configuration { get; set; }
    public Guid? ParentId { get; set; }
    public int? SourceConnectionId { get; set; }
    public int? DestinationConnectionId { get; set; }
    public MigrationPhase? MigrationPhase { get; set; }
    public MigrationItemsBatchType? MigrationItemsBatchType { get; set; }
    public ConfigurationType ConfigurationType { get; set; }
    public string Status { get; set; }
    public string Tags { get; set; }
    public int UpgradeState { get; set; }
    public string Domain { get; set; }
    public bool IsDeleted { get; set; }
    public bool MarkedForDeletion { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public Guid ChangedBy { get; set; }
    public DateTime ChangedOn { get; set; }
}

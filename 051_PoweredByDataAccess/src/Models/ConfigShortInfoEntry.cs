/*
 * Brief record of a configuration: its name, owning customer and project, whether the project is
 * archived, optional source and destination connection ids, and a domain-scan flag.
 */
using System;

namespace PoweredBy.DataAccess.Models;

public class ConfigShortInfoEntry
{
    public string Name { get; set; }
    public Guid CustomerId { get; set; }
    public Guid ProjectId { get; set; }
    public Guid ConfigurationId { get; set; }
    public bool IsProjectArchived { get; set; }
    public int? SourceConnectionId { get; set; }
    public int? DestinationConnectionId { get; set; }
    public bool DomainScanEnvironment { get; set; }
}

/*
 * Records one migration service instance: service id, version, state and last update time. Its
 * strings default to empty.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;

namespace PoweredBy.DataAccess.Models;

public class MigrationServiceEntry
{
    public int Id { get; set; }
    public string ServiceId { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public MigrationServiceState State { get; set; }
    public DateTime UpdatedOn { get; set; }
}

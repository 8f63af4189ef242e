using mireza.Migration.Core;
using System;

namespace PoweredBy.DataAccess.Models;

/// <summary>
/// Stored connection to a platform, with its settings and tags kept as strings.
/// </summary>
public class PlatformConnectionEntry : EntityBase<int>
{
    public Guid CustomerId { get; set; }
    /// <summary>
    /// Platform is a plain int id here, not an enum.
    /// </summary>
    public int Platform { get; set; }
    public string Domain { get; set; }
    public string Name { get; set; }
    public PlatformConnectionType ConnectionType { get; set; }
    public string Settings { get; set; }
    public PlatformConnectionStatus TestStatus { get; set; }
    /// <summary>
    /// Version the connection was migrated from.
    /// </summary>
    public string MigratedFromVersion { get; set; }
    public string Tags { get; set; }

    /// <summary>
    /// How many projects use the connection (filled when the connection is read by id).
    /// </summary>
    public int NumberOfConnectedProjects { get; set; }
    public DateTime CreatedOn { get; set; }
}

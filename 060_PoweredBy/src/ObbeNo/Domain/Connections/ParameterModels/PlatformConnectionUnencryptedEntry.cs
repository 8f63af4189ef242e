/*
 * Holds one platform connection record in plain form, with its identity, customer, name, status
 * and tags, plus connection details typed by the generic parameter.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.ConfigurationModels.Connections;

namespace PoweredBy.Domain.Connections.ParameterModels;

/// <summary>
/// The type argument must derive from ConnectionsDetailsBase, which lets one entry type carry the
/// details of any connection kind.
/// </summary>
public class PlatformConnectionUnencryptedEntry<TConnectionDetails> where TConnectionDetails : ConnectionsDetailsBase
{
    public PlatformConnectionType ConnectionType { get; set; }
    public DateTime CreatedOn { get; set; }
    public Guid CustomerId { get; set; }
    /// <summary>
    /// Domain, Name and Settings are required, so an object initializer that omits any of them
    /// fails to compile.
    /// </summary>
    public required string Domain { get; set; }
    public int Id { get; set; }
    public string MigratedFromVersion { get; set; }
    public required string Name { get; set; }
    public int Platform { get; set; }
    public required TConnectionDetails Settings { get; set; }
    public string Tags { get; set; }
    public PlatformConnectionStatus TestStatus { get; set; }
}

namespace PoweredBy.DataAccess.Models;

/// <summary>
/// The registration of the primary migration service: where it listens, on which host, and when
/// it last renewed its claim (Timestamp, UTC).
/// </summary>
public class MasterRegistryEntry
{
    public string MasterEndpoint { get; set; }
    public string HostName { get; set; }
    public string PrimaryServiceUrl { get; set; }
    public DateTime Timestamp { get; set; }
}

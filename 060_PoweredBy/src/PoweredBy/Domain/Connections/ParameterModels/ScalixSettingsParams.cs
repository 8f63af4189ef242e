/*
 * Plain holder for Scalix connection input; every string defaults to empty rather than null.
 */
namespace PoweredBy.Domain.Connections.ParameterModels;

public class ScalixSettingsParams : IPlatformConnectionSettingsParams
{
    public string AdminPassword { get; set; } = string.Empty;
    public string AdminUsername { get; set; } = string.Empty;
    public string ServerAddress { get; set; } = string.Empty;
    public string ServerNames { get; set; } = string.Empty;
    public string TestUsername { get; set; } = string.Empty;
}

namespace PoweredBy.Domain.Connections.ParameterModels;

/// <summary>
/// Marker of the per-platform parameter sets that a connection service resolves into connection
/// details (see PlatformConnectionServiceBase).
/// </summary>
public interface IPlatformConnectionSettingsParams
{
}

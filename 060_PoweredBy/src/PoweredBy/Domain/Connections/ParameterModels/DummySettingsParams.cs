/*
 * Has no members and carries only the IPlatformConnectionSettingsParams marker.
 */
namespace PoweredBy.Domain.Connections.ParameterModels;

public class DummySettingsParams : IPlatformConnectionSettingsParams
{
    public DummySettingsParams() { }
}

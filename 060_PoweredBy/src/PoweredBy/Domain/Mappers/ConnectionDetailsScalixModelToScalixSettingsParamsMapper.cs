/*
 * Maps stored Scalix connection details back into Scalix settings parameters, reversing
 * ScalixConnectionService.ResolveConnectionSettings.
 */
using mireza.Common.Mappers;

using PoweredBy.Domain.Connections.ParameterModels;
using PoweredBy.Domain.ConfigurationModels.Connections;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsScalixModelToScalixSettingsParamsMapper
    : IMappingService<ConnectionDetailsScalixModel, ScalixSettingsParams>
{
    public ScalixSettingsParams Map(ConnectionDetailsScalixModel source)
    {
        // Password and Username return to AdminPassword and AdminUsername; the other three fields
        // share names on both sides.
        return new ScalixSettingsParams
        {
            AdminPassword = source.Password,
            AdminUsername = source.Username,
            ServerAddress = source.ServerAddress,
            ServerNames = source.ServerNames,
            TestUsername = source.TestUserName
        };
    }
}

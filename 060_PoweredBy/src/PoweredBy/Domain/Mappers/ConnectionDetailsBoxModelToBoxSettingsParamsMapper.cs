/*
 * Copies Box connection details into settings parameters with no checks. JWTConfigurationFile
 * feeds JwtConfigurationFile, and TestUserName feeds TestUsername.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsBoxModelToBoxSettingsParamsMapper : IMappingService<ConnectionDetailsBoxModel, BoxSettingsParams>
{
    /// <summary>
    /// Null values pass through unchanged.
    /// </summary>
    public BoxSettingsParams Map(ConnectionDetailsBoxModel source)
    {
        return new BoxSettingsParams
        {
            AdminEmail = source.AdminEmail,
            JwtConfigurationFile = source.JWTConfigurationFile,
            TestUsername = source.TestUserName
        };
    }
}

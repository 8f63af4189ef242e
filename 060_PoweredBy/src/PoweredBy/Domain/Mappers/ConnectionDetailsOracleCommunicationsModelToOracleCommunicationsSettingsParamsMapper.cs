/*
 * Maps stored Oracle Communications connection details back into settings parameters, the inverse
 * of OracleCommunicationsConnectionService.ResolveConnectionSettings.
 */
using mireza.Common.Mappers;

using PoweredBy.Domain.Connections.ParameterModels;
using PoweredBy.Domain.ConfigurationModels.Connections;

namespace PoweredBy.Domain.Mappers;

/// <summary>
/// Provides mapping functionality that converts ConnectionDetailsOracleCommunicationsModel 
/// configuration objects into OracleCommunicationsSettingsParams connection parameter objects
/// </summary>
public class ConnectionDetailsOracleCommunicationsModelToOracleCommunicationsSettingsParamsMapper
    : IMappingService<ConnectionDetailsOracleCommunicationsModel, OracleCommunicationsSettingsParams>
{
    /// <inheritdoc />
    public OracleCommunicationsSettingsParams Map(ConnectionDetailsOracleCommunicationsModel source)
    {
        // The field renames mirror the service: AdminName becomes AdminUsername, Port becomes
        // ServerPort and TestName becomes TestUsername. The other five fields keep their names,
        // and each value is copied as is.
        return new OracleCommunicationsSettingsParams
        {
            AdminPassword = source.AdminPassword,
            AdminUsername = source.AdminName,
            AuthenticationType = source.AuthenticationType,
            ServerAddress = source.ServerAddress,
            ServerPort = source.Port,
            StartTls = source.StartTls,
            TestPassword = source.TestPassword,
            TestUsername = source.TestName
        };
    }
}

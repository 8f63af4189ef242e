/*
 * Copies Google Apps connection details into Google Workspace settings parameters with no
 * validation.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsGoogleAppsModelToGoogleWorkspaceSettingsParamsMapper : IMappingService<ConnectionDetailsGoogleAppsModel, GoogleWorkspaceSettingsParams>
{
    /// <summary>
    /// AdminUsername feeds AdminUserName and ServiceAccountEmailAddress feeds ServiceAccountEmail.
    /// The authentication method, key paths and limited-scopes setting copy unchanged, so nulls
    /// pass through as they are.
    /// </summary>
    public GoogleWorkspaceSettingsParams Map(ConnectionDetailsGoogleAppsModel source)
    {
        return new GoogleWorkspaceSettingsParams
        {
            AdminUserName = source.AdminUsername,
            DomainName = source.DomainName,
            GoogleAuthenticationMethod = source.GoogleAuthenticationMethod,
            JsonKeyPath = source.JsonKeyPath,
            PrivateKeyPath = source.PrivateKeyPath,
            ServiceAccountEmail = source.ServiceAccountEmailAddress,
            GoogleMailLimitedScopes = source.GoogleMailLimitedScopes
        };
    }
}

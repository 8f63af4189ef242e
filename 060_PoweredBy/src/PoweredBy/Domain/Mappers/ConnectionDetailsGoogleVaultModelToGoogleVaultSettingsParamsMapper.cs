/*
 * Copies Google Vault connection details into settings parameters with no validation.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsGoogleVaultModelToGoogleVaultSettingsParamsMapper : IMappingService<ConnectionDetailsGoogleVaultModel, GoogleVaultSettingsParams>
{
    /// <summary>
    /// The source's AdminUsername is written to AdminEmail. ServiceAccountEmailAddress feeds
    /// ServiceAccountEmail. Both key paths and the limited-scopes flag copy unchanged, whatever the
    /// authentication method.
    /// </summary>
    public GoogleVaultSettingsParams Map(ConnectionDetailsGoogleVaultModel source)
    {
        return new GoogleVaultSettingsParams
        {
            AdminEmail = source.AdminUsername,
            DomainName = source.DomainName,
            GoogleAuthenticationMethod = source.GoogleAuthenticationMethod,
            JsonKeyPath = source.JsonKeyPath,
            PrivateKeyPath = source.PrivateKeyPath,
            ServiceAccountEmail = source.ServiceAccountEmailAddress,
            GoogleMailLimitedScopes = source.GoogleMailLimitedScopes
        };
    }
}

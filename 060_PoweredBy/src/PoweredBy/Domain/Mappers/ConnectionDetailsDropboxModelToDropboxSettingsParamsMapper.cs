/*
 * Copies Dropbox connection details into settings parameters with no validation. The source's
 * AdminEmail is written to TeamAdminEmailAddress.
 */
using mireza.Common.Mappers;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.ParameterModels;

namespace PoweredBy.Domain.Mappers;

public class ConnectionDetailsDropboxModelToDropboxSettingsParamsMapper : IMappingService<ConnectionDetailsDropboxModel, DropboxSettingsParams>
{
    /// <summary>
    /// Nulls pass through as they are.
    /// </summary>
    public DropboxSettingsParams Map(ConnectionDetailsDropboxModel source)
    {
        return new DropboxSettingsParams
        {
            AuthorisationCode = source.AuthorisationCode,
            TeamAdminEmailAddress = source.AdminEmail,
            TestUserName = source.TestUserName
        };
    }
}

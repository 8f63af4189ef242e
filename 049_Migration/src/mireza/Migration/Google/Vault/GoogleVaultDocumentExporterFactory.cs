/*
 * Creates a GoogleVaultDocumentExporter for each message id, reusing one configuration, user and
 * optional dbAccess held since construction; configuration and user must be non-null.
 */
using mireza.Common;

using mireza.Migration.Core;

namespace mireza.Migration.Google.Vault;

public class GoogleVaultDocumentExporterFactory : IGoogleVaultDocumentExporterFactory
{
    private Configuration _configuration;
    private UserConfiguration userConfiguration;
    private IDbAccess dbAccess;

    public GoogleVaultDocumentExporterFactory(Configuration configuration, UserConfiguration userConfiguration, IDbAccess dbAccess = null)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));

        _configuration = configuration;

        this.userConfiguration = userConfiguration;
        this.dbAccess = dbAccess;
    }

    /// <summary>
    /// When dbAccess is null, each new exporter builds its own store.
    /// </summary>
    public IGoogleVaultDocumentExporter CreateExporter(string messageId)
    {
        return new GoogleVaultDocumentExporter(_configuration, userConfiguration, messageId, dbAccess);
    }
}

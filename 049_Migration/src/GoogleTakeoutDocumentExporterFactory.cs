using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google.Takeout;

/// <summary>
/// Google Takeout Document Exporter Factory
/// </summary>
sealed class GoogleTakeoutDocumentExporterFactory : IGoogleTakeoutDocumentExporterFactory
{
    private Configuration configuration;
    private UserConfiguration user;

    /// <summary>
    /// Initialize with configuration
    /// </summary>
    /// <param name="configuration">Google Tools Configuration</param>
    /// <exception cref="ArgumentNullException">if argument is null</exception>
    public GoogleTakeoutDocumentExporterFactory(Configuration configuration,
        UserConfiguration user)
    {
        // Both arguments are checked before any field is set, so a factory never holds a null
        // configuration or user.
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(user, nameof(user));

        this.configuration = configuration;
        this.user = user;
    }

    /// <inheritdoc/>
    public IGoogleTakeoutDocumentExporter CreateExporter(string fileName)
    {
        // Each call builds a new exporter for the given file name, sharing this factory's
        // configuration and user.
        return new GoogleTakeoutDocumentExporter(configuration, user, fileName);
    }
}

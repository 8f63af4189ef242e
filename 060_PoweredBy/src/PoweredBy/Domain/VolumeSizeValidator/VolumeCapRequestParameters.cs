/*
 * Gathers the inputs for a volume cap request: a normalized import domain, the license key, the
 * license type and the export and import platform names. BuildParameters reads the key from the
 * migration configuration and fetches license data through the server license verifier. It maps
 * the configured platforms to their names through PlatformDataConstants. It then takes the license
 * type of the first licensed platform whose source and destination match that pair.
 */
using NLog;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;

namespace PoweredBy.Domain.VolumeSizeValidator;

public class VolumeCapRequestParameters
{
    private static readonly Logger _logger = LogManager.GetLogger(nameof(VolumeCapRequestParameters));
    private string _domain;
    private string _licenseKey;
    private LicenseType _licenseType;
    private string _exportPlatform;
    private string _importPlatform;

    /// <summary>
    /// The domain is trimmed and lower-cased, so " Example.COM " becomes "example.com". A null,
    /// empty or whitespace domain throws ArgumentNullException. An empty license key is accepted
    /// here; only null is rejected.
    /// </summary>
    public VolumeCapRequestParameters(string domain, string licenseKey, LicenseType licenseType = default)
    {
        Domain = string.IsNullOrWhiteSpace(domain)
            ? throw new ArgumentNullException(nameof(domain))
            : domain.Trim().ToLower();
        LicenseKey = licenseKey ?? throw new ArgumentNullException(nameof(licenseKey));
        LicenseType = licenseType;
    }

    public string Domain { get => _domain; set => _domain = value; }
    public string LicenseKey { get => _licenseKey; set => _licenseKey = value; }
    public LicenseType LicenseType { get => _licenseType; set => _licenseType = value; }
    public string ExportPlatform { get => _exportPlatform; set => _exportPlatform = value; }
    public string ImportPlatform { get => _importPlatform; set => _importPlatform = value; }

    public static VolumeCapRequestParameters BuildParameters(IServerLicenseVerifier serverLicenseVerifier, mireza.Migration.Core.Configuration configuration)
    {
        ThrowIf.Argument.IsNull(serverLicenseVerifier, nameof(serverLicenseVerifier));
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        return BuildParameters(serverLicenseVerifier, configuration, configuration.LicenseKey);
    }

    /// <summary>
    /// Rejects an empty key before calling the verifier. A LicenseException is logged and rethrown
    /// with its stack intact, while other exceptions pass through unlogged.
    /// </summary>
    private static VolumeCapRequestParameters BuildParameters(IServerLicenseVerifier serverLicenseVerifier, mireza.Migration.Core.Configuration configuration, string licenseKey)
    {
        ThrowIf.Argument.IsNull(serverLicenseVerifier, nameof(serverLicenseVerifier));
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsEmpty(licenseKey, nameof(licenseKey));
        DomainLicenseData? licenseData;
        try {
            licenseData = serverLicenseVerifier.GetLicenseData(licenseKey);
        } catch (LicenseException ex) {
            _logger.Error(ex, $"Error occured while getting license data, rethrowing exception...");
            throw;
        }
        string exportPlatform = PlatformDataConstants.ExportPlatformMap[configuration.MigrationPlatform];
        string importPlatform = PlatformDataConstants.ImportPlatformMap[configuration.MigrationPlatformImport];
        // If the license data, its platform list or a matching source/destination pair is missing,
        // the type falls back to default(LicenseType).
        LicenseType licenseType = licenseData?.Platforms?.FirstOrDefault(p => p.Source == exportPlatform && p.Destination == importPlatform)?.LicenseType ?? default;
        // The result takes its key from configuration.LicenseKey, not from the licenseKey
        // argument. The public overload passes that same value, so the two agree.
        return new VolumeCapRequestParameters(configuration.ImportDomain, configuration.LicenseKey, licenseType)
        {
            ExportPlatform = exportPlatform,
            ImportPlatform = importPlatform,
        };
    }
}

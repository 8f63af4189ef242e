using mireza.Migration.Core;

namespace PoweredBy.Domain.License;

/// <summary>
/// Validates a license against the destination domain and the source and destination platforms.
/// </summary>
public interface ILicenseValidator
{
	/// <summary>
	/// Checks the license based on Destination Domain, Source and Destination platform
	/// </summary>
	/// <param name="configuration">Migration configuration</param>
	/// <param name="licenseInfo">Current license</param>
	/// <returns>License check result</returns>
	LicenseValidationResult CheckLicense( Configuration configuration, LicenseInfo licenseInfo );
	/// <summary>
	/// The source platform may be null, while the destination platform is always required.
	/// </summary>
	LicenseValidationResult CheckLicense( string destinationDomain, MigrationPlatformExport? sourcePlatform, MigrationPlatformImport destinationPlatform, LicenseInfo licenseInfo );
}

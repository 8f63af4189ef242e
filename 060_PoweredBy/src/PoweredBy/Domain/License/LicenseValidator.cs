/*
 * Decides whether a license allows a migration into a given destination domain with a given source
 * and destination platform, and reports the outcome as a status and message instead of throwing.
 * Both public overloads feed one internal check, which runs its tests in a fixed order: key
 * present, platform list present, domain match, matching platform entry, then expiry. The first
 * failing test decides the result, so reordering the tests changes which status a caller sees when
 * a license has several problems. A feature flag can let the dummy source platform pass without a
 * licensed platform entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common.Configs;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;

namespace PoweredBy.Domain.License;

public class LicenseValidator(IFeaturesConfiguration featuresConfiguration) : ILicenseValidator
{
    private readonly IFeaturesConfiguration _featuresConfiguration = featuresConfiguration;

    public LicenseValidationResult CheckLicense(Configuration configuration, LicenseInfo licenseInfo)
    {
        return CheckLicenseInternal(
            configuration.ImportDomain, 
            configuration.MigrationPlatform, 
            configuration.MigrationPlatformImport, 
            licenseInfo
        );
    }
    
    public LicenseValidationResult CheckLicense(string destinationDomain, MigrationPlatformExport? sourcePlatform, MigrationPlatformImport destinationPlatform, LicenseInfo licenseInfo)
    {
        return CheckLicenseInternal(destinationDomain, sourcePlatform, destinationPlatform, licenseInfo);
    }
    
    private LicenseValidationResult CheckLicenseInternal(string destinationDomain, MigrationPlatformExport? sourcePlatform, MigrationPlatformImport destinationPlatform, LicenseInfo licenseInfo)
    {
        // A null or empty key returns None before any other part of the license is read.
        if (string.IsNullOrEmpty(licenseInfo.Key))
        {
            return new LicenseValidationResult { Status = LicenseStatus.None, Message = "No license" };
        }
        
        // A missing platform list is reported as a platform mismatch even when the domain would
        // also fail, because this test runs before the domain test.
        if (licenseInfo.DomainLicense.Platforms == null)
        {
            return new LicenseValidationResult { Status = LicenseStatus.NotValidForCurrentPlatform, Message = "License not valid for current platform" };
        }
        
        // Check domain
        if (!destinationDomain.Equals(licenseInfo.DomainLicense.Domain, StringComparison.OrdinalIgnoreCase))
        {
            return new LicenseValidationResult { Status = LicenseStatus.InvalidDomain, Message = "License not valid for current destination domain" };
        }
        
        // Check platform
        PlatformData? platform = FindPlatform(licenseInfo, sourcePlatform, destinationPlatform);

        if (platform == null)
        {
            // With the flag on and a dummy source, the result is Valid, showing an expiry one year
            // from now and counts of 0 / 0.
            if (_featuresConfiguration.FeatureDummyPlatformEnabled && sourcePlatform == MigrationPlatformExport.DummyPlatform)
            {
                return new LicenseValidationResult { Status = LicenseStatus.Valid, Message = $"Valid until: {DateTime.UtcNow.AddYears(1):yyyy-MM-dd} Allowed! 0 / 0" };
            }

            return new LicenseValidationResult { Status = LicenseStatus.NotValidForCurrentPlatform, Message = "License not valid for current platform" };
        }
        
        // Check within dates
        DateTime platformExpiryDate = new DateTime(platform.ExpiryTicks);

        // An expiry exactly equal to the current UTC time still counts as valid.
        if (platformExpiryDate < DateTime.UtcNow)
        {
            return new LicenseValidationResult { Status = LicenseStatus.Expired, Message = "License Expired" };
        }
        
        return new LicenseValidationResult { Status = LicenseStatus.Valid, Message = $"Valid until: {platformExpiryDate:yyyy-MM-dd} Allowed! {licenseInfo.DomainLicense?.UsedCount} / {licenseInfo.DomainLicense?.MaxCount}" };
    }

    /// <summary>
    /// Maps each enum to the license's platform name, or to an empty string if the enum has no
    /// entry in the map. It then returns the first license entry that matches those names, or null
    /// if none does. When a source is given, both source and destination must match. When it is
    /// not, only the destination is compared, so the first entry for that destination wins whatever
    /// its source.
    /// </summary>
    private PlatformData? FindPlatform(LicenseInfo licenseInfo, MigrationPlatformExport? sourcePlatform, MigrationPlatformImport destinationPlatform)
    {
        var destinationString = PlatformDataConstants.ImportPlatformMap.GetValueOrDefault(destinationPlatform, "");

        if (sourcePlatform.HasValue)
        {
            var sourceString = PlatformDataConstants.ExportPlatformMap.GetValueOrDefault(sourcePlatform.Value, "");

            return licenseInfo.DomainLicense
                .Platforms?
                .FirstOrDefault(p => p.Source == sourceString && p.Destination == destinationString);
        }

        return licenseInfo.DomainLicense
            .Platforms?
            .FirstOrDefault(p => p.Destination == destinationString);
    }

}

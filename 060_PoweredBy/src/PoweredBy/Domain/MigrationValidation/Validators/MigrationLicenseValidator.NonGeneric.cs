/*
 * Decides whether a configuration's license permits a migration. It loads the configuration and
 * the license info of its project, asks the license validator for a status, and turns any status
 * other than Valid into a failed result with a matching error code. When a validator context is
 * given, the configuration, its repository entry and its license info are fetched through it under
 * fixed keys, so values already stored there can be reused. Without a context, each is loaded
 * directly.
 */
using System;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Domain.MigrationValidation.Interfaces;
// ReSharper disable InvertIf
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable ParameterTypeCanBeEnumerable.Global

namespace PoweredBy.Domain.MigrationValidation.Validators;

public class MigrationLicenseValidator : IMigrationLicenceValidator
{
    private readonly IConfigurationProvider        _configurationProvider;
    private readonly ILicenseManager               _licenseManager;
    private readonly IConfigurationRepository      _configurationRepository;
    private readonly ILicenseValidator             _licenseValidator;

    public MigrationLicenseValidator(
        IConfigurationProvider   configurationProvider,
        ILicenseManager          licenseManager,
        IConfigurationRepository configurationRepository,
        ILicenseValidator        licenseValidator)
    {
        _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
        _licenseManager        = licenseManager        ?? throw new ArgumentNullException(nameof(licenseManager));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _licenseValidator        = licenseValidator;
    }

    public Task<MigrationValidationResult> ValidateAsync(Guid configurationId, ValidatorContext context)
    {
        // The guard runs before anything is loaded, so a rejected identifier fails before the
        // context, provider or repository are touched.
        ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));

        // When context is null, the conditional access yields null and the ?? falls through to a
        // direct load. The same fallback also runs if GetOrAdd hands back null.
        // CONFIGURATION_OBJECT is the same key the platform-settings validator uses.
        var configuration = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_OBJECT, () => GetConfiguration()) ?? GetConfiguration();
        var licenseInfo = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_LICENSE_INFO, () => GetLicenseInfo()) ?? GetLicenseInfo();
        var licenseStatus = _licenseValidator.CheckLicense(configuration, licenseInfo).Status;

        if (licenseStatus != LicenseStatus.Valid)
        {
            return Task.FromResult(new MigrationValidationResult
            {
                IsSuccess  = false,
                ErrorCode = MapLicenseStatusToError(licenseStatus)
            });
        }

        // All work here is synchronous, and Task.FromResult only adapts the outcome to the
        // asynchronous interface.
        return Task.FromResult(new MigrationValidationResult { IsSuccess = true });

        Configuration GetConfiguration()
            => _configurationProvider.GetConfiguration(configurationId, false);

        LicenseInfo GetLicenseInfo()
        {
            // License info needs the project id, so this nests a second context lookup for the
            // repository entry under CONFIGURATION_ENTRY.
            var configurationEntry = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_ENTRY, () => GetConfigurationEntry()) ?? GetConfigurationEntry();
            var projectId = configurationEntry.ProjectId;
            return _licenseManager.GetLicenseInfo(projectId, false).Value;
        }

        // A missing entry throws instead of producing a failed result, so the caller sees an
        // exception rather than a license error code.
        ConfigurationEntry GetConfigurationEntry()
            => _configurationRepository.GetById(configurationId) ??
               throw new InvalidOperationException(
                   "Configuration was not found while resolving configuration license information.");
    }

    /// <summary>
    /// Each non-valid status has its own code, for example Expired becomes LICENSE_EXPIRED. Valid
    /// yields null to fit the nullable return type. A status outside the listed members throws
    /// ArgumentOutOfRangeException, which then escapes from ValidateAsync.
    /// </summary>
    private MigrationValidationErrorCode? MapLicenseStatusToError(LicenseStatus status)
        => status switch
        {
            LicenseStatus.None                    => MigrationValidationErrorCode.LICENSE_UNAVAILABLE,
            LicenseStatus.NotValidForCurrentPlatform => MigrationValidationErrorCode.LICENSE_INVALID_FOR_PLATFORMS,
            LicenseStatus.Expired                 => MigrationValidationErrorCode.LICENSE_EXPIRED,
            LicenseStatus.InvalidDomain           => MigrationValidationErrorCode.LICENSE_INVALID_FOR_DESTINATION_DOMAIN,
            LicenseStatus.Valid                   => null,
            _ => throw new ArgumentOutOfRangeException(nameof(status), status, null)
        };
}

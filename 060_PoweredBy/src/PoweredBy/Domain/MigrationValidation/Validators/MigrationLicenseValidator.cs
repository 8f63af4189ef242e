/*
 * Fails a migration whose licence does not cover its configuration. ValidateAsync gathers the
 * provider's configuration object and the tenant's LicenseInfo, passes both to
 * ILicenseValidator.CheckLicense, and turns any non-valid status into a
 * MigrationValidationErrorCode. Three values are cached in the shared ValidatorContext under
 * separate keys: the configuration object, the licence info, and the repository's
 * ConfigurationEntry, whose ProjectId selects the tenant. The local functions load the last two
 * only on a cache miss.
 */
using mireza.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Domain.MigrationValidation.Interfaces;

namespace PoweredBy.Domain.MigrationValidation.Validators;

/// <summary>
/// Validates that the migration has a valid license 
/// </summary>
/// <typeparam name="T">Type of the concrete <see cref="BaseMigrationValidationParameters"/> derived class </typeparam>
public class MigrationLicenseValidator<T> : IMigrationLicenceValidator<T>
    where T : BaseMigrationValidationParameters, IConfigurationIdValidationParameter 
{
    private readonly IConfigurationProvider _configurationProvider;
    private readonly ILicenseManager _licenseManager;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly ILicenseValidator _licenseValidator;

    public MigrationLicenseValidator(IConfigurationProvider configurationProvider, ILicenseManager licenseManager,
        IConfigurationRepository configurationRepository, ILicenseValidator licenseValidator)
    {
        _configurationProvider = configurationProvider 
                                 ?? throw new ArgumentNullException(nameof(configurationProvider));
        _licenseManager =  licenseManager 
                          ?? throw new ArgumentNullException(nameof(licenseManager));
        _configurationRepository = configurationRepository 
                                   ?? throw new ArgumentNullException(nameof(configurationRepository));
        _licenseValidator = licenseValidator  
                            ?? throw new ArgumentNullException(nameof(licenseValidator));
    }
    
    public Task<MigrationValidationResult> ValidateAsync(T parameters, ValidatorContext context)
    {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));
        
        var configurationId = parameters.ConfigurationId; 
        // ThrowIf.Argument.IsEmpty runs before any provider or repository lookup is made.
        ThrowIf.Argument.IsEmpty(configurationId, nameof(configurationId));
        
        var configuration = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_OBJECT, () =>
                                _configurationProvider.GetConfiguration(configurationId)) 
                            ?? _configurationProvider.GetConfiguration(configurationId);

        // GetLicenseInfo runs only when no LicenseInfo is cached under CONFIGURATION_LICENSE_INFO,
        // and in that case it may also fill CONFIGURATION_ENTRY.
        var licenseInfo = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_LICENSE_INFO, GetLicenseInfo) 
                          ?? GetLicenseInfo();
        
        var result = _licenseValidator.CheckLicense(configuration, licenseInfo);
        if (result.Status != LicenseStatus.Valid)
        {
            return Task.FromResult(new MigrationValidationResult
            {
                IsSuccess = false,
                ErrorCode = GetValidatorResultFromStatus(result.Status)
            });
        }
        
        return Task.FromResult(new MigrationValidationResult
        {
            IsSuccess = true,
        });

        LicenseInfo GetLicenseInfo()
        {
            // The tenant id is the ProjectId of the repository's ConfigurationEntry, not a field
            // of the provider's configuration object, which is why that entry is cached under its
            // own key.
            var tenantId = (context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_ENTRY, GetConfiguration) 
                            ?? GetConfiguration())
                           .ProjectId;

            return _licenseManager.GetLicenseInfo(tenantId).Value;
        }

        PoweredBy.DataAccess.Models.ConfigurationEntry GetConfiguration()
        {
            // A missing entry throws InvalidOperationException naming the id instead of returning
            // a failed result, so the exception propagates out of ValidateAsync.
            return _configurationRepository.GetById(configurationId) 
                   ?? throw new InvalidOperationException($"Configuration not found for {configurationId}");
        }
    }
    
    /// <summary>
    /// This is called only for non-valid statuses, so the Valid arm returning null is never reached
    /// from ValidateAsync. A status outside the listed ones throws ArgumentOutOfRangeException out
    /// of the validation.
    /// </summary>
    private MigrationValidationErrorCode? GetValidatorResultFromStatus(LicenseStatus status) => status switch
    {
        LicenseStatus.None => MigrationValidationErrorCode.LICENSE_UNAVAILABLE,
        LicenseStatus.NotValidForCurrentPlatform => MigrationValidationErrorCode.LICENSE_INVALID_FOR_PLATFORMS,
        LicenseStatus.Expired => MigrationValidationErrorCode.LICENSE_EXPIRED,
        LicenseStatus.InvalidDomain => MigrationValidationErrorCode.LICENSE_INVALID_FOR_DESTINATION_DOMAIN,
        LicenseStatus.Valid => null,
        _ => throw new ArgumentOutOfRangeException(nameof(status), status, null)
   };
}

/*
 * Decides whether a migration configuration may go ahead under a volume cap and returns the
 * outcome as an already completed task. The configuration and its license info are read through
 * the optional validator context's GetOrAdd under fixed keys, so validators sharing that context
 * can reuse them. With no context, or a null result from it, they are fetched directly. The cap
 * service is queried only when some migration item has a selected drive option and the export
 * platform is not FileSystem. A reached cap or a failed cap request gives a failure result; every
 * other path gives success.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;
using PoweredBy.Common.Models.VolumeCap;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Domain.MigrationValidation.Interfaces;
using PoweredBy.Domain.VolumeSizeValidator;

namespace PoweredBy.Domain.MigrationValidation.Validators;

public class MigrationVolumeCapValidator<T> : IMigrationVolumeCapValidator<T> where T : BaseMigrationValidationParameters, IConfigurationIdValidationParameter
{
    private readonly IMigrationItemRepository _migrationItemRepository;
    private readonly IConfigurationProvider _configurationProvider;
    private readonly ILicenseManager _licenseManager;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IVolumeCapRequester _volumeCapRequester;

    public MigrationVolumeCapValidator(IMigrationItemRepository migrationItemRepository, IVolumeCapRequester volumeCapRequester, IConfigurationProvider configurationProvider, ILicenseManager licenseManager, IConfigurationRepository configurationRepository)
    {
        _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        _volumeCapRequester = volumeCapRequester ?? throw new ArgumentNullException(nameof(volumeCapRequester));
        _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
        _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
    }

    public Task<MigrationValidationResult> ValidateAsync(T parameters, ValidatorContext? context)
    {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));

        var configurationGuid = parameters.ConfigurationId;

        // Local function, so the repository is hit only when a caller needs the entry. An unknown
        // configuration id throws InvalidOperationException instead of returning null.
        ConfigurationEntry GetConfigurationEntry() => _configurationRepository.GetById(configurationGuid) ?? throw new InvalidOperationException("Couldn't find configuration");

        LicenseInfo GetLicenseInfo()
        {
            // Only the entry's ProjectId is used here; the entry goes through the same context key
            // path as the other cached objects.
            var projectId = (context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_ENTRY, () => GetConfigurationEntry()) ?? GetConfigurationEntry()).ProjectId;

            return _licenseManager.GetLicenseInfo(projectId).Value;
        }

        Configuration configuration = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_OBJECT, () => _configurationProvider.GetConfiguration(configurationGuid)) ?? _configurationProvider.GetConfiguration(configurationGuid);

        LicenseInfo licenseInfo = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_LICENSE_INFO, () => GetLicenseInfo()) ?? GetLicenseInfo();

        // Evaluated before the branch, so the repository call runs even when the platform check
        // later skips the cap request.
        bool anyItemHasSelectedDriveOption = _migrationItemRepository.AnyItemsHasSelectedDriveOption(configurationGuid);

        VolumeCapResponse response;

        // A FileSystem export never gets a cap check, and neither does a configuration with no
        // item that has a selected drive option. Both fall through to success.
        if (anyItemHasSelectedDriveOption && configuration.MigrationPlatform != MigrationPlatformExport.FileSystem)
        {
            // Get Export and import destination from configuration
            var export = PlatformDataConstants.ExportPlatformMap.GetValueOrDefault(configuration.MigrationPlatform, string.Empty);
            // An unmapped export or import platform becomes an empty string, which then matches
            // only a license platform entry whose Source or Destination is also empty.
            var import = PlatformDataConstants.ImportPlatformMap.GetValueOrDefault(configuration.MigrationPlatformImport, string.Empty);
            // The first license platform whose Source and Destination both match picks the license
            // type. If Platforms is null or nothing matches, GetValueOrDefault passes the enum's
            // default value instead.
            LicenseType? licenseType = licenseInfo.DomainLicense.Platforms?.FirstOrDefault(x => x.Source == export && x.Destination == import)?.LicenseType;

            var volumeCapRequestParameters = new VolumeCapRequestParameters(configuration.ImportDomain,
                licenseInfo.Key,
                licenseType.GetValueOrDefault())
            {
                ExportPlatform = export,
                ImportPlatform = import
            };

            try
            {
                response = _volumeCapRequester.GetVolumeCapData(volumeCapRequestParameters);
                // A cap counts as reached only when the response is capped and the document size
                // has met the cap. For example, with CapSize 100, SizeDocuments 100 fails and 99
                // passes. An uncapped response never fails, whatever its sizes.
                var hasReachedVolumeCap = response.Capped && response.CapSize <= response.SizeDocuments;
                if (hasReachedVolumeCap)
                {
                    return Task.FromResult(new MigrationValidationResult()
                    {
                        IsSuccess = false,
                        ErrorCode = MigrationValidationErrorCode.VOLUME_CAP_EXCEEDED,
                        Data = new Dictionary<string, object>
                        {
                            { "cap_size", response.CapSize },
                            { "size_docs", response.SizeDocuments}
                        }
                    });
                }
            }
            catch (VolumeCapRequestException)
            {
                // Only VolumeCapRequestException becomes a result, with no Data attached. Any
                // other exception from the requester propagates to the caller.
                return Task.FromResult(new MigrationValidationResult()
                {
                    IsSuccess = false,
                    ErrorCode = MigrationValidationErrorCode.VOLUME_CAP_REQUEST_FAILED,
                });
            }
        }

        // Reached both when the cap check was skipped and when it ran without hitting the cap.
        return Task.FromResult(new MigrationValidationResult() { IsSuccess = true });
    }

}

/*
 * Blocks a migration when the volume cap reported for its export and import platforms is already
 * reached. The validator loads the configuration and license info, caching each in the shared
 * validator context when one is given. It then calls the volume cap requester only if the
 * configuration has items with a selected drive option. A failed request and a reached cap each
 * yield a distinct error code. All other outcomes succeed, and every result is returned as an
 * already-completed task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using mireza.Migration.Core;
using mireza.Migration.Core.LicenseV2;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Domain.MigrationValidation.Interfaces;
using PoweredBy.Domain.VolumeSizeValidator;

namespace PoweredBy.Domain.MigrationValidation.Validators
{
    public class MigrationVolumeCapValidator : IMigrationVolumeCapValidator
    {
        /// <summary>
        /// Answers whether any of the configuration's items has a drive option selected, which
        /// gates the whole cap check.
        /// </summary>
        private readonly IMigrationItemRepository _migrationItemRepository;
        private readonly IVolumeCapRequester _volumeCapRequester;
        private readonly IConfigurationProvider _configurationProvider;
        private readonly ILicenseManager _licenseManager;
        private readonly IConfigurationRepository _configurationRepository;

        public MigrationVolumeCapValidator(
            IMigrationItemRepository migrationItemRepository,
            IVolumeCapRequester volumeCapRequester,
            IConfigurationProvider configurationProvider,
            ILicenseManager licenseManager,
            IConfigurationRepository configurationRepository)
        {
            _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
            _volumeCapRequester = volumeCapRequester ?? throw new ArgumentNullException(nameof(volumeCapRequester));
            _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        }

        /// <summary>
        /// Runs synchronously; the Task only wraps a finished result, so any exception thrown
        /// before the try block escapes directly rather than through the task.
        /// </summary>
        public Task<MigrationValidationResult> ValidateAsync(Guid configurationId, ValidatorContext context)
        {
            // Throws instead of returning null, so callers can read ProjectId without a null
            // check.
            ConfigurationEntry LoadConfigurationEntry()
            {
                return _configurationRepository.GetById(configurationId)
                       ?? throw new InvalidOperationException($"Unable to retrieve configuration entry for environment id {configurationId} to retrieve configuration's project id.");
            }

            LicenseInfo LoadLicenseInfo()
            {
                // Also stores the configuration entry under its own context key, so later
                // validators sharing the context can reuse it; with no context, or a null result
                // from it, the entry is loaded directly.
                var configurationEntry = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_ENTRY, LoadConfigurationEntry) ?? LoadConfigurationEntry();
                var projectId = configurationEntry.ProjectId;
                return _licenseManager.GetLicenseInfo(projectId).Value;
            }

            // Both values go through the context when it exists, falling back to direct loading
            // when the context is null or yields null.
            var configuration = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_OBJECT, () => _configurationProvider.GetConfiguration(configurationId)) ?? _configurationProvider.GetConfiguration(configurationId);
            var licenseInfo = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_LICENSE_INFO, LoadLicenseInfo) ?? LoadLicenseInfo();

            // The check is skipped, and success returned, when no item selects a drive option or
            // the export platform's numeric value is 999.
            if (_migrationItemRepository.AnyItemsHasSelectedDriveOption(configurationId) && (int)configuration.MigrationPlatform != 999)
            {
                // Platforms missing from a map become empty strings, which then match only license
                // entries whose source or destination is also empty.
                var exportPlatform = PlatformDataConstants.ExportPlatformMap.GetValueOrDefault(configuration.MigrationPlatform, "");
                var importPlatform = PlatformDataConstants.ImportPlatformMap.GetValueOrDefault(configuration.MigrationPlatformImport, "");
                var exportImportPlatform = licenseInfo.DomainLicense.Platforms?.FirstOrDefault(p => p.Source == exportPlatform && p.Destination == importPlatform)?.LicenseType;
                // With no platform list or no matching source and destination pair, the license
                // type falls back to its type's default value.
                var volumeCapLicenseType = exportImportPlatform.GetValueOrDefault();
                var parameters = new VolumeCapRequestParameters(configuration.ImportDomain, licenseInfo.Key, volumeCapLicenseType)
                {
                    ExportPlatform = exportPlatform,
                    ImportPlatform = importPlatform
                };
                try
                {
                    var response = _volumeCapRequester.GetVolumeCapData(parameters);
                    // Equality already counts as exceeded: a cap of 100 with 100 reported
                    // documents fails, while 101 documents under an uncapped response passes.
                    if (response.Capped && response.CapSize <= response.SizeDocuments)
                    {
                        return Task.FromResult(new MigrationValidationResult
                        {
                            IsSuccess = false,
                            ErrorCode = MigrationValidationErrorCode.VOLUME_CAP_EXCEEDED,
                            Data = new System.Collections.Generic.Dictionary<string, object>
                            {
                                { "capSize", response.CapSize },
                                { "documentsSize", response.SizeDocuments }
                            }
                        });
                    }
                }
                catch (VolumeCapRequestException)
                {
                    return Task.FromResult(new MigrationValidationResult
                    {
                        IsSuccess = false,
                        ErrorCode = MigrationValidationErrorCode.VOLUME_CAP_REQUEST_FAILED
                    });
                }
            }
            return Task.FromResult(new MigrationValidationResult
            {
                IsSuccess = true
            });
        }
    }
}

/*
 * Validates every settings group a migration configuration needs and reports all their problems at
 * once. It loads the configuration, through the context when one is given, then checks four
 * groups: general batch settings, general advanced settings, the export platform's settings and
 * the import platform's settings. Each group is picked by settings type and run through one shared
 * generic helper. Every group is checked even after an earlier one fails, and their errors are
 * merged into one list of readable strings. The result fails with PLATFORM_SETTINGS_INVALID when
 * any group is invalid, while an export or import platform with no mapped settings type throws
 * instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.MigrationValidation.Interfaces;
using PoweredBy.Domain.Validation;
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable ParameterTypeCanBeEnumerable.Global

namespace PoweredBy.Domain.MigrationValidation.Validators;

public class MigrationPlatformSettingsValidator : IMigrationPlatformSettingsValidator
{
    private readonly IConfigurationProvider   _configurationProvider;
    private readonly IModelValidationService  _validationService;

    public MigrationPlatformSettingsValidator(IConfigurationProvider configurationProvider, IModelValidationService validationService)
    {
        _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
        _validationService     = validationService     ?? throw new ArgumentNullException(nameof(validationService));
    }

    public Task<MigrationValidationResult> ValidateAsync(Guid configurationId, ValidatorContext context)
    {
        // This uses the same CONFIGURATION_OBJECT key as the license validator, so both can share
        // one context entry. With no context, or a null from GetOrAdd, the configuration is read
        // straight from the provider.
        var configuration = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_OBJECT, () =>
            _configurationProvider.GetConfiguration(configurationId, false)) ?? _configurationProvider.GetConfiguration(configurationId, false);
        // These two enum values pick which platform settings types are checked below. A value not
        // handled in those switches throws NotSupportedException out of this method rather than
        // yielding a failed result.
        var importOption   = configuration.MigrationPlatformImport;
        var exportOption    = configuration.MigrationPlatform;

        var validationErrors = new System.Collections.Generic.List<ValidationError>();

        // All four checks run before any outcome is tested, with no short-circuit, so the caller
        // gets the errors from every group in one pass rather than only from the first failing
        // one.
        var isExportGeneralSettingsValid = ValidatePlatformSettings<BatchGeneralMigration>(configuration, out var exportGeneralSettingsValidationErrors);
        var isExportAdvancedSettingsValid = ValidateExportAdvancedSettings(configuration, out var exportAdvancedSettingsValidationErrors);
        var isExportPlatformSettingsValid = ValidateExportPrameterSettings(exportOption, configuration, out var exportPlatformSettingsValidationErrors);
        var isImportPlatformSettingsValid = ValidateImportPrameterSettings(importOption, configuration, out var importPlatformSettingsValidationErrors);

        // Errors are appended in group order (general, advanced, export, import), which fixes the
        // order of the strings in the Errors entry.
        validationErrors.AddRange(exportGeneralSettingsValidationErrors);
        validationErrors.AddRange(exportAdvancedSettingsValidationErrors);
        validationErrors.AddRange(exportPlatformSettingsValidationErrors);
        validationErrors.AddRange(importPlatformSettingsValidationErrors);

        // Formatting happens before the outcome is known; on success the formatted list is simply
        // dropped.
        var formattedErrors = FormatValidationErrors(validationErrors);

        // Failure is decided by the IsValid flags, not by whether any errors were collected. A
        // group that reports invalid with an empty error list therefore still fails the whole
        // result, just with fewer or no strings under Errors.
        if (!isExportGeneralSettingsValid || !isExportAdvancedSettingsValid || !isExportPlatformSettingsValid || !isImportPlatformSettingsValid)
        {
            // The failed result carries the formatted list under the "Errors" key. For example, an
            // error on property Region with message Required becomes the string "Region —
            // Required".
            return Task.FromResult(new MigrationValidationResult
            {
                IsSuccess = false,
                ErrorCode = MigrationValidationErrorCode.PLATFORM_SETTINGS_INVALID,
                Data = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "Errors", formattedErrors }
                }
            });
        }

        return Task.FromResult(new MigrationValidationResult { IsSuccess = true });
    }

    /// <summary>
    /// Joins each error's property name and message with a spaced em dash, keeping the input order;
    /// an empty input gives an empty list.
    /// </summary>
    private System.Collections.Generic.List<string> FormatValidationErrors(System.Collections.Generic.List<ValidationError> errors)
    {
        return errors
               .Select(e => e.PropertyName + " — " + e.ErrorMessage)
               .ToList();
    }

    /// <summary>
    /// A thin wrapper that fixes the settings type to GeneralMigrationAdvanced and otherwise
    /// behaves exactly like the shared helper.
    /// </summary>
    private bool ValidateExportAdvancedSettings(Configuration      configuration,
                                                out System.Collections.Generic.List<ValidationError> errors)
    {
        return ValidatePlatformSettings<GeneralMigrationAdvanced>(configuration, out errors);
    }

    /// <summary>
    /// Maps the export platform to the settings type that holds its advanced options. The cases
    /// differ only in the type argument passed to the shared helper. A platform without a case here
    /// reaches the default and throws NotSupportedException, so each new export platform needs its
    /// own case.
    /// </summary>
    private bool ValidateExportPrameterSettings(MigrationPlatformExport exportOption,
                                                Configuration           configuration,
                                                out System.Collections.Generic.List<ValidationError> errors)
    {
        switch (exportOption)
        {
            case MigrationPlatformExport.AmazonStorage:
                return ValidatePlatformSettings<ConfigurationModels.AmazonStorageExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.AzureStorage:
                return ValidatePlatformSettings<ConfigurationModels.AzureStorageExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.Box:
                return ValidatePlatformSettings<BoxExportAdvancedSettings>(configuration, out errors);
            case MigrationPlatformExport.Dropbox:
                return ValidatePlatformSettings<DropBoxExportAdvancedSettings>(configuration, out errors);
            case MigrationPlatformExport.ExchangeOnline:
                return ValidatePlatformSettings<ExchangeNewVersionExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.FileSystem:
                return ValidatePlatformSettings<FileSystemExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.GoogleAppsMigration:
                return ValidatePlatformSettings<GoogleAppsExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.GoogleCloudStorage:
                return ValidatePlatformSettings<ConfigurationModels.GoogleCloudStorageExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.GoogleTakeout:
                return ValidatePlatformSettings<ConfigurationModels.GoogleTakeoutExportAdvancedSettings>(configuration, out errors);
            case MigrationPlatformExport.Vault:
                return ValidatePlatformSettings<GoogleVaultSettingsExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.HostedExchange:
                return ValidatePlatformSettings<HostedExchangeExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.IMAP:
                return ValidatePlatformSettings<ImapExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.MailArchive:
                return ValidatePlatformSettings<MailArchiveExportAdvancedSettings>(configuration, out errors);
            case MigrationPlatformExport.Office:
                return ValidatePlatformSettings<OfficeExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.OracleCommunications:
                return ValidatePlatformSettings<OracleCommunicationsExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.PST:
                return ValidatePlatformSettings<PstExportAdvancedSettings>(configuration, out errors);
            case MigrationPlatformExport.Scalix:
                return ValidatePlatformSettings<ScalixSettingsExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.SharePointOnlineGlobal:
                return ValidatePlatformSettings<SharePointExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.Zimbra:
                return ValidatePlatformSettings<ZimbraSettingsExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.Dummy:
                return ValidatePlatformSettings<DummyPlatformAdvanced>(configuration, out errors);
            default:
                throw new NotSupportedException(
                    $"Platform {exportOption} is no implemented for export parameter settings validation");
        }
    }

    /// <summary>
    /// This is the import counterpart of the export switch and covers seven import platforms. Any
    /// other import value reaches the default and throws NotSupportedException rather than
    /// reporting a validation failure.
    /// </summary>
    private bool ValidateImportPrameterSettings(MigrationPlatformImport importOption,
                                                Configuration            configuration,
                                                out System.Collections.Generic.List<ValidationError> errors)
    {
        switch (importOption)
        {
            case MigrationPlatformImport.AmazonStorage:
                return ValidatePlatformSettings<ConfigurationModels.AmazonStorageImportAdvanced>(configuration, out errors);
            case MigrationPlatformImport.AzureStorage:
                return ValidatePlatformSettings<ConfigurationModels.AzureStorageImportAdvanced>(configuration, out errors);
            case MigrationPlatformImport.Gmail:
                return ValidatePlatformSettings<ExchangeNewVersionImportAdvanced>(configuration, out errors);
            case MigrationPlatformImport.GoogleApps:
                return ValidatePlatformSettings<GoogleAppsImportAdvanced>(configuration, out errors);
            case MigrationPlatformImport.Vault:
                return ValidatePlatformSettings<ConfigurationModels.GoogleVaultImportAdvanced>(configuration, out errors);
            case MigrationPlatformImport.GoogleCloudStorage:
                return ValidatePlatformSettings<ConfigurationModels.GoogleCloudStorageImportAdvanced>(configuration, out errors);
            case MigrationPlatformImport.Office:
                return ValidatePlatformSettings<OfficeImportAdvanced>(configuration, out errors);
            default:
                throw new NotSupportedException(
                    $"{importOption} is no implemented for import parameter settings validation");
        }
    }

    /// <summary>
    /// Asks the provider to build a TSettings instance from the configuration, then validates it
    /// with the model validation service. It passes back the service's error list and IsValid flag
    /// unchanged. TSettings is limited to reference types.
    /// </summary>
    private bool ValidatePlatformSettings<TSettings>(Configuration configuration, out System.Collections.Generic.List<ValidationError> errors)
        where TSettings : class
    {
        var platformAdvancedSettings = _configurationProvider.GetConfiguration<TSettings>(configuration);

        var validationResult = _validationService.Validate<TSettings>(platformAdvancedSettings);

        // The service's list is handed out as is, and the caller appends its items to the combined
        // list.
        errors = validationResult.ValidationErrors;

        return validationResult.IsValid;
    }
}

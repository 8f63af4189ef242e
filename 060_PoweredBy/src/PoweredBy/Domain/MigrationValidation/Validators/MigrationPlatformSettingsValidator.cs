/*
 * Checks that a migration configuration's settings are valid before a migration starts. It loads
 * the configuration for the parameters' configuration id and validates four groups of settings:
 * general, advanced, source platform and target platform. The two platform groups are chosen by
 * switching on the configuration's export and import platform values. Every group goes through
 * ValidateSettings, which extracts a typed settings object and hands it to the model validation
 * service. Errors from all groups are merged into one list of strings that is returned in the
 * result's Data.
 */
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common.Constants;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Domain.Extensions;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.MigrationValidation.Interfaces;
using PoweredBy.Domain.Validation;

namespace PoweredBy.Domain.MigrationValidation.Validators;

/// <summary>
/// Only ConfigurationId is read from the parameters, so any parameter set that carries a
/// configuration id can use this validator.
/// </summary>
public class MigrationPlatformSettingsValidator<T> : IMigrationPlatformSettingsValidator<T>
    where T : BaseMigrationValidationParameters, IConfigurationIdValidationParameter
{
    /// <summary>
    /// Key in MigrationValidationResult.Data under which the validation messages are returned.
    /// </summary>
    public const string RESULT_DATA_KEY_VALIDATION_ERRORS = "ValidationErrors";

    /// <summary>
    /// Used twice: once to load the whole configuration, and again to extract each typed settings
    /// section from that configuration.
    /// </summary>
    private readonly IConfigurationProvider _configurationProvider;
    /// <summary>
    /// Validates each extracted settings object; its result supplies both the pass flag and the
    /// error list.
    /// </summary>
    private readonly IModelValidationService _validationService;

    public MigrationPlatformSettingsValidator(IConfigurationProvider configurationProvider,
        IModelValidationService validationService)
    {
        // Both dependencies are required, so a missing one fails at construction rather than
        // during validation.
        _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
        _validationService = validationService ?? throw new ArgumentNullException(nameof(validationService));
    }

    /// <summary>
    /// The work is synchronous and the result is wrapped in a completed task, so an exception such
    /// as NotSupportedException for an unknown platform is thrown straight from this call, not
    /// carried in a faulted task.
    /// </summary>
    public Task<MigrationValidationResult> ValidateAsync(T parameters, ValidatorContext context)
    {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));
        // The context's GetOrAdd is given the configuration-object key and a factory that loads
        // through the provider; if the context is null or the lookup yields null, the provider is
        // called directly.
        var configId = parameters.ConfigurationId;

        // Get configuration from context or load it
        var configuration = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_OBJECT,
                                () => _configurationProvider.GetConfiguration(configId))
                            ?? _configurationProvider.GetConfiguration(configId);

        // These two enum values choose which settings types the source and target checks validate
        // below.
        var exportPlatform = configuration.MigrationPlatform;
        var importPlatform = configuration.MigrationPlatformImport;

        // Collect all validation errors (not just one at a time)
        var allErrors = new List<ValidationError>();

        // Validate all components and collect errors
        var isGeneralValid = ValidateGeneralSettings(configuration, out var generalErrors);
        // Every check runs even when an earlier one fails, so the caller gets errors from all four
        // groups at once; the merged list keeps the order general, advanced, source, target.
        var isAdvancedValid = ValidateAdvancedSettings(configuration, out var advancedErrors);
        // Both platform checks throw NotSupportedException for a platform value that has no case,
        // which ends the whole validation before any result is built.
        var isSourceValid = ValidateSourcePlatform(exportPlatform, configuration, out var sourceErrors);
        var isTargetValid = ValidateTargetPlatform(importPlatform, configuration, out var targetErrors);

        // Combine all errors
        allErrors.AddRange(generalErrors);
        allErrors.AddRange(advancedErrors);
        allErrors.AddRange(sourceErrors);
        allErrors.AddRange(targetErrors);

        // Format error messages
        var errorMessages = FormatErrorMessages(allErrors);

        // Check if all validations passed
        if (!isGeneralValid || !isAdvancedValid || !isSourceValid || !isTargetValid)
        {
            // Failure is decided by the four IsValid flags, not by whether the merged list is
            // empty; the formatted messages are stored under RESULT_DATA_KEY_VALIDATION_ERRORS as
            // a List<string>.
            return Task.FromResult(new MigrationValidationResult
            {
                IsSuccess = false,
                ErrorCode = MigrationValidationErrorCode.PLATFORM_SETTINGS_INVALID,
                Data = new Dictionary<string, object> { { RESULT_DATA_KEY_VALIDATION_ERRORS, errorMessages } }
            });
        }

        return Task.FromResult(new MigrationValidationResult { IsSuccess = true });
    }

    private List<string> FormatErrorMessages(List<ValidationError> errors)
    {
        // Each error becomes "PropertyName - ErrorMessage", keeping input order; for example,
        // property BatchSize with message "must be greater than 0" gives "BatchSize - must be
        // greater than 0".
        return errors.Select(e => e.PropertyName + " - " + e.ErrorMessage).ToList();
    }

    /// <summary>
    /// Validates general migration settings.
    /// </summary>
    private bool ValidateGeneralSettings(Configuration configuration, out List<ValidationError> errors)
    {
        return ValidateSettings<BatchGeneralMigration>(configuration, out errors);
    }

    /// <summary>
    /// Validates advanced migration settings.
    /// </summary>
    private bool ValidateAdvancedSettings(Configuration configuration, out List<ValidationError> errors)
    {
        return ValidateSettings<GeneralMigrationAdvanced>(configuration, out errors);
    }

    /// <summary>
    /// Validates source platform migration settings.
    /// </summary>
    private bool ValidateSourcePlatform(MigrationPlatformExport exportPlatform, Configuration configuration,
        out List<ValidationError> errors)
    {
        // Each export platform maps to exactly one settings type; a platform value added to the
        // enum without a case here makes validation throw for every configuration using it.
        switch (exportPlatform)
        {
            case MigrationPlatformExport.GoogleAppsMigration:
                return ValidateSettings<GoogleAppsExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.Pst:
                return ValidateSettings<PstExportAdvancedSettings>(configuration, out errors);
            case MigrationPlatformExport.LotusNotes:
                return ValidateSettings<ExchangeNewVersionExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.Office365:
                return ValidateSettings<OfficeExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.Imap:
                return ValidateSettings<ImapExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.SharePoint:
                return ValidateSettings<SharePointExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.Zimbra:
                return ValidateSettings<ZimbraSettingsExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.FileSystem:
                return ValidateSettings<FileSystemExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.MailArchive:
                return ValidateSettings<MailArchiveExportAdvancedSettings>(configuration, out errors);
            case MigrationPlatformExport.Box:
                return ValidateSettings<BoxExportAdvancedSettings>(configuration, out errors);
            case MigrationPlatformExport.Dropbox:
                return ValidateSettings<DropBoxExportAdvancedSettings>(configuration, out errors);
            case MigrationPlatformExport.HostedExchange:
                return ValidateSettings<HostedExchangeExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.GoogleCloudStorage:
                return ValidateSettings<GoogleCloudStorageExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.AmazonStorage:
                return ValidateSettings<AmazonStorageExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.GoogleTakeout:
                return ValidateSettings<GoogleTakeoutExportAdvancedSettings>(configuration, out errors);
            case MigrationPlatformExport.AzureStorage:
                return ValidateSettings<AzureStorageExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.GoogleVault:
                return ValidateSettings<GoogleVaultSettingsExportAdvanced>(configuration, out errors);
            case MigrationPlatformExport.DummyPlatform:
                return ValidateSettings<DummyPlatformAdvanced>(configuration, out errors);
            default:
                throw new NotSupportedException($"Unsupported platform: {exportPlatform}.");
        }
    }

    /// <summary>
    /// Validates target platform migration settings.
    /// </summary>
    private bool ValidateTargetPlatform(MigrationPlatformImport importPlatform, Configuration configuration,
        out List<ValidationError> errors)
    {
        // The four Exchange versions share one settings type, so the same rules check all of them;
        // any other import value reaches the default case and throws.
        switch (importPlatform)
        {
            case MigrationPlatformImport.GoogleApps:
                return ValidateSettings<GoogleAppsImportAdvanced>(configuration, out errors);
            case MigrationPlatformImport.Exchange2007:
            case MigrationPlatformImport.Exchange2010:
            case MigrationPlatformImport.Exchange2013:
            case MigrationPlatformImport.Exchange2016:
                return ValidateSettings<ExchangeNewVersionImportAdvanced>(configuration, out errors);
            case MigrationPlatformImport.Office365:
                return ValidateSettings<OfficeImportAdvanced>(configuration, out errors);
            case MigrationPlatformImport.GoogleVault:
                return ValidateSettings<GoogleVaultImportAdvanced>(configuration, out errors);
            case MigrationPlatformImport.AzureStorage:
                return ValidateSettings<AzureStorageImportAdvanced>(configuration, out errors);
            case MigrationPlatformImport.GoogleCloudStorage:
                return ValidateSettings<GoogleCloudStorageImportAdvanced>(configuration, out errors);
            case MigrationPlatformImport.AmazonStorage:
                return ValidateSettings<AmazonStorageImportAdvanced>(configuration, out errors);
            default:
                throw new NotSupportedException($"Unsupported platform: {importPlatform}.");
        }
    }

    /// <summary>
    /// Generic method to validate and extract settings of any type.
    /// </summary>
    private bool ValidateSettings<TSettings>(Configuration configuration, out List<ValidationError> errors)
        where TSettings : class
    {
        // The TSettings section is extracted from the configuration that was already loaded, not
        // reloaded by id. errors is set to the validation result's list, and the returned flag is
        // its IsValid value.
        var settings = _configurationProvider.GetConfiguration<TSettings>(configuration);
        var validationResult = _validationService.Validate(settings);
        errors = validationResult.ValidationErrors;
        return validationResult.IsValid;
    }
}

/*
 * Holds optional tuning settings for the on-premise SharePoint export and a FluentValidation
 * validator for them. Each property is nullable, so null means the setting was not given.
 * Localization keys supply a display name and description, SettingsSection groups the settings
 * into "DocumentOptions" or "TransferSettings", and ConfigurationMap names the configuration
 * entry. The validator checks only the sharing type and the batch size, and it checks each one
 * only when a value is present.
 */
using System.ComponentModel.DataAnnotations;
using mireza.Migration.Core;
using FluentValidation;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Domain.Extensions;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class SharePointExportAdvanced
{
    [Localization("Configuration.Export_SharePointOnPremise_Document_Sharing_Type_Name", "Configuration.Export_SharePointOnPremise_Document_Sharing_Type_Description")]
    [SettingsSection("DocumentOptions")]
    [ConfigurationMap("SharePointOnPremiseDocumentSharingType")]
    public DocumentEmailSharingType? SharePointOnPremiseDocumentSharingType { get; set; }

    /// <summary>
    /// DataAnnotations Range bounds are inclusive, so 100 and 5000 are accepted and 99 or 5001 fall
    /// outside.
    /// </summary>
    [Localization("Configuration.Export_SharePointOnPremise_Batch_Size_Name", "Configuration.Export_SharePointOnPremise_Batch_Size_Description")]
    [Range(100, 5000)]
    [SettingsSection("DocumentOptions")]
    [ConfigurationMap("SharePointOnPremiseBatchSizeExport")]
    public int? SharePointOnPremiseBatchSize { get; set; }

    /// <summary>
    /// Neither the retry count nor the timeout has a Range attribute or a validator rule, so any
    /// int value passes this validator.
    /// </summary>
    [Localization("Configuration.Export_SharePointOnPremise_Retry_Count_Name", "Configuration.Export_SharePointOnPremise_Retry_Count_Description")]
    [SettingsSection("TransferSettings")]
    [ConfigurationMap("SharePointOnPremiseRetryCountExport")]
    public int? SharePointOnPremiseRetryCount { get; set; }

    [Localization("Configuration.Export_SharePointOnPremise_Timeout_Name", "Configuration.Export_SharePointOnPremise_Timeout_Description")]
    [SettingsSection("TransferSettings")]
    [ConfigurationMap("SharePointOnPremiseTimeoutExport")]
    public int? SharePointOnPremiseTimeout { get; set; }

    /// <summary>
    /// Null and empty lists both pass, since the validator has no rule for this property.
    /// </summary>
    [Localization("Configuration.Export_SharePointOnPremiseDocumentLibraryBaseTemplate_Name", "Configuration.Export_SharePointOnPremiseDocumentLibraryBaseTemplate_Description")]
    [SettingsSection("DocumentOptions")]
    [ConfigurationMap("SharePointOnPremiseDocumentLibraryBaseTemplateExport")]
    public List<string> SharePointOnPremiseDocumentLibraryBaseTemplate { get; set; }
}

public class SharePointExportAdvancedValidator : AbstractValidator<SharePointExportAdvanced>
{
    public SharePointExportAdvancedValidator()
    {
        // IsInEnum rejects a number cast to the enum that is not a defined member. The When guard
        // skips null, so an unset sharing type is valid.
        RuleFor(x => x.SharePointOnPremiseDocumentSharingType).IsInEnum().When(x => x.SharePointOnPremiseDocumentSharingType.HasValue);
        // The When guard means only a present batch size is range-checked. For example, 250
        // passes, 50 fails and null is never checked.
        RuleFor(x => x.SharePointOnPremiseBatchSize).InclusiveBetweenRangeFromAttribute().When(x => x.SharePointOnPremiseBatchSize.HasValue);
    }
}

/*
 * Holds optional advanced settings for Google Vault exports and checks them with a
 * FluentValidation validator. Each property carries a localization key pair and a data-annotation
 * constraint. The validator adds one rule per property, and each rule runs only when its value is
 * set. A null value, or an empty label, therefore passes without error.
 */
namespace PoweredBy.Domain.ConfigurationModels.Domain;

using System.ComponentModel.DataAnnotations;
using FluentValidation;
using Localization.Attributes;
using Extensions;

public class GoogleVaultSettingsExportAdvanced
{
    /// <summary>
    /// Spaces are rejected by the shared no-whitespace pattern. A null or empty label is never
    /// checked because the validator skips it.
    /// </summary>
    [LocalizationAttribute( "Configuration.Export_GoogleVault_ChatsLabelOption_Name", "Configuration.Export_GoogleVault_ChatsLabelOption_Description" )]
    [RegularExpression( RegularExpressionConstants.COMMON_NO_WHITESPACE, ErrorMessage = "Value cannot not contain spaces" )]
    public string? ChatsLabel { get; set; }

    /// <summary>
    /// The Range attribute is inclusive. For example, 2 and 120 are within it, but 1 and 121 are
    /// not.
    /// </summary>
    [LocalizationAttribute( "Configuration.Export_GoogleVaultPollingInterval_OptionName", "Configuration.Export_GoogleVaultPollingInterval_OptionDescription" )]
    [Range( 2, 120, ErrorMessage = "Value for '{PropertyName}' must be 2-120." )]
    public int? GoogleVaultPollingInterval { get; set; }

    /// <summary>
    /// Range 1-10 is inclusive, so 0 falls outside it.
    /// </summary>
    [LocalizationAttribute( "Configuration.Export_GoogleVaultConcurrentExportLimit_OptionName", "Configuration.Export_GoogleVaultConcurrentExportLimit_OptionDescription" )]
    [Range( 1, 10, ErrorMessage = "Value for '{PropertyName}' must be 1-10." )]
    public int? GoogleVaultConcurrentExportLimit { get; set; }

    [LocalizationAttribute( "Configuration.Export_GoogleVaultConcurrentDownloadLimit_OptionName", "Configuration.Export_GoogleVaultConcurrentDownloadLimit_OptionDescription" )]
    [Range( 1, 10, ErrorMessage = "Value for '{PropertyName}' must be 1-10." )]
    public int? GoogleVaultConcurrentDownloadLimit { get; set; }

    [LocalizationAttribute( "Configuration.Export_GoogleVaultArchiveLabel_OptionName", "Configuration.Export_GoogleVaultArchiveLabel_OptionDescription" )]
    [RegularExpression( RegularExpressionConstants.COMMON_NO_WHITESPACE, ErrorMessage = "Value cannot not contain spaces" )]
    public string? GoogleVaultArchiveLabel { get; set; }
}
public class GoogleVaultSettingsExportAdvancedValidator : AbstractValidator<GoogleVaultSettingsExportAdvanced>
{
    public GoogleVaultSettingsExportAdvancedValidator()
    {
        // Each When guard skips its rule for a missing value. For example, a null polling interval
        // is never range-checked.
        RuleFor( x => x.ChatsLabel ).MatchesRegularExpressionFromAttribute().When(x => !string.IsNullOrEmpty(x.ChatsLabel));
        RuleFor( x => x.GoogleVaultPollingInterval).InclusiveBetweenRangeFromAttribute().When(x => x.GoogleVaultPollingInterval != null);
        RuleFor( x => x.GoogleVaultConcurrentExportLimit ).InclusiveBetweenRangeFromAttribute().When(x => x.GoogleVaultConcurrentExportLimit != null);
        RuleFor( x => x.GoogleVaultConcurrentDownloadLimit ).InclusiveBetweenRangeFromAttribute().When(x => x.GoogleVaultConcurrentDownloadLimit != null);
        RuleFor( x => x.GoogleVaultArchiveLabel ).RequiredFromAttribute().When(x => !string.IsNullOrEmpty(x.GoogleVaultArchiveLabel));
    }
}

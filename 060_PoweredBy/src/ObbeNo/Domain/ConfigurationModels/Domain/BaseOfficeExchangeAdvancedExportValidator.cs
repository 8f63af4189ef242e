using mireza.Migration.Core;
using FluentValidation;
using PoweredBy.Domain.Extensions;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

/// <summary>
///     Die Klasse enthält die Validierungsparameter für <see cref="BaseOfficeExchangeAdvancedExport" />.
/// </summary>
public class BaseOfficeExchangeAdvancedExportValidator
    : AbstractValidator<BaseOfficeExchangeAdvancedExport>
{
    /// <summary>
    ///     Erstellt eine neue Instanz der <see cref="BaseOfficeExchangeAdvancedExportValidator" />-Klasse
    /// </summary>
    public BaseOfficeExchangeAdvancedExportValidator()
    {
        // Enbable validation with Exchange Web Services
        RuleFor(baseAdvancedExport => baseAdvancedExport.DirectEwsUrl)
            // Value must fit to a given regular expression
            .MatchesRegularExpressionFromAttribute(nameof(BaseOfficeExchangeAdvancedExport.DirectEwsUrl))
            .When(advanced => !string.IsNullOrEmpty(advanced.DirectEwsUrl));

        // Retry count
        RuleFor(baseAdvancedExport => baseAdvancedExport.RetryCount)
            // Value must fit to a given range
            .InclusiveBetweenRangeFromAttribute(nameof(BaseOfficeExchangeAdvancedExport.RetryCount))
            .When(advanced => advanced.RetryCount.HasValue);

        // Timeout
        RuleFor(baseAdvancedExport => baseAdvancedExport.Timeout)
            // Value must fit to a given range
            .InclusiveBetweenRangeFromAttribute(nameof(BaseOfficeExchangeAdvancedExport.Timeout))
            .When(advanced => advanced.Timeout.HasValue);
        
        // Maximum wait time for Exchange Web Services
        RuleFor(baseAdvancedExport => baseAdvancedExport.ExchangeWsMaxWaitTime)
            // Value must fit to a given range
            .InclusiveBetweenRangeFromAttribute(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsMaxWaitTime))
            .When(advanced => advanced.ExchangeWsMaxWaitTime.HasValue);

        // Enable validation for SharePoint
        RuleFor(baseAdvancedExport => baseAdvancedExport.SharePointAdminUrl)
            // Value must fit to a given regular expression
            .MatchesRegularExpressionFromAttribute(nameof(BaseOfficeExchangeAdvancedExport.SharePointAdminUrl))
            .When(baseAdvancedExport => !string.IsNullOrEmpty(baseAdvancedExport.SharePointAdminUrl));

        // Retry count for SharePoint
        RuleFor(baseAdvancedExport => baseAdvancedExport.SharePointRetryCount)
            // Value must fit to a given range
            .InclusiveBetweenRangeFromAttribute(nameof(BaseOfficeExchangeAdvancedExport.SharePointRetryCount))
            .When(baseAdvancedExport => baseAdvancedExport.SharePointRetryCount.HasValue);
        
        // Timeout for SharePoint
        RuleFor(baseAdvancedExport => baseAdvancedExport.SharePointTimeout)
            // Value must fit to a given range
            .InclusiveBetweenRangeFromAttribute(nameof(BaseOfficeExchangeAdvancedExport.SharePointTimeout))
            .When(baseAdvancedExport => baseAdvancedExport.SharePointTimeout.HasValue);
        
        // Enable validation for microsoft graph directory object
        RuleFor(baseAdvancedExport => baseAdvancedExport.MicrosoftGraphClientId)
            // Value required, Id can't be empty when certificate authentication is configured
            .NotEmpty()
            .WithMessage("The Microsoft Graph client id is required for certificate-based authentication.")
            .When(baseAdvancedExport => baseAdvancedExport.AuthenticationMethod is ExchangeWSAuthenticationMethod.CertificateBased);

        // Enable validation for microsoft graph directory object
        RuleFor(baseAdvancedExport => baseAdvancedExport.MicrosoftGraphClientId)
            // Value must fit to a given regular expression
            .MatchesRegularExpressionFromAttribute(nameof(BaseOfficeExchangeAdvancedExport.MicrosoftGraphClientId))
            .When(baseAdvancedExport => !string.IsNullOrEmpty(baseAdvancedExport.MicrosoftGraphClientId));

        // Enable validation for microsoft graph directory object
        RuleFor(baseAdvancedExport => baseAdvancedExport.Office365GroupEmail)
            // Value must fit to a given regular expression
            .MatchesRegularExpressionFromAttribute(nameof(BaseOfficeExchangeAdvancedExport.Office365GroupEmail))
            .When(baseAdvancedExport => !string.IsNullOrEmpty(baseAdvancedExport.Office365GroupEmail));

        // Enable validation for microsoft graph directory object
        RuleFor(baseAdvancedExport => baseAdvancedExport.MicrosoftGraphPfxCertificatePath)
            // Value required, PFX file path can't be empty when certificate authentication is configured
            .NotEmpty()
            .WithMessage("The PFX certificate path is required for certificate-based authentication.")
            .When(advanced => advanced.AuthenticationMethod is ExchangeWSAuthenticationMethod.CertificateBased);

        // Enable validation for public folder
        RuleFor(baseAdvancedExport => baseAdvancedExport.ExchangeWsPublicFolderUserName)
            // Value must fit to a given regular expression
            .MatchesRegularExpressionFromAttribute(nameof(BaseOfficeExchangeAdvancedExport.ExchangeWsPublicFolderUserName))
            .When(baseAdvancedExport => !string.IsNullOrEmpty(baseAdvancedExport.ExchangeWsPublicFolderUserName));
    }
}

/*
 * Validates an advanced import configuration with FluentValidation, checking only the settings
 * that were actually supplied. Each rule sits inside a When guard, so null or empty values pass
 * untouched. Supplied URLs, identifiers and numeric limits go to pattern and range checks from the
 * PoweredBy.Domain.Extensions methods rather than to limits written here. The storage choice is
 * checked against the enum's defined members.
 */
using FluentValidation;


using PoweredBy.Domain.Extensions;


namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class BaseOfficeExchangeAdvancedImportValidator : AbstractValidator<BaseOfficeExchangeAdvancedImport>
{
    public BaseOfficeExchangeAdvancedImportValidator()
    {
        // A null or empty URL skips the pattern check, so a blank setting is accepted; for example
        // "" passes, while any non-empty text must match.
        When(x => !string.IsNullOrEmpty(x.DirectEwsUrl), () => {
            RuleFor(x => x.DirectEwsUrl).MatchesRegularExpressionFromAttribute();
        });
        // Null means the count was not set and skips the range check; a supplied value must lie
        // within the inclusive bounds the extension applies, with both ends allowed.
        When(x => x.RetryCount != null, () => {
            RuleFor(x => x.RetryCount).InclusiveBetweenRangeFromAttribute();
        });
        When(x => x.Timeout != null, () => {
            RuleFor(x => x.Timeout).InclusiveBetweenRangeFromAttribute();
        });
        When(x => x.ExchangeWsMaxWaitTime != null, () => {
            RuleFor(x => x.ExchangeWsMaxWaitTime).InclusiveBetweenRangeFromAttribute();
        }) ;
        When(x => !string.IsNullOrEmpty(x.SharePointAdminUrl), () => {
            RuleFor(x => x.SharePointAdminUrl).MatchesRegularExpressionFromAttribute();
        });
        When(x => x.SharePointRetryCount != null, () => {
            RuleFor(x => x.SharePointRetryCount).InclusiveBetweenRangeFromAttribute();
        });
        When(x => x.SharePointTimeout != null, () => {
            RuleFor(x => x.SharePointTimeout).InclusiveBetweenRangeFromAttribute();
        });
        When(x => x.AuthenticationMethod == mireza.Migration.Core.ExchangeWSAuthenticationMethod.OAuth, () => {
            RuleFor(x => x.MicrosoftGraphClientId).NotEmpty().WithMessage("For AppOnly OAuth login Client Id and Certificate Path are both needed").When(x => !string.IsNullOrEmpty(x.MicrosoftGraphClientId));
        });
        When(x => !string.IsNullOrEmpty(x.MicrosoftGraphClientId), () =>
        {
            RuleFor(x => x.MicrosoftGraphClientId).MatchesRegularExpressionFromAttribute();
        });

        When(x => !string.IsNullOrEmpty(x.Office365GroupEmail), () => {
            RuleFor(x => x.Office365GroupEmail).MatchesRegularExpressionFromAttribute();
        });
        When(x => x.AuthenticationMethod == mireza.Migration.Core.ExchangeWSAuthenticationMethod.OAuth, () =>
        {
            RuleFor(x => x.MicrosoftGraphPfxCertificatePath).NotEmpty().WithMessage("For AppOnly OAuth login Client Id and Certificate Path are both needed").When(x => !string.IsNullOrEmpty(x.MicrosoftGraphPfxCertificatePath));
        });

        // This guard tests only for null, unlike the URL and email guards, so an empty string
        // still goes through the pattern check.
        When(x => x.NestedPublicName != null, () =>
        {
            RuleFor(x => x.NestedPublicName).MatchesRegularExpressionFromAttribute();
        });
        When(x => x.SharePointProvisionSitesTimeoutCheck != null, () =>
        {
            RuleFor(x => x.SharePointProvisionSitesTimeoutCheck).InclusiveBetweenRangeFromAttribute();
        });
        When(x => x.MicrosoftGraphPageSize != null, () =>
        {
            RuleFor(x => x.MicrosoftGraphPageSize).InclusiveBetweenRangeFromAttribute();
        });
        When(x => x.Office365GroupTimeoutCheck != null, () =>
        {
            RuleFor(x => x.Office365GroupTimeoutCheck).InclusiveBetweenRangeFromAttribute();
        });
        When(x => x.SharePointOnlineMigrationApiStorage != null, () =>
        {
            // IsInEnum rejects an integer cast to the enum that matches no named member, such as a
            // value one past the last defined option.
            RuleFor(x => x.SharePointOnlineMigrationApiStorage).IsInEnum().WithMessage("Please choose either standard, azure or amazon for SharePoint online migration api output storage!");
        });

    }
}

/*
 * Includes the base export validator's rules, then checks AutoDiscoveryUrl and
 * MicrosoftGraphPageSize against the constraints declared on their attributes.
 */
using FluentValidation;
using PoweredBy.Domain.Extensions;
namespace PoweredBy.Domain.ConfigurationModels.Domain
{
	public class OfficeExportAdvancedValidator : AbstractValidator<OfficeExportAdvanced>
	{
		public OfficeExportAdvancedValidator()
		{
			Include(new BaseOfficeExchangeAdvancedExportValidator());
			// ApplyConditionTo.AllValidators makes the When guard cover the whole chain, so a null
			// or empty URL is never checked.
			RuleFor(_Settings => _Settings.AutoDiscoveryUrl).MatchesRegularExpressionFromAttribute<OfficeExportAdvanced>().When(_Settings => !string.IsNullOrEmpty(_Settings.AutoDiscoveryUrl), ApplyConditionTo.AllValidators);
			RuleFor(_Settings => _Settings.MicrosoftGraphPageSize).InclusiveBetweenRangeFromAttribute<OfficeExportAdvanced>().When(_Settings => _Settings.MicrosoftGraphPageSize.HasValue, ApplyConditionTo.AllValidators);
		}
	}
}

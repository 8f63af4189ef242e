/*
 * Includes the base import validator's rules, then matches a non-empty AutoDiscoveryUrl against a
 * URL pattern, failing with "Invalid Uri Format".
 */
using FluentValidation;
using PoweredBy.Domain.Extensions;
namespace PoweredBy.Domain.ConfigurationModels.Domain
{
	public class OfficeImportAdvancedValidator : AbstractValidator<OfficeImportAdvanced>
	{
		public OfficeImportAdvancedValidator()
		{
			Include(new BaseOfficeExchangeAdvancedImportValidator());
			// This is the same pattern as the attribute on OfficeExportAdvanced.AutoDiscoveryUrl;
			// changing only one lets import and export accept different URLs.
			RuleFor(_Settings => _Settings.AutoDiscoveryUrl)
				.Matches("^([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp]|[Ff][Tt][Pp])?(\\:\\/\\/)?[a-zA-Z0-9\\-\\.]+\\.[a-zA-Z]{2,3}(:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\\-\\._\\?\\,\\'/\\\\\\+&amp;%\\$#\\=~])*$")
				.WithMessage("Invalid Uri Format")
				.When(_Settings => !string.IsNullOrEmpty(_Settings.AutoDiscoveryUrl), ApplyConditionTo.AllValidators);
		}
	}
}

/*
 * Defines no rules, so every advanced PST export settings instance passes.
 */
using FluentValidation;
namespace PoweredBy.Domain.ConfigurationModels.Domain
{
	public class PstExportAdvancedSettingsValidator : AbstractValidator<PstExportAdvancedSettings>
	{
	}
}

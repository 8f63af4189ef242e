using FluentValidation;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

/// <summary>
/// Validator for ScalixSettingsExportAdvanced class.
/// </summary>

public class ScalixSettingsExportAdvancedValidator : AbstractValidator<ScalixSettingsExportAdvanced>
{
    /// <summary>
    /// No rules are declared, so every instance passes validation.
    /// </summary>
    public ScalixSettingsExportAdvancedValidator()
    {
    }
}

/*
 * Runs InclusiveBetweenRangeFromAttribute on the Box retry count and timeout. Each rule is guarded
 * by HasValue, so a null field never fails validation.
 */
using FluentValidation;
using PoweredBy.Domain.Extensions;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class BoxExportAdvancedSettingsValidator : AbstractValidator<BoxExportAdvancedSettings>
{
    public BoxExportAdvancedSettingsValidator()
    {
        RuleFor(e => e.RetryCount)
            .InclusiveBetweenRangeFromAttribute()
            .When(e => e.RetryCount.HasValue);

        RuleFor(e => e.Timeout)
            .InclusiveBetweenRangeFromAttribute()
            .When(e => e.Timeout.HasValue);
    }
}

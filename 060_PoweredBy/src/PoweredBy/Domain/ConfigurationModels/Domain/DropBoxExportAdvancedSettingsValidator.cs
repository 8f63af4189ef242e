/*
 * Runs InclusiveBetweenRangeFromAttribute on each of the three numeric Dropbox export settings.
 * Every rule is guarded by HasValue, so an unset field passes while an out-of-range one fails.
 */
using FluentValidation;
using PoweredBy.Domain.Extensions;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class DropBoxExportAdvancedSettingsValidator : AbstractValidator<DropBoxExportAdvancedSettings>
{
    public DropBoxExportAdvancedSettingsValidator()
    {
        RuleFor(e => e.DropboxMaximumResultsPerRequest)
            .InclusiveBetweenRangeFromAttribute()
            .When(e => e.DropboxMaximumResultsPerRequest.HasValue);

        RuleFor(e => e.RetryCount)
            .InclusiveBetweenRangeFromAttribute()
            .When(e => e.RetryCount.HasValue);

        RuleFor(e => e.Timeout)
            .InclusiveBetweenRangeFromAttribute()
            .When(e => e.Timeout.HasValue);
    }
}

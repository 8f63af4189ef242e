/*
 * Sets FluentValidation rules for GeneralMigrationAdvanced: the address must match a pattern, and
 * four numeric settings must fall in inclusive ranges, using the extension rules; each unset value
 * is skipped.
 */
using System.ComponentModel.DataAnnotations;
using FluentValidation;
using PoweredBy.Domain.Extensions;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

/// <summary>
/// Validates the advanced general migration settings
/// </summary>
public class GeneralMigrationAdvancedValidator : AbstractValidator<GeneralMigrationAdvanced>
{
    /// <summary>
    /// Adds validation rules for the advanced general migration settings.
    /// </summary>
    public GeneralMigrationAdvancedValidator()
    {
        // A null or empty address skips the pattern check, so a blank address is accepted.
        RuleFor(x => x.Address).MatchesRegularExpressionFromAttribute().When(x => !string.IsNullOrEmpty(x.Address));
        // Each numeric rule runs only when its value is set, so null passes without a range check.
        RuleFor(x => x.MemoryUsageMinimumAvailableMemoryInMBytes).InclusiveBetweenRangeFromAttribute()
            .When(x => x.MemoryUsageMinimumAvailableMemoryInMBytes != null);
        RuleFor(x => x.ItemExportDelay).InclusiveBetweenRangeFromAttribute()
            .When(x => x.ItemExportDelay != null);
        RuleFor(x => x.CollectCpuUsageInterval).InclusiveBetweenRangeFromAttribute()
            .When(x => x.CollectCpuUsageInterval != null);
        RuleFor(x => x.RunHistoryRetentionCount).InclusiveBetweenRangeFromAttribute()
            .When(x => x.RunHistoryRetentionCount is not null);
    }
}

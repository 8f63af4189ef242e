/*
 * Declares FluentValidation rules for the advanced Google Apps import settings. Each nullable
 * numeric setting gets a range check through the InclusiveBetweenRangeFromAttribute extension, so
 * the bounds come from that extension and not from this class.
 */
using FluentValidation;

using PoweredBy.Domain.Extensions;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class GoogleAppsImportAdvancedValidator : AbstractValidator<GoogleAppsImportAdvanced>
{
    public GoogleAppsImportAdvancedValidator()
    {
        // The When guard skips the rule while the value is null, so a setting left unset always
        // passes; this pattern repeats for every rule below.
        RuleFor(r => r.Timeout).InclusiveBetweenRangeFromAttribute().When(g => g.Timeout.HasValue);
        RuleFor(r => r.MaximumBatchCount).InclusiveBetweenRangeFromAttribute().When(g => g.MaximumBatchCount.HasValue);
        RuleFor(r => r.RetryCount).InclusiveBetweenRangeFromAttribute().When(g => g.RetryCount.HasValue);
        RuleFor(r => r.LockRetryCount).InclusiveBetweenRangeFromAttribute().When(g => g.LockRetryCount.HasValue);
        RuleFor(r => r.MaximumAttendees).InclusiveBetweenRangeFromAttribute().When(g => g.MaximumAttendees.HasValue);
        RuleFor(r => r.MaximumResultsPerRequest).InclusiveBetweenRangeFromAttribute().When(g => g.MaximumResultsPerRequest.HasValue);
        RuleFor(r => r.MaximumEmailBatchCount).InclusiveBetweenRangeFromAttribute().When(g => g.MaximumEmailBatchCount.HasValue);
        RuleFor(r => r.GoogleEmailMigrationDelay).InclusiveBetweenRangeFromAttribute().When(g => g.GoogleEmailMigrationDelay.HasValue);
        RuleFor(r => r.GoogleEmailImportThreadCount).InclusiveBetweenRangeFromAttribute().When(g => g.GoogleEmailImportThreadCount.HasValue);
    }
}

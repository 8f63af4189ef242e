/*
 * Checks the date ranges of a BatchGeneralMigration for four kinds of data: email, appointments,
 * documents and chat messages. In each range the From value must not be later than the To value.
 * All four rules fail with the same message. A rule runs only when both of its ends are set, so a
 * range that is open on either side passes.
 */
using FluentValidation;

namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class BatchGeneralMigrationValidator: AbstractValidator<BatchGeneralMigration>
    {
        public BatchGeneralMigrationValidator()
        {
            // Example: EmailFrom later than EmailTo fails, equal values pass, and EmailFrom set
            // with EmailTo null is skipped by When.
            RuleFor(e => e.EmailFrom)
                .LessThanOrEqualTo(e => e.EmailTo)
                .WithMessage("The date needs to be before or equal to the 'To' field.")
                .When(e => e.EmailFrom.HasValue && e.EmailTo.HasValue);

            RuleFor(e => e.AppointmentsFrom)
                .LessThanOrEqualTo(e => e.AppointmentsTo)
                .WithMessage("The date needs to be before or equal to the 'To' field.")
                .When(e => e.AppointmentsFrom.HasValue && e.AppointmentsTo.HasValue);

            RuleFor(e => e.DocumentsFromDate)
                .LessThanOrEqualTo(e => e.DocumentsToDate)
                .WithMessage("The date needs to be before or equal to the 'To' field.")
                .When(e => e.DocumentsFromDate.HasValue && e.DocumentsToDate.HasValue);

            RuleFor(e => e.ChatMessagesFromDate)
                .LessThanOrEqualTo(e => e.ChatMessagesToDate)
                .WithMessage("The date needs to be before or equal to the 'To' field.")
                .When(e => e.ChatMessagesFromDate.HasValue && e.ChatMessagesToDate.HasValue);
        }
    }
}

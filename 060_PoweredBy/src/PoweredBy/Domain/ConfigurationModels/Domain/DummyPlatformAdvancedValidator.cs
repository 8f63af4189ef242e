/*
 * Validates the optional numeric settings of a DummyPlatformAdvanced with FluentValidation, one
 * rule per setting for email, tasks, contacts, appointments and documents. Each rule hands its
 * value to the InclusiveBetweenRangeFromAttribute extension together with a key string, so the
 * allowed bounds are not written in this class. A rule runs only when its property holds a value,
 * so a setting left null passes with no error. No rule compares one property with another.
 */
using FluentValidation;
using PoweredBy.Domain.Extensions;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class DummyPlatformAdvancedValidator : AbstractValidator<DummyPlatformAdvanced>
    {
        /// <summary>
        /// All rules are registered once when the validator is built, and each Validate call runs
        /// every rule and collects all failures.
        /// </summary>
        public DummyPlatformAdvancedValidator()
        {
            // The key string is not the property name: email settings use keys that start with
            // DummyMailbox. Renaming a property does not change which range applies. The When
            // guard covers only this rule, so a null DummyEmailMinItems gives no error while a
            // value such as 0 is still checked.
            RuleFor(d => d.DummyEmailMinItems)
                .InclusiveBetweenRangeFromAttribute("DummyMailboxMinItemsValidator").When(d => d.DummyEmailMinItems.HasValue);

            RuleFor(d => d.DummyEmailMaxItems)
                .InclusiveBetweenRangeFromAttribute("DummyMailboxMaxItemsValidator").When(d => d.DummyEmailMaxItems.HasValue);
            
            // The minimum and maximum each have their own key, so each is checked only against its
            // own range.
            RuleFor(d => d.DummyEmailMinFolderWidth)
                .InclusiveBetweenRangeFromAttribute("DummyMailboxMinFolderWidthValidator").When(d => d.DummyEmailMinFolderWidth.HasValue);

            RuleFor(d => d.DummyEmailMaxFolderWidth)
                .InclusiveBetweenRangeFromAttribute("DummyMailboxMaxFolderWidthValidator").When(d => d.DummyEmailMaxFolderWidth.HasValue);
            
            RuleFor(d => d.DummyEmailMinFolderDepth)
                .InclusiveBetweenRangeFromAttribute("DummyMailboxMinFolderDepthValidator").When(d => d.DummyEmailMinFolderDepth.HasValue);

            RuleFor(d => d.DummyEmailMaxFolderDepth)
                .InclusiveBetweenRangeFromAttribute("DummyMailboxMaxFolderDepthValidator").When(d => d.DummyEmailMaxFolderDepth.HasValue);
            
            // The attachment share is checked like any count, and its scale comes from the range
            // found under its key.
            RuleFor(d => d.DummyEmailMaxAttachmentsPercents)
                .InclusiveBetweenRangeFromAttribute("DummyMailboxMaxAttachmentsPercentsValidator").When(d => d.DummyEmailMaxAttachmentsPercents.HasValue);

            RuleFor(d => d.DummyEmailMaxAttachmentSize)
                .InclusiveBetweenRangeFromAttribute("DummyMailboxMaxAttachmentSizeValidator").When(d => d.DummyEmailMaxAttachmentSize.HasValue);

            // The task counts use the DummyCalendar keys, the same two keys the appointment counts
            // use below, so both read one pair of ranges.
            RuleFor(d => d.DummyTasksMinItems)
                .InclusiveBetweenRangeFromAttribute("DummyCalendarMinItemsValidator").When(d => d.DummyTasksMinItems.HasValue);

            RuleFor(d => d.DummyTasksMaxItems)
                .InclusiveBetweenRangeFromAttribute("DummyCalendarMaxItemsValidator").When(d => d.DummyTasksMaxItems.HasValue);

            RuleFor(d => d.DummyContactsMinItems)
                .InclusiveBetweenRangeFromAttribute("DummyContactsMinItemsValidator").When(d => d.DummyContactsMinItems.HasValue);

            RuleFor(d => d.DummyContactsMaxItems)
                .InclusiveBetweenRangeFromAttribute("DummyContactsMaxItemsValidator").When(d => d.DummyContactsMaxItems.HasValue);

            RuleFor(d => d.DummyAppointmentsMinItems)
                .InclusiveBetweenRangeFromAttribute("DummyCalendarMinItemsValidator").When(d => d.DummyAppointmentsMinItems.HasValue);

            RuleFor(d => d.DummyAppointmentsMaxItems)
                .InclusiveBetweenRangeFromAttribute("DummyCalendarMaxItemsValidator").When(d => d.DummyAppointmentsMaxItems.HasValue);

            RuleFor(d => d.DummyAppointmentsMaxAttachmentsPercents)
                .InclusiveBetweenRangeFromAttribute("DummyCalendarMaxAttachmentsPercentsValidator").When(d => d.DummyAppointmentsMaxAttachmentsPercents.HasValue);

            // The document rules cover item counts, file size, and the width and depth of the
            // document folder tree.
            RuleFor(d => d.DummyDocumentsMinItems)
                .InclusiveBetweenRangeFromAttribute("DummyDocumentsMinItemsValidator").When(d => d.DummyDocumentsMinItems.HasValue);

            RuleFor(d => d.DummyDocumentsMaxItems)
                .InclusiveBetweenRangeFromAttribute("DummyDocumentsMaxItemsValidator").When(d => d.DummyDocumentsMaxItems.HasValue);

            RuleFor(d => d.DummyDocumentsMaxSize)
                .InclusiveBetweenRangeFromAttribute("DummyDocumentsMaxSizeValidator").When(d => d.DummyDocumentsMaxSize.HasValue);

            RuleFor(d => d.DummyDocumentsFoldersMinItems)
                .InclusiveBetweenRangeFromAttribute("DummyDocumentsFoldersMinItemsValidator").When(d => d.DummyDocumentsFoldersMinItems.HasValue);

            RuleFor(d => d.DummyDocumentsFoldersMaxItems)
                .InclusiveBetweenRangeFromAttribute("DummyDocumentsFoldersMaxItemsValidator").When(d => d.DummyDocumentsFoldersMaxItems.HasValue);
                
            RuleFor(d => d.DummyDocumentsFoldersMaxFolderWidth)
                .InclusiveBetweenRangeFromAttribute("DummyDocumentsFoldersMaxFolderWidthValidator").When(d => d.DummyDocumentsFoldersMaxFolderWidth.HasValue);

            // A new setting needs its own RuleFor with a key and the same HasValue guard to behave
            // like the rules above.
            RuleFor(d => d.DummyDocumentsFoldersMaxFolderDepth)
                .InclusiveBetweenRangeFromAttribute("DummyDocumentsFoldersMaxFolderDepthValidator").When(d => d.DummyDocumentsFoldersMaxFolderDepth.HasValue);
        }
    }

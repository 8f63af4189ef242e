/*
 * Adds the Office 365 plan choice to BaseOfficeExchangeImport under the Office365PlanOption key,
 * which has no Export suffix.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class OfficeImport : BaseOfficeExchangeImport
    {
        [ConfigurationMap("Office365PlanOption")]
        public O365Plan Office365PlanOption { get; set; }
    }
}

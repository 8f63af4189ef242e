/*
 * Adds the Office 365 plan choice to BaseOfficeExchangeExport under the key
 * Office365PlanOptionExport, distinct from the Office365PlanOption key used by OfficeImport.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class OfficeExport : BaseOfficeExchangeExport
    {
        [ConfigurationMap("Office365PlanOptionExport")]
        public O365Plan Office365PlanOption { get; set; }
    }
}

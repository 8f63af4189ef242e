using mireza.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels
{
    public class OfficeExport : BaseOfficeExchangeExport
    {
        /// <summary>
        /// The key ends in "Export" so that it stays apart from the import-side
        /// "Office365PlanOption" key.
        /// </summary>
        [ConfigurationMap("Office365PlanOptionExport")]
        public O365Plan Office365PlanOption { get; set; }
    }
}

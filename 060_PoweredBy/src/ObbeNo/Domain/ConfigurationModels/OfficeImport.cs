using mireza.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels
{
    public class OfficeImport : BaseOfficeExchangeImport
    {
        /// <summary>
        /// Shares the type of the export plan option but is stored under the key without the Export
        /// suffix.
        /// </summary>
        [ConfigurationMap("Office365PlanOption")]
        public O365Plan Office365PlanOption { get; set; }
    }
}

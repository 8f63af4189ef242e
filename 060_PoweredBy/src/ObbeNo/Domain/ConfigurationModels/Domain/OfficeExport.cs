namespace PoweredBy.Domain.ConfigurationModels.Domain;

using mireza.Migration.Core;
using Attributes;

public class OfficeExport : BaseOfficeExchangeExport
{
    /// <summary>
    /// Gets or sets the office365 plan option.
    /// </summary>
    /// <value>The office365 plan option.</value>
    [ConfigurationMap("Office365PlanOptionExport")]
    public O365Plan Office365PlanOption { get; set; }
}

/*
 * Exchange import advanced settings, with all members coming from
 * BaseOfficeExchangeImportAdvancedModel.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    public class ExchangeImportAdvancedModel : BaseOfficeExchangeImportAdvancedModel
    {
    }
}

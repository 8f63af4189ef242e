/*
 * Exchange export advanced settings, inheriting every member from
 * BaseOfficeExchangeAdvancedExportModel.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    public class ExchangeExportAdvancedNewModel : BaseOfficeExchangeAdvancedExportModel
    {
    }
}

/*
 * The advanced Exchange export options add no members of their own, and the validator applies only
 * the rules pulled in from BaseOfficeExchangeAdvancedExportValidator through Include.
 */
namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class ExchangeNewVersionExportAdvanced : BaseOfficeExchangeAdvancedExport
    {
    }

   
    public class ExchangeNewVersionExportAdvancedValidator : FluentValidation.AbstractValidator<ExchangeNewVersionExportAdvanced>
    {
        public ExchangeNewVersionExportAdvancedValidator()
        {
            Include(new BaseOfficeExchangeAdvancedExportValidator());
        }

    }

}

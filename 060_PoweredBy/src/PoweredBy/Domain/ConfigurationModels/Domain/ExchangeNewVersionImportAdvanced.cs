/*
 * The advanced Exchange import options add no members, and the validator applies only the rules
 * included from BaseOfficeExchangeAdvancedImportValidator.
 */
namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    public class ExchangeNewVersionImportAdvanced : BaseOfficeExchangeAdvancedImport
    {
    }

    
    public class ExchangeNewVersionImportAdvancedValidator : FluentValidation.AbstractValidator<ExchangeNewVersionImportAdvanced>
    {
        public ExchangeNewVersionImportAdvancedValidator()
        {
            Include(new BaseOfficeExchangeAdvancedImportValidator());
        }

    }

}

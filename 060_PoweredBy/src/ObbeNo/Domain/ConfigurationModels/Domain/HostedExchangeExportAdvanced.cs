/*
 * Hosted Exchange advanced export settings add no members to the shared base type, and their
 * validator reuses every base validator rule through Include.
 */
using FluentValidation;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class HostedExchangeExportAdvanced : BaseOfficeExchangeAdvancedExport
{
}
public class HostedExchangeExportAdvancedValidator : AbstractValidator<HostedExchangeExportAdvanced>
{
    public HostedExchangeExportAdvancedValidator()
    {
        this.Include( ( IValidator<HostedExchangeExportAdvanced> )new BaseOfficeExchangeAdvancedExportValidator() );
    }
}

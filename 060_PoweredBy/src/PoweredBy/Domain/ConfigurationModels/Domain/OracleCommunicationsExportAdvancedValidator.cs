/*
 * FluentValidation validator for the advanced Oracle Communications export settings; it defines no
 * rules.
 */
using FluentValidation;

namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class OracleCommunicationsExportAdvancedValidator : AbstractValidator<OracleCommunicationsExportAdvanced>
{
    public OracleCommunicationsExportAdvancedValidator()
    {
    }
}

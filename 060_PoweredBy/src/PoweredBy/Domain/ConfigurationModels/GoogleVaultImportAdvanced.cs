/*
 * Vault advanced import settings reuse the Google Apps advanced settings unchanged. Their
 * validator takes in the Google Apps rules through Include.
 */
using FluentValidation;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ConfigurationModels.Domain;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Domain.ConfigurationModels;

public class GoogleVaultImportAdvanced : GoogleAppsImportAdvanced
{
}

public class GoogleVaultImportAdvancedValidator : AbstractValidator<GoogleVaultImportAdvanced>
{
    public GoogleVaultImportAdvancedValidator()
    {
        Include(new GoogleAppsImportAdvancedValidator());
    }
}

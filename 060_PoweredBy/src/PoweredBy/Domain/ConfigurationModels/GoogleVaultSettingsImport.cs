/*
 * Vault import settings are the Google Apps import settings, inherited without changes.
 */
using mireza.Migration.Core;
using PoweredBy.Common.Enums;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ConfigurationModels.Domain;

namespace PoweredBy.Domain.ConfigurationModels;


public class GoogleVaultSettingsImport : GoogleAppsImport
{
}

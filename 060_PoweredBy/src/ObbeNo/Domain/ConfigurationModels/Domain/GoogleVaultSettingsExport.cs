/*
 * Exposes Vault export settings with the same shape as GoogleAppsExport.
 */
namespace PoweredBy.Domain.ConfigurationModels.Domain;

public class GoogleVaultSettingsExport : GoogleAppsExport
{
}

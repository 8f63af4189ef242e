/*
 * Derives from GoogleAppsExport without adding members, so it carries exactly the inherited
 * settings.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    public class GoogleVaultSettingsExport : GoogleAppsExport
    {
    }
}

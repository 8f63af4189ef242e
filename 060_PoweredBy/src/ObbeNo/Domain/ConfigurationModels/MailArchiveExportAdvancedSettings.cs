/*
 * Declares MailArchiveExportAdvancedSettings, a settings class with no properties or
 * ConfigurationMap keys.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
    public class MailArchiveExportAdvancedSettings
    {
    }
}

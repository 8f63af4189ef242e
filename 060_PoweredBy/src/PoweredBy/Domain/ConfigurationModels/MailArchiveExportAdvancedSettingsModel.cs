/*
 * An advanced settings type for mail archive exports that has only an empty constructor and no
 * properties.
 */
namespace PoweredBy.Domain.ConfigurationModels
{
  public class MailArchiveExportAdvancedSettingsModel
  {
    public MailArchiveExportAdvancedSettingsModel()
    {
    }
  }
}

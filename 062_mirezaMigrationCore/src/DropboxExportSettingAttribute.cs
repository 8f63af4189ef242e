/*
 * Subclass of ConfigurationAttribute with no members; its type alone marks Dropbox export
 * settings.
 */
namespace mireza.Migration.Core
{
    public class DropboxExportSettingAttribute : ConfigurationAttribute
    {
        public DropboxExportSettingAttribute() { }
    }
}

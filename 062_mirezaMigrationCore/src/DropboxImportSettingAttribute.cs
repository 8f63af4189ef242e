/*
 * Subclass of ConfigurationAttribute with no members; its type alone marks Dropbox import
 * settings.
 */
namespace mireza.Migration.Core
{
    public class DropboxImportSettingAttribute : ConfigurationAttribute
    {
        public DropboxImportSettingAttribute() { }
    }
}

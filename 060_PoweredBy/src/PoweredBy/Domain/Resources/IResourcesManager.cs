/*
 * Looks up the hidden configuration settings that apply to a folder context, a source export
 * platform, a destination import platform and a list of model names.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.HiddenConfigSettings;

namespace PoweredBy.Domain.Resources
{
    public interface IResourcesManager
    {
        IList<HiddenConfigSetting> GetHiddenConfigSettings(
            FolderContext folderContext,
            MigrationPlatformExport source,
            MigrationPlatformImport destination,
            IList<string> modelNames);
    }
}

using System.Collections.Generic;
using mireza.Migration.Core;

namespace mireza.Migration.Zimbra
{
    /// <summary>
    /// Reads a mailbox's folder tree from the admin XML and says which folders are migrated. The
    /// parsing is FolderListBuilder's (019); this class gives it the names the exporters call.
    /// </summary>
    internal sealed class ZimbraFolderParser
    {
        private readonly FolderListBuilder _builder;

        public ZimbraFolderParser(Configuration configuration, string basePath)
        {
            _builder = new FolderListBuilder(configuration, basePath);
        }

        public void LoadFromXml(string xml)
        {
            _builder.ParseFolderTree(xml);
        }

        public List<ZimbraFolder> GetFolders()
        {
            return _builder.GetAllFolders();
        }

        public List<ZimbraFolder> GetMailFolders()
        {
            return _builder.GetMailFolders();
        }

        public List<ZimbraFolder> GetCalendarFolders()
        {
            return _builder.GetCalendarFolders();
        }

        public List<ZimbraFolder> GetContactFolders()
        {
            return _builder.GetContactFolders();
        }

        public List<ZimbraFolder> GetTaskFolders()
        {
            return _builder.GetTaskFolders();
        }

        public bool IsMigrationAllowed(ZimbraFolder folder)
        {
            return _builder.ShouldMigrateFolder(folder);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using mireza.Migration.Core;
using mireza.Migration.Pst;
using Independentsoft.Pst;
using NLog;

/// <summary>
/// Base of the PST exporters for one kind of item (appointments, tasks, notes, contacts). The file
/// is walked folder by folder; every folder holding items of that kind gets its container created
/// first, then each of its items is exported. The default folder of the kind (found by its
/// singular, plural or display name, or the configured special-folder name) is exported under an
/// empty folder name, which the exporters map to the user's main calendar, address book or list.
/// </summary>
internal abstract class PstItemExporterBase<T> : ItemExporterBase where T : Item
{
    private static readonly Logger logger = LogManager.GetLogger("Migration.Pst.Items");

    protected UserStatistics userStatistics;

    /// <summary>Items saved to the target in this run.</summary>
    protected int contactsCreated;

    protected PstItemExporterBase(Configuration configuration) : base(configuration)
    {
    }

    /// <summary>Creates the target container (calendar, address book ...) for a folder.</summary>
    public abstract void CreateAddressBook(Folder folder, string folderName);

    public abstract void ExportItem(T item, UserStatistics statistics, Folder folder, string folderName);

    public void ExportPstFile(string filePath, string defaultName, string defaultPluralName, string defaultDisplayName)
    {
        var defaultNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { defaultName, defaultPluralName, defaultDisplayName };
        if (PstUserExporter.SpecialFolderNames != null && PstUserExporter.SpecialFolderNames.TryGetValue(defaultName, out var configuredName) && !string.IsNullOrEmpty(configuredName))
            defaultNames.Add(configuredName);

        using (var pstFile = new PstFile(filePath, Encoding.GetEncoding(_configuration.PstEncoding)))
        {
            var folders = new List<Folder> { pstFile.MailboxRoot };
            folders.AddRange(pstFile.MailboxRoot.GetFolders(true));

            foreach (var folder in folders)
            {
                if (Controller.Stop) return;
                ExportFolder(folder, defaultNames.Contains(folder.DisplayName ?? string.Empty) ? string.Empty : folder.DisplayName);
            }
        }

        logger.Info("{0}: {1} {2} item(s) saved from {3}", _userId, contactsCreated, typeof(T).Name, filePath);
    }

    private void ExportFolder(Folder folder, string folderName)
    {
        var containerCreated = false;
        for (var i = 0; i < folder.ChildrenCount; i++)
        {
            if (Controller.Stop) return;

            IList<Item> items;
            try
            {
                items = folder.GetItems(i, i + 1);
            }
            catch (Exception ex)
            {
                // An unreadable item is logged and the rest of the folder is still exported.
                logger.Warn(ex, "Could not read item {0} of folder {1}", i, folder.DisplayName);
                continue;
            }

            foreach (var item in items)
            {
                if (!(item is T typed) || item.IsHidden || item.IsSystem) continue;

                if (!containerCreated)
                {
                    CreateAddressBook(folder, folderName);
                    containerCreated = true;
                }

                ExportItem(typed, userStatistics, folder, folderName);
            }
        }
    }
}

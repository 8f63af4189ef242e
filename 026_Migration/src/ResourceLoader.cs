using System.Collections.Generic;

/// <summary>
/// UI texts 026 asks for by key (AddressBookImporter, UserSettingsExporter). The resource file was
/// missing; the English texts below are written from the key names. An unknown key comes back as
/// itself.
/// </summary>
internal static class ResourceLoader
{
    private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
    {
        { "uiFolderNameJournal", "Journal" },
        { "uiFolderNameNotes", "Notes" },
        { "uiFolderNameTasks", "Tasks" },
        { "uiMigrationStatusPreloadingFolders", "Preloading folders" },
        { "uiMigrationStatusPreloadingContactGroups", "Preloading contact groups" },
        { "uiMigrationStatusPreloadingContactGroupMembers", "Preloading contact group members" },
        { "uiMigrationSubjectOutOfOffice", "Out of Office" },
    };

    public static string GetString(string key)
    {
        return key != null && Texts.TryGetValue(key, out var text) ? text : key;
    }
}

using System.ComponentModel;
using mireza.Common;
using mireza.Migration.Core;

/// <summary>
/// Settings page of the migration settings panel. Import options of the destination: existing and failed items, personal folder prefixes, the orphan folder and the litigation hold.
/// MigrationSettingsPanel.CopyConfigurationProperties copies each public property to and from the
/// Configuration property of the same name.
/// </summary>
internal sealed class ImportOptionsSettings
{
    private readonly bool _autoBackupToLog;
    private readonly MigrationContext _migrationContext;
    private bool _skipPostProcessingOfExistingItems;
    private bool _forceFailedItemsIfAny;
    private bool _prefixPersonalFolders;
    private string _orphanedItemsFolder;
    private bool _migrateDeletedItemsToLitigationHold;

    public ImportOptionsSettings(bool autoBackupToLog, MigrationContext migrationContext)
    {
        _autoBackupToLog = autoBackupToLog;
        _migrationContext = migrationContext;
    }

    [Category("Import Options")]
    [DisplayName("Skip Post Processing of Existing Items")]
    [Description("Items that already exist in the destination are not processed again.")]
    public bool SkipPostProcessingOfExistingItems { get => _skipPostProcessingOfExistingItems; set => _skipPostProcessingOfExistingItems = value; }

    [Category("Import Options")]
    [DisplayName("Force Failed Items")]
    [Description("Retry items that failed in an earlier run.")]
    public bool ForceFailedItemsIfAny { get => _forceFailedItemsIfAny; set => _forceFailedItemsIfAny = value; }

    [Category("Import Options")]
    [DisplayName("Prefix Personal Folders")]
    [Description("Prefix the names of personal folders.")]
    public bool PrefixPersonalFolders { get => _prefixPersonalFolders; set => _prefixPersonalFolders = value; }

    [Category("Import Options")]
    [DisplayName("Orphan Folder")]
    [Description("Folder that receives items whose source folder is unknown.")]
    public string OrphanedItemsFolder { get => _orphanedItemsFolder; set => _orphanedItemsFolder = value; }

    [Category("Import Options")]
    [DisplayName("Migrate Deleted Items To Litigation Hold")]
    [Description("Put the deleted items into the litigation hold of the destination mailbox.")]
    public bool MigrateDeletedItemsToLitigationHold { get => _migrateDeletedItemsToLitigationHold; set => _migrateDeletedItemsToLitigationHold = value; }
}

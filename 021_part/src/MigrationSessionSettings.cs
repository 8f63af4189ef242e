using System.ComponentModel;
using mireza.Common;
using mireza.Migration.Core;

/// <summary>
/// Settings page of the migration settings panel. Session settings: the source and destination platforms, which the user chooses here (a new choice goes through MigrationForm.SetExportPlatform/SetImportPlatform to the panel and the configuration), and the configuration's name. The save/load enable action is kept for the form that hosts the page.
/// MigrationSettingsPanel.CopyConfigurationProperties copies each public property to and from the
/// Configuration property of the same name.
/// </summary>
internal sealed class MigrationSessionSettings
{
    private readonly bool _autoBackupToLog;
    private readonly MigrationContext _migrationContext;
    private readonly System.Windows.Forms.MethodInvoker _enableSaveLoad;
    // A new configuration's platforms (Configuration's defaults), which a save writes when no file was loaded.
    private MigrationPlatformExport _migrationPlatform = MigrationPlatformExport.GoogleAppsMigration;
    private MigrationPlatformImport _migrationPlatformImport;
    private string _configurationName;

    public MigrationSessionSettings(bool autoBackupToLog, System.Windows.Forms.MethodInvoker enableSaveLoad, MigrationContext migrationContext)
    {
        _autoBackupToLog = autoBackupToLog;
        _migrationContext = migrationContext;
        _enableSaveLoad = enableSaveLoad;
    }

    [Category("Session")]
    [DisplayName("Source Migration Platform")]
    [Description("The platform the items are exported from.")]
    public MigrationPlatformExport MigrationPlatform { get => _migrationPlatform; set { if (_migrationPlatform != value) { _migrationPlatform = value; _migrationContext?.SetExportPlatform(value); } } }

    [Category("Session")]
    [DisplayName("Destination Migration Platform")]
    [Description("The platform the items are imported into.")]
    public MigrationPlatformImport MigrationPlatformImport { get => _migrationPlatformImport; set { if (_migrationPlatformImport != value) { _migrationPlatformImport = value; _migrationContext?.SetImportPlatform(value); } } }

    [Category("Session")]
    [DisplayName("Configuration Name")]
    [Description("The name of this migration configuration.")]
    public string ConfigurationName { get => _configurationName; set => _configurationName = value; }
}

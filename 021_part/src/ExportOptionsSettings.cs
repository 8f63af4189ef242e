using System.ComponentModel;
using mireza.Common;
using mireza.Migration.Core;

/// <summary>
/// Settings page of the migration settings panel. Export options of the source migration: mailbox rules, group members and the Teams items read from the source.
/// MigrationSettingsPanel.CopyConfigurationProperties copies each public property to and from the
/// Configuration property of the same name.
/// </summary>
internal sealed class ExportOptionsSettings
{
    private readonly bool _autoBackupToLog;
    private readonly MigrationContext _migrationContext;
    private bool _exportMailboxRules;
    private bool _exportAllGroupMembers;
    private bool _exportTeamChannelTabs;
    private bool _exportTeamsPlanner;

    public ExportOptionsSettings(bool autoBackupToLog, MigrationContext migrationContext)
    {
        _autoBackupToLog = autoBackupToLog;
        _migrationContext = migrationContext;
    }

    [Category("Export Options")]
    [DisplayName("Export Mail Box Rules")]
    [Description("Export the mailbox rules of each user.")]
    public bool ExportMailboxRules { get => _exportMailboxRules; set => _exportMailboxRules = value; }

    [Category("Export Options")]
    [DisplayName("Migrate All Group Members")]
    [Description("Export every member of a group, not only the migrated users.")]
    public bool ExportAllGroupMembers { get => _exportAllGroupMembers; set => _exportAllGroupMembers = value; }

    [Category("Teams Options")]
    [DisplayName("Export Team Channel Tabs")]
    [Description("Export the tabs of each team channel.")]
    public bool ExportTeamChannelTabs { get => _exportTeamChannelTabs; set => _exportTeamChannelTabs = value; }

    [Category("Teams Options")]
    [DisplayName("Export Teams Planner")]
    [Description("Export the Planner plans of each team.")]
    public bool ExportTeamsPlanner { get => _exportTeamsPlanner; set => _exportTeamsPlanner = value; }
}

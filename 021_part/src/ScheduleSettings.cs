using System.ComponentModel;
using mireza.Common;
using mireza.Migration.Core;

/// <summary>
/// Settings page of the migration settings panel. Scheduling options: how many migrations of this configuration may run at the same time.
/// MigrationSettingsPanel.CopyConfigurationProperties copies each public property to and from the
/// Configuration property of the same name.
/// </summary>
internal sealed class ScheduleSettings
{
    private int _limitSimultaneousMigrationsForConfig;

    public ScheduleSettings()
    {
    }

    [Category("Schedule")]
    [DisplayName("Limit Simultaneous Migrations")]
    [Description("How many migrations of this configuration may run at the same time.")]
    public int LimitSimultaneousMigrationsForConfig { get => _limitSimultaneousMigrationsForConfig; set => _limitSimultaneousMigrationsForConfig = value; }
}

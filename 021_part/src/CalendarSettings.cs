using System.ComponentModel;
using mireza.Common;
using mireza.Migration.Core;

/// <summary>
/// Settings page of the migration settings panel. Calendar options: shared calendars, busy status and the appointments that are migrated.
/// MigrationSettingsPanel.CopyConfigurationProperties copies each public property to and from the
/// Configuration property of the same name.
/// </summary>
internal sealed class CalendarSettings
{
    private readonly bool _autoBackupToLog;
    private readonly MigrationContext _migrationContext;
    private bool _migrateSharedCalendars;
    private bool _forceBusyStatus;
    private OwnedAppointmentsOnlyMigration _ownedAppointmentsOnlyMigration;

    public CalendarSettings(bool autoBackupToLog, MigrationContext migrationContext)
    {
        _autoBackupToLog = autoBackupToLog;
        _migrationContext = migrationContext;
    }

    [Category("Calendar Options")]
    [DisplayName("Incoming Shared Calendars")]
    [Description("Migrate the calendars shared with the user.")]
    public bool MigrateSharedCalendars { get => _migrateSharedCalendars; set => _migrateSharedCalendars = value; }

    [Category("Calendar Options")]
    [DisplayName("Force Appointment Busy Status")]
    [Description("Mark every migrated appointment as busy.")]
    public bool ForceBusyStatus { get => _forceBusyStatus; set => _forceBusyStatus = value; }

    [Category("Calendar Options")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [DisplayName("Owned Appointments Only")]
    [Description("Which appointments are migrated: all, or only those the user owns.")]
    public OwnedAppointmentsOnlyMigration OwnedAppointmentsOnlyMigration { get => _ownedAppointmentsOnlyMigration; set => _ownedAppointmentsOnlyMigration = value; }
}

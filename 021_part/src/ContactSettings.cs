using System.ComponentModel;
using mireza.Common;
using mireza.Migration.Core;

/// <summary>
/// Settings page of the migration settings panel. Contact options: shared address books and the processing of the system address book.
/// MigrationSettingsPanel.CopyConfigurationProperties copies each public property to and from the
/// Configuration property of the same name.
/// </summary>
internal sealed class ContactSettings
{
    private readonly bool _autoBackupToLog;
    private readonly MigrationContext _migrationContext;
    private bool _migrateSharedContacts;
    private AddressBookMigration _addressBookMigration;
    private SystemAddressBookSyncType _systemAddressBookSyncType;

    public ContactSettings(bool autoBackupToLog, MigrationContext migrationContext)
    {
        _autoBackupToLog = autoBackupToLog;
        _migrationContext = migrationContext;
    }

    [Category("Contact Options")]
    [DisplayName("Incoming Shared Address Books")]
    [Description("Migrate the address books shared with the user.")]
    public bool MigrateSharedContacts { get => _migrateSharedContacts; set => _migrateSharedContacts = value; }

    [Category("Contact Options")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [DisplayName("Address Book Processing")]
    [Description("How the address books are processed.")]
    public AddressBookMigration AddressBookMigration { get => _addressBookMigration; set => _addressBookMigration = value; }

    [Category("Contact Options")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [DisplayName("System Address Book Sync Type")]
    [Description("How the system address book is synchronised.")]
    public SystemAddressBookSyncType SystemAddressBookSyncType { get => _systemAddressBookSyncType; set => _systemAddressBookSyncType = value; }
}

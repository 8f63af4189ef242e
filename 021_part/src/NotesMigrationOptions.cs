using mireza.Common;
using mireza.Common.UI;
using mireza.Migration.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

/// <summary>
/// Options shown in a property grid for a Notes migration. DefaultValue attributes only drive the
/// grid's bold/reset display; the initial value comes from the property initializer.
/// NotesArchiveMigration, NotesNameResolutionEmail, NotesNameResolutionAppointments and
/// NotesNameResolutionContacts have no initializer, so they start at the enum's zero value. If that
/// differs from the declared DefaultValue, the grid shows a fresh instance as changed. The three
/// name resolution properties share one display name and are told apart only by category. The form
/// type lists are seeded with the standard Notes form names. Clearing a list removes those defaults
/// rather than restoring them. Default views are "$VIMPeople" for people and "$Calendar" for
/// resource appointments. The startup delay defaults to 10000 and is never range-checked.
/// </summary>
[DefaultProperty("ArchiveMigration")]
internal sealed class NotesMigrationOptions
{
    /// <summary>
    /// Gets or sets the notes archive migration.
    /// </summary>
    [DisplayName("Account/Archive Processing")]
    [Category("Account/Archive Settings")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [DefaultValue(ArchiveMigration.None)]
    [Description("Choose the combination of accounts and archives to migrate.")]
    public ArchiveMigration NotesArchiveMigration { get; set; }
    /// <summary>
    /// Gets or sets the name resolution used for messages.
    /// </summary>
    [Category("Message Settings")]
    [DisplayName("Name Resolution")]
    [DefaultValue(NotesNameResolution.DestinationSystem)]
    [Description("Resolve canonical Notes Names to match addresses in the destination system, or to the original Internet Address within Notes.")]
    [TypeConverter(typeof(CommonEnumConverter))]
    public NotesNameResolution NotesNameResolutionEmail { get; set; }
    /// <summary>
    /// Gets or sets the Notes Sent Items Location - default = Sent
    /// </summary>
    [Description("Specify the destination in the destination system for Sent messages.")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [Category("Message Settings")]
    [DisplayName("Sent Items Destination")]
    [DefaultValue(NotesSentItemsDestination.SentItemsOnly)]
    public NotesSentItemsDestination NotesSentItemsDestination { get; set; } = NotesSentItemsDestination.SentItemsOnly;
    /// <summary>
    /// Gets or sets the domain used for name resolution in the destination system.
    /// </summary>
    [DefaultValue("")]
    [DisplayName("Domain Replacement")]
    [Category("Other Settings")]
    [Description("Use the specified domain when using 'Name Resolution' set to 'Destination System'. If empty, the destination domain will be used.")]
    public string NotesDomainReplacement { get; set; } = string.Empty;
    /// <summary>
    /// Gets or sets the notes custom views.
    /// </summary>
    [Category("Message Settings")]
    [Editor(typeof(PropertyEditor<NameValuePairListProperty, CustomNameValuePairForm, List<NameValueStringPair>>), typeof(UITypeEditor))]
    [Description("Define any views to be migrated outside of the normal email folder structure. Specify the full view name and the folder to which they will be migrated.")]
    [TypeConverter(typeof(StringListTypeConverter))]
    [DisplayName("Migrate Non-Standard Views")]
    public List<NameValueStringPair> NotesCustomViews { get; set; } = new List<NameValueStringPair> { };
    /// <summary>
    /// Gets or sets the server to IP address mappings.
    /// </summary>
    [DisplayName("Server Address Mapping")]
    [Editor(typeof(PropertyEditor<NameValuePairListProperty, CustomNameValuePairForm, List<NameValueStringPair>>), typeof(UITypeEditor))]
    [Description("Define any Server to IP mappings e.g. USERS08/SRV/COMPANY => 203.0.113.34.")]
    [Category("Other Settings")]
    [TypeConverter(typeof(StringListTypeConverter))]
    public List<NameValueStringPair> NotesServerToIPMapping { get; set; } = new List<NameValueStringPair> { };
    /// <summary>
    /// Gets or sets a value indicating whether X headers should be removed from messages.
    /// </summary>
    [Category("Message Settings")]
    [DefaultValue(true)]
    [DisplayName("Remove X-Headers")]
    [Description("Remove any 'X-Notes-Item' headers from messages before transferring to the destination system.")]
    public bool NotesRemoveXHeaders { get; set; } = true;
    /// <summary>
    /// Gets or sets a value indicating whether [notes use date filtered view].
    /// </summary>
    [DisplayName("Use Date Filtered Views")]
    [Description("Use date ranges to filter email folders. Can improve performance on large folders.")]
    [Category("Message Settings")]
    [DefaultValue(false)]
    public bool NotesUseDateFilteredView { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether [convert rtf to mime].
    /// </summary>
    [DefaultValue(true)]
    [DisplayName("Convert RTF To Mime")]
    [Description("Convert Notes RTF Documents to Mime. Requires extra local disk space for temporary cache.")]
    [Category("Message Settings")]
    public bool NotesConvertToMime { get; set; } = true;
    /// <summary>
    /// Gets or sets the name resolution used for appointments.
    /// </summary>
    [TypeConverter(typeof(CommonEnumConverter))]
    [Description("Resolve canonical Notes Names to match addresses in the destination system, or to the original Internet Address within Notes.")]
    [DefaultValue(NotesNameResolution.DestinationSystem)]
    [DisplayName("Name Resolution")]
    [Category("Appointment Settings")]
    public NotesNameResolution NotesNameResolutionAppointments { get; set; }
    /// <summary>
    /// Gets or sets the name of the resource calendar view.
    /// </summary>
    [DisplayName("Resource Appointments View Name")]
    [DefaultValue("$Calendar")]
    [Description("The name of the view within the resource database containing resource appointment information.")]
    [Category("Appointment Settings")]
    public string NotesResourceCalendarView { get; set; } = "$Calendar";
    /// <summary>
    /// Gets or sets a value indicating whether [notes ignore resource appointments without config].
    /// </summary>
    [DefaultValue(false)]
    [Category("Appointment Settings")]
    [Description("When migrating resource appointments, ignore those without a resolvable owner resource.")]
    [DisplayName("Ignore Unresolvable Resource Appointment Owners")]
    public bool NotesIgnoreResourceAppointmentsWithoutConfig { get; set; }
    /// <summary>
    /// Gets or sets a value indicating the notes startup delay.
    /// </summary>
    [DisplayName("Startup Delay")]
    [Category("System Settings")]
    [Description("The time delay to wait when starting up migrations (required to prevent errors in the Notes client - do not change without advice).")]
    [DefaultValue(10000)]
    public int NotesStartupDelay { get; set; } = 10000;
    /// <summary>
    /// Gets or sets the notes address book migration.
    /// </summary>
    [DefaultValue(AddressBookMigration.AddressBookUsers)]
    [Description("Choose the combination of address books to migrate to users personal contacts.")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [Category("Contact Settings")]
    [DisplayName("Address Book Processing")]
    public AddressBookMigration NotesAddressBookMigration { get; set; } = AddressBookMigration.AddressBookUsers;
    /// <summary>
    /// Gets or sets the name resolution used for contacts.
    /// </summary>
    [DisplayName("Name Resolution")]
    [TypeConverter(typeof(CommonEnumConverter))]
    [Category("Contact Settings")]

    [Description("Resolve canonical Notes Names to match addresses in the destination system, or to the original Internet Address within Notes.")]
    [DefaultValue(NotesNameResolution.DestinationSystem)]
    public NotesNameResolution NotesNameResolutionContacts { get; set; }
    /// <summary>
    /// Gets or sets a value indicating the NotesExportGroupMembers.
    /// </summary>
    [Category("Contact Settings")]
    [DisplayName("Migrate All Group Members")]
    [Description("Migrate all members of distribution lists from the selected address books, regardless of the actual containing address book.")]
    [DefaultValue(true)]
    public bool NotesExportAllGroupMembers { get; set; } = true;
    /// <summary>
    /// Gets or sets the notes people view / directory navigator.
    /// </summary>
    [DisplayName("People View Name")]
    [Description("The name of the Notes view containing contact information.")]
    [Category("Contact Settings")]
    [DefaultValue("$VIMPeople")]
    public string NotesPeopleView { get; set; } = "$VIMPeople";
    /// <summary>
    /// Gets or sets the notes group view.
    /// </summary>
    [DefaultValue("Groups")]
    [Category("Contact Settings")]
    [DisplayName("Groups View Name")]
    [Description("The name of the Notes view containing contact Group information.")]
    public string NotesGroupsView { get; set; } = "Groups";
    /// <summary>
    /// Gets or sets the notes mail form types.
    /// </summary>
    [Category("Form Types")]
    [DisplayName("Mail Form Types")]
    [Description("Specify a list of form type names that will be used for the specified items.")]
    [TypeConverter(typeof(StringListTypeConverter))]
    [Editor(typeof(PropertyEditor<StringListProperty, StringForm, List<string>>), typeof(UITypeEditor))]
    public List<string> NotesMailFormTypes { get; set; } = new List<string> { "Memo", "Note", "Reply", "Notice" };
    /// <summary>
    /// Gets or sets the notes appointment form Types.
    /// </summary>
    [TypeConverter(typeof(StringListTypeConverter))]
    [Editor(typeof(PropertyEditor<StringListProperty, StringForm, List<string>>), typeof(UITypeEditor))]
    [Description("Specify a list of form type names that will be used for the specified items.")]
    [Category("Form Types")]
    [DisplayName("Appointment Form Types")]
    public List<string> NotesAppointmentFormTypes { get; set; } = new List<string> { "Appointment", "Cancellation", "DelegateAppointmentNotice", "DelegateCancellationNotice", "DelegatedUpdateNotice", "Meeting", "MeetingCancellation", "MeetingRecord", "MeetingReschedule", "Reschedule", "Response", "Scheduling", "Unknown" };
    /// <summary>
    /// Gets or sets the notes group form type.
    /// </summary>
    [TypeConverter(typeof(StringListTypeConverter))]
    [Description("Specify a list of form type names that will be used for the specified items.")]
    [Editor(typeof(PropertyEditor<StringListProperty, StringForm, List<string>>), typeof(UITypeEditor))]
    [DisplayName("Group Form Types")]
    [Category("Form Types")]
    public List<string> NotesGroupFormTypes { get; set; } = new List<string> { "Room", "Location", "Group", "ContactGroup" };
    /// <summary>
    /// Gets or sets the type of the notes contact form.
    /// </summary>
    [Description("Specify a list of form type names that will be used for the specified items.")]
    [Category("Form Types")]
    [Editor(typeof(PropertyEditor<StringListProperty, StringForm, List<string>>), typeof(UITypeEditor))]
    [TypeConverter(typeof(StringListTypeConverter))]
    [DisplayName("Contact Form Types")]
    public List<string> NotesContactFormTypes { get; set; } = new List<string> { "Card", "OS/2 PIM Card", "VIM Card", "Person" };
    /// <summary>
    /// Gets or sets the type of the notes resource form.
    /// </summary>
    [DisplayName("Resource Appointment Form Types")]
    [TypeConverter(typeof(StringListTypeConverter))]
    [Editor(typeof(PropertyEditor<StringListProperty, StringForm, List<string>>), typeof(UITypeEditor))]
    [Category("Form Types")]
    [Description("Specify a list of form type names that will be used for the specified items.")]
    public List<string> NotesResourceFormTypes { get; set; } = new List<string> { "Room", "Location" };
}

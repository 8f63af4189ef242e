/*
 * Holds the advanced migration options that a property grid edits. Each public property carries
 * attributes that set its grid category, label, help text, default marker, text converter and
 * pop-up editor. The constructor does nothing, so every starting value comes from a field or
 * property initializer. DefaultValue attributes only tell the grid which values count as
 * unchanged, so an initializer and its attribute have to be changed together. Four file-extension
 * lists and four From dates are checked in their setters: on bad input they show an error box and
 * return, keeping the previous value, instead of throwing. Every other setter stores whatever it
 * is given.
 */
using mireza.Common;
using mireza.Common.UI;
using mireza.Migration.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

/// <summary>
/// DefaultProperty names the row the grid selects first when this object is shown. The name is a
/// plain string, so renaming MigrateAllCalendars means updating this attribute too.
/// </summary>
[DefaultProperty("MigrateAllCalendars")]
sealed class MigrationSettings4
{
	/// <summary>
	/// Empty because field and property initializers run before this body, so a new instance
	/// already holds every starting value listed below.
	/// </summary>
	public MigrationSettings4()
	{
	}

	#region Drive Options

	/// <summary>
	/// CommonEnumConverter supplies the text the grid shows for each enum member. The attribute and
	/// the initializer both name InPlaceOnly, so the grid shows the starting value as unchanged.
	/// </summary>
	[TypeConverter(typeof(CommonEnumConverter))]
	[Description("Choose to migrate email attachments to Drive.")]
	[DisplayName("Email Attachment Document Migration")]
	[DefaultValue(DocumentMigrationType.InPlaceOnly)]
	[Category("Email Attachments to Drive")]
	public DocumentMigrationType DocumentsMigrationType { get; set; } = DocumentMigrationType.InPlaceOnly;

	/// <summary>
	/// Same pattern as DocumentsMigrationType, with None used both as the starting value and as the
	/// grid default.
	/// </summary>
	[DefaultValue(DocumentEmailSharingType.None)]
	[DisplayName("Email Attachment Document Sharing")]
	[Category("Email Attachments to Drive")]
	[Description("When migrating email attachments or file system files, choose whether the document should be shared with recipients of the original email.")]
	[TypeConverter(typeof(CommonEnumConverter))]
	public DocumentEmailSharingType DocumentEmailSharingType { get; set; } = DocumentEmailSharingType.None;

	/// <summary>
	/// StringListTypeConverter gives the grid a text form of the list, and the Editor attribute
	/// opens the list editor for it. There is no DefaultValue because attribute arguments must be
	/// constants and a List cannot be one.
	/// </summary>
	[DisplayName("File Extensions")]
	[Description("Specify the list of file extensions, one per line in the format '*.ext', that will be migrated from email attachments (*.* for all)")]
	[TypeConverter(typeof(StringListTypeConverter))]
	[Category("Email Attachments to Drive")]
	[Editor(typeof(
			PropertyEditor<StringListProperty, StringForm, List<string>>
			), typeof(UITypeEditor))]
	public List<string> DocumentsEmailExtensions
	{
		get { return documentsEmailExtensions; }
		set
		{
			// Every entry is checked before anything is assigned, so one bad entry rejects the
			// whole list. For example, with { "*.pdf", X } where X fails FileFilterMatch, the box
			// names X and the property keeps its old list.
			foreach (var item in value)
			{
				if (!StringUtil.FileFilterMatch.IsMatch(item))
				{
					MessageBoxEx.Show(string.Format(ZenroVo.Properties.Resources.AdvancedSettings_InvalidFileFilter,
						item), ZenroVo.Properties.Resources.ErrorCaption,
						System.Windows.Forms.MessageBoxButtons.OK,
						System.Windows.Forms.MessageBoxIcon.Stop);
					// Returning instead of throwing means the caller gets no exception and must
					// read the property back to learn that nothing changed.
					return;
				}
			}

			// Stores the caller's list object itself, not a copy, so later changes made to that
			// list show through this property.
			documentsEmailExtensions = value;
		}
	}
	/// <summary>
	/// Starts with the single wildcard entry, which the help text describes as matching all
	/// extensions.
	/// </summary>
	private List<string> documentsEmailExtensions = new List<string>() { "*.*" };

	[Category("Email Attachments to Drive")]
	[DisplayName("Add Document Links")]
	[Description("If documents are uploaded to Drive for an email message, modify that message to include links to the documents.")]
	[DefaultValue(true)]
	public bool DocumentsModifyMessages { get; set; } = true;

	[Category("Email Attachments to Drive")]
	[Description("If documents are uploaded to Drive for an email message, remove the attachments from the original message.")]
	[DefaultValue(true)]
	[DisplayName("Drop Migrated Attachments")]
	public bool DocumentsDropAttachments { get; set; } = true;

	#endregion

	#region Email Options

	/// <summary>
	/// A plain stored enum. IncludedFolders and ExcludedFolders are separate properties, and
	/// nothing in this class ties them to this value.
	/// </summary>
	[Description("Select the folders to migrate.")]
	[TypeConverter(typeof(CommonEnumConverter))]
	[Category("Email Options")]
	[DisplayName("Migration Folders")]
	[DefaultValue(MigrationFolders.All)]
	public MigrationFolders MigrationFolders
	{
		get { return migrationFolders; }
		set { migrationFolders = value; }
	}
	private MigrationFolders migrationFolders = MigrationFolders.All;

	/// <summary>
	/// Unlike the extension lists, the folder lists use auto-property setters with no checks, so
	/// any names are stored, empty strings and null included.
	/// </summary>
	[Description("Specify a list of folder names that will be included with the migration when Migration Folders is set to Specified Only.")]
	[Editor(typeof(
	PropertyEditor<StringListProperty, StringForm, List<string>>
	), typeof(UITypeEditor))]
	[TypeConverter(typeof(StringListTypeConverter))]
	[DisplayName("Included Folders")]
	[Category("Email Options")]
	public List<string> IncludedFolders { get; set; } = new List<string>();

	[DisplayName("Excluded Folders")]
	[Editor(typeof(
		PropertyEditor<StringListProperty, StringForm, List<string>>
		), typeof(UITypeEditor))]
	[Description("Specify a list of folder names that will be excluded from the migration.")]
	[Category("Email Options")]
	[TypeConverter(typeof(StringListTypeConverter))]
	public List<string> ExcludedFolders { get; set; } = new List<string>();

	[Category("Email Options")]
	[Description("Migrate email attachments. Note that any email message attachments will always be processed.")]
	[DisplayName("Migrate Attachments")]
	[DefaultValue(true)]
	public bool MigrateAttachments { get; set; } = true;

	/// <summary>
	/// Uses the same all-or-nothing check as DocumentsEmailExtensions but with its own error text.
	/// An empty list passes the loop untouched and is stored.
	/// </summary>
	[DisplayName("Excluded Attachment Extensions")]
	[TypeConverter(typeof(StringListTypeConverter))]
	[Description("Specify the list of file extensions of attachments that will not be migrated, Leave empty to migrate all attachments.")]
	[Editor(typeof(
			PropertyEditor<StringListProperty, StringForm, List<string>>
			), typeof(UITypeEditor))]
	[Category("Email Options")]
	public List<string> ExcludedAttachmentExtensions
	{
		get { return excludedAttachmentExtensions; }
		set
		{
			foreach (var item in value)
			{
				// The first entry that fails the match stops the loop. Entries after it are never
				// looked at, and the box names only that first failure.
				if (!StringUtil.FileFilterMatch.IsMatch(item))
				{
					MessageBoxEx.Show(string.Format(ZenroVo.Properties.Resources.AdvancedSettings_InvalidExcludedAttachmentExtensions,
						item), ZenroVo.Properties.Resources.ErrorCaption,
						System.Windows.Forms.MessageBoxButtons.OK,
						System.Windows.Forms.MessageBoxIcon.Stop);
					return;
				}
			}

			excludedAttachmentExtensions = value;
		}
	}
	/// <summary>
	/// Starts empty, unlike the Drive include list, so nothing is excluded at the start.
	/// </summary>
	private List<string> excludedAttachmentExtensions = new List<string>();


	/// <summary>
	/// Declared among the email options but shown under the attachments category. The grid groups
	/// rows by Category, not by #region.
	/// </summary>
	[Description("When migrating email attachments to Drive only migrate those greater than the specified size (in bytes) to Google Drive. Specify 0 to migrate all attachments to Google Drive.")]
	[Category("Email Attachments to Drive")]
	[DefaultValue(20971520)]
	[DisplayName("Minimum Email Attachment Size")]
	public int DocumentsAttachmentsOverSize
	{
		get { return documentsAttachmentsOverSize; }
		set { documentsAttachmentsOverSize = value; }
	}

	/// <summary>
	/// 20 * 1024 * 1024 = 20,971,520, the same number the DefaultValue above spells out. The setter
	/// takes any int, zero and negatives included, with no range check.
	/// </summary>
	private int documentsAttachmentsOverSize = 20 * 1024 * 1024;


	[DisplayName("Oversized Attachments Folder/Label")]
	[Description("Specify the name of a folder in which to store oversized email attachments when migrating to Drive.")]
	[Category("Email Attachments to Drive")]
	public string OversizedAttachmentsFolder
	{
		get { return oversizedAttachmentsFolder; }
		set { oversizedAttachmentsFolder = value; }
	}
	/// <summary>
	/// Has no initializer, so it is null until set. There is also no DefaultValue attribute for the
	/// grid to compare against.
	/// </summary>
	private string oversizedAttachmentsFolder;

	[Description("When a message is greater than the permitted size, move all attachments to Google Drive.")]
	[DefaultValue(false)]
	[DisplayName("Migrate all Attachments for Oversized Messages")]
	[Category("Email Attachments to Drive")]
	public bool DocumentsStripAllWhenOversized
	{
		get { return documentsStripAllWhenOversized; }
		set { documentsStripAllWhenOversized = value; }
	}
	/// <summary>
	/// Starts false, matching the DefaultValue attribute.
	/// </summary>
	private bool documentsStripAllWhenOversized = false;

	[DefaultValue(true)]
	[Category("Email Options")]
	[DisplayName("Modify Invalid Messages")]
	[Description("Attempt to modify messages if they are oversized or have bad attachments before importing to the destination system.")]
	public bool ModifyMessages
	{
		get { return modifyMessages; }
		set { modifyMessages = value; }
	}
	/// <summary>
	/// Starts true, matching its attribute.
	/// </summary>
	private bool modifyMessages = true;

	/// <summary>
	/// Stored independently of ModifiedMessagesLabel. Nothing here clears or checks the label when
	/// this flag changes.
	/// </summary>
	[DefaultValue(false)]
	[Description("Apply a label or category to messages that have been modified as part of the migration process (such as having an oversized attachment removed)")]
	[DisplayName("Label Modified Messages")]
	[Category("Email Options")]
	public bool LabelModifiedMessages
	{
		get { return labelModifiedMessages; }
		set { labelModifiedMessages = value; }
	}
	private bool labelModifiedMessages;

	[DefaultValue("Modified")]
	[Description("The label/category to use when labelling modified messages if the 'Label Modified Messages' option has been set")]
	[DisplayName("Modified Messages Label")]
	[Category("Email Options")]
	public string ModifiedMessagesLabel
	{
		get { return modifiedMessagesLabel; }
		set { modifiedMessagesLabel = value; }
	}
	/// <summary>
	/// The starting text comes from a resource, while the DefaultValue attribute holds a literal.
	/// The grid treats the starting value as the default only when the resource holds that same
	/// text.
	/// </summary>
	private string modifiedMessagesLabel = ZenroVo.Properties.Resources.AdvancedSettings_ModifiedMessages;

	/// <summary>
	/// Kept as one string. The semicolon-separated list described in the help text is not split
	/// here.
	/// </summary>
	[DefaultValue("")]
	[Description("Apply the specified label or category to all messages. To specify multiple labels, provide a semi-colon delimited list.")]
	[Category("Email Options")]
	[DisplayName("Message Labels")]
	public string MessageLabels
	{
		get { return messageLabels; }
		set { messageLabels = value; }
	}
	/// <summary>
	/// Starts as an empty string, which matches the DefaultValue of "".
	/// </summary>
	private string messageLabels = string.Empty;

	[Category("Email Options")]
	[Description("Migrate only message headers from supported systems.")]
	[DisplayName("Migrate Headers Only")]
	[DefaultValue(false)]
	public bool MessageHeadersOnly { get; set; } = false;

	/// <summary>
	/// Stored apart from ArchiveFolderStructureName, so the name keeps its value while this flag is
	/// off.
	/// </summary>
	[Category("Email Options")]
	[Description("Archive the entire message folder structure under the folder specified by 'Archive Folder Structure Name'")]
	[DefaultValue(false)]
	[DisplayName("Archive Folder Structure")]
	public bool ArchiveFolderStructure { get; set; } = false;

	[DefaultValue("Archived Mail")]
	[Description("The name of the base folder when using 'Archive Folder Structure'")]
	[Category("Email Options")]
	[DisplayName("Archive Folder Structure Name")]
	public string ArchiveFolderStructureName
	{
		get { return archiveFolderStructureName; }
		set { archiveFolderStructureName = value; }
	}
	/// <summary>
	/// Same literal as the DefaultValue attribute above.
	/// </summary>
	private string archiveFolderStructureName = "Archived Mail";

	#endregion

	#region Calendar

	/// <summary>
	/// This is the property named by DefaultProperty on the class, so it is the row selected when
	/// the grid opens.
	/// </summary>
	[DefaultValue(true)]
	[Category("Calendar Options")]
	[Description("Migrate all calendars and not just the primary calendar. Additional calendars are created as secondary calendars within the destination system.")]
	[DisplayName("All Calendars")]
	public bool MigrateAllCalendars
	{
		get { return migrateAllCalendars; }
		set { migrateAllCalendars = value; }
	}
	private bool migrateAllCalendars = true;

	[DefaultValue(true)]
	[Description("Migrate all sharing settings for calendars.")]
	[Category("Calendar Options")]
	[DisplayName("Shared Calendar Information")]
	public bool MigrateCalendarACLs
	{
		get { return migrateCalendarACLs; }
		set { migrateCalendarACLs = value; }
	}
	private bool migrateCalendarACLs = true;
	#endregion

	#region Common
	/// <summary>
	/// The grid label differs from the property name. Code reads and writes ReplaceDomainAddresses.
	/// </summary>
	[DisplayName("Replace Usernames")]
	[Description("Replace any re-mapped usernames from the users tab, when migrating the items specified in" +
		" 'Domain Replacement Types' in Common.  If this option is disabled and replacements are required," +
		" explicit mappings for email addresses and domain names should be provided.")]
	[DefaultValue(true)]
	[Category("Address Replacements")]
	public bool ReplaceDomainAddresses { get; set; } = true;

	#region Domain Replacements
	/// <summary>
	/// Uses the name/value pair editor instead of the string list editor, with
	/// StringListTypeConverter for its text form. The setter stores any list, null included.
	/// </summary>
	[TypeConverter(typeof(StringListTypeConverter))]
	[Editor(typeof(
			PropertyEditor<NameValuePairListProperty, CustomNameValuePairForm, List<NameValueStringPair>>
			), typeof(UITypeEditor))]
	[Description("Define which domain names will be replaced and the values they will be replaced with in items. If moving from one domain to another this should generally be set. Leave empty to perform no replacements.")]
	[DisplayName("Address Domain Replacements")]
	[Category("Address Replacements")]
	public List<NameValueStringPair> DomainReplacements
	{
		get { return domainReplacements; }
		set { domainReplacements = value; }
	}
	private List<NameValueStringPair> domainReplacements = new List<NameValueStringPair>();

	/// <summary>
	/// Only the path is stored. The file is not opened or checked here, and an empty string is the
	/// starting value.
	/// </summary>
	[Description("Specify a path to a CSV file containing replacement values to modify email addresses or domains for items (except email) during migration. To perform no replacements, do not specify a file.")]
	[Editor(typeof(PropertyEditor<StringProperty,
			FileBasedNameValuePairForm, string>), typeof(UITypeEditor))]
	[DisplayName("Address CSV Replacements (File)")]
	[Category("Address Replacements")]
	public string DomainReplacementsFile { get; set; } = string.Empty;

	[DisplayName("Replace CSV Addresses Only")]
	[Category("Address Replacements")]
	[Description("Perform email addresses and domain replacements from the CSV file specified in 'Address Replacements (File)' and do not attempt to perform replacements using any other method.")]
	[DefaultValue(false)]
	public bool DomainReplacementsFromCsvOnly { get; set; } = false;

	/// <summary>
	/// The initializer continues on the next line. ReplaceDomain is both the starting value and the
	/// grid default.
	/// </summary>
	[DefaultValue(NonMatchedAddressReplacementBehaviour.ReplaceDomain)]
	[DisplayName("Non Matched Address Replacement Behaviour")]
	[Category("Address Replacements")]
	[Description("When 'Replace Usernames' is enabled, and a CSV has been provided for address replacement, set the behaviour when an address has not been matched. Either replace the domain name of the address, or leave the original address.")]
	[TypeConverter(typeof(CommonEnumConverter))]
	public NonMatchedAddressReplacementBehaviour NonMatchedAddressReplacementBehaviour { get; set; }
		= NonMatchedAddressReplacementBehaviour.ReplaceDomain;

	/// <summary>
	/// DomainReplacementEmail starts false, while the other per-type switches below start true.
	/// </summary>
	[DisplayName("Email")]
	[Description("Apply domain replacements to all email addresses (To, CC and From) within migrated Emails")]
	[Category("Domain Replacement Types")]
	[DefaultValue(false)]
	public bool DomainReplacementEmail { get; set; } = false;

	[DefaultValue(true)]
	[Category("Domain Replacement Types")]
	[DisplayName("Appointments")]
	[Description("Apply domain replacements to all email addresses in Appointments")]
	public bool DomainReplacementAppointment { get; set; } = true;

	[Description("Apply domain replacements to all email addresses in Contacts")]
	[Category("Domain Replacement Types")]
	[DisplayName("Contacts")]
	[DefaultValue(true)]
	public bool DomainReplacementContact { get; set; } = true;

	[Description("Apply domain replacements to all email addresses for delegated users and other permissions")]
	[DefaultValue(true)]
	[DisplayName("Users")]
	[Category("Domain Replacement Types")]
	public bool DomainReplacementUser { get; set; } = true;

	/// <summary>
	/// Browsable(false) hides this row from the grid, so it can only change from code. Its Category
	/// and DisplayName have no visible effect while it is hidden.
	/// </summary>
	[Browsable(false)]
	[Category("Domain Replacement Types")]
	[DefaultValue(true)]
	[DisplayName("Documents")]
	[Description("Apply domain replacements when migrating Documents. This should almost always be set to true unless indicated by support. Do not set to false unless indicated.")]
	public bool DomainReplacementDocument { get; set; } = true;

	[Category("Domain Replacement Types")]
	[DefaultValue(true)]
	[Description("Apply domain replacements to all email addresses in Tasks")]
	[DisplayName("Tasks")]
	public bool DomainReplacementTask { get; set; } = true;

	[Description("Apply domain replacements to all email addresses in Sites")]
	[DefaultValue(true)]
	[DisplayName("Sites")]
	[Category("Domain Replacement Types")]
	public bool DomainReplacementSite { get; set; } = true;

	#endregion

	[Category("Contact Options")]
	[DisplayName("Address Book Groups")]
	[DefaultValue(false)]
	[Description("Create contact Groups based on Address Book names when migrating from GroupWise or Exchange/Office 365.")]
	public bool CreateAddressBookGroups { get; set; } = false;

	[Description("Do not process contacts that may have been created with Quest Migration Manager.")]
	[Category("Contact Options")]
	[DisplayName("Skip Quest Migration Manager System Contacts")]
	[DefaultValue(false)]
	public bool SkipQmmContacts { get; set; } = false;

	#endregion

	#region Appointment Settings

	/// <summary>
	/// Starts as an empty string, matching the DefaultValue.
	/// </summary>
	[DisplayName("Appointment Subject Tag")]
	[Category("Calendar Options")]
	[Description("Tag all migrated appointment subjects with this text (leave blank for no extra tag).")]
	[DefaultValue("")]
	public string AppointmentSubjectTag { get; set; } = string.Empty;

	/// <summary>
	/// Stored apart from AppointmentCommonUidPrefixValue, which keeps its text whether this flag is
	/// on or off.
	/// </summary>
	[DefaultValue(false)]
	[Description("Prefix the common appointment ID (ICAL UID) to prevent ID clashes between systems. Turn off when performing calendar co-existence")]
	[Category("Calendar Options")]
	[DisplayName("Prefix Common ID")]
	public bool AppointmentCommonUidPrefix { get; set; } = false;

	/// <summary>
	/// The attribute holds a literal while the initializer reads
	/// CorporateSettings.Localization.DefaultCommonUidPrefix. The grid counts the starting value as
	/// default only when that setting holds the same text.
	/// </summary>
	[Description("The prefix ID to apply to appointment Common IDs")]
	[DisplayName("Common ID Prefix Value")]
	[DefaultValue("CTSCALID")]
	[Category("Calendar Options")]
	public string AppointmentCommonUidPrefixValue { get; set; } = CorporateSettings.Localization.DefaultCommonUidPrefix;

	#endregion

	#region Date Settings


	/// <summary>
	/// No DefaultValue attribute here, since a DateTime cannot be written as an attribute constant
	/// in this form.
	/// </summary>
	[Description("Migrate email from the specified date.")]

	[DisplayName("Migrate Email From")]
	[Category("Date Ranges")]
	public DateTime EmailFromDate
	{
		get { return emailFromDate; }
		set
		{
			// Only the year is compared. 31 Dec 1969 shows the error box and keeps the old date,
			// while 1 Jan 1970 is stored. Time of day and Kind play no part.
			if (value.Year < 1970)
			{
				MessageBoxEx.Show(ZenroVo.Properties.Resources.AdvancedSettings_DateMustBeLaterThan1970,
					ZenroVo.Properties.Resources.ErrorCaption,
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Stop);
				return;
			}

			emailFromDate = value;
		}
	}
	/// <summary>
	/// The default window starts on 1 Jan 2000. The matching To date starts on 1 Jan 2100.
	/// </summary>
	private DateTime emailFromDate = new DateTime(2000, 1, 1);


	[Description("Migrate email to the specified date.")]
	[DisplayName("Migrate Email To")]
	[Category("Date Ranges")]
	public DateTime EmailToDate
	{
		get { return emailToDate; }
		set
		{
			// No year check here, so any DateTime is stored, including one earlier than
			// EmailFromDate. The From and To values are never compared in this class.
			emailToDate = value;
		}
	}
	private DateTime emailToDate = new DateTime(2100, 1, 1);

	[DisplayName("Migrate Chat Messages From")]

	[Category("Date Ranges")]
	[Description("Migrate chat messages from the specified date.")]

	public DateTime ChatMessagesFromDate
	{
		get { return chatMessagesFromDate; }
		set
		{
			// Same 1970 rule and same resource text as EmailFromDate.
			if (value.Year < 1970)
			{
				MessageBoxEx.Show(ZenroVo.Properties.Resources.AdvancedSettings_DateMustBeLaterThan1970,
					ZenroVo.Properties.Resources.ErrorCaption,
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Stop);
				return;
			}

			chatMessagesFromDate = value;
		}
	}
	/// <summary>
	/// Same 2000 to 2100 starting window as email.
	/// </summary>
	private DateTime chatMessagesFromDate = new DateTime(2000, 1, 1);

	[DisplayName("Migrate Chat Message To")]
	[Category("Date Ranges")]
	[Description("Migrate chat message to the specified date.")]
	public DateTime ChatMessagesToDate
	{
		get { return chatMessagesToDate; }
		set
		{
			// Stored with no check, like the other To dates.
			chatMessagesToDate = value;
		}
	}
	private DateTime chatMessagesToDate = new DateTime(2100, 1, 1);


	[DisplayName("Migrate Appointments/Tasks From")]

	[Description("Migrate appointments and tasks from the specified date.")]
	[Category("Date Ranges")]

	public DateTime AppointmentsFromDate
	{
		get { return appointmentsFromDate; }
		set
		{
			// Same 1970 year rule as the other From dates.
			if (value.Year < 1970)
			{
				MessageBoxEx.Show(ZenroVo.Properties.Resources.AdvancedSettings_DateMustBeLaterThan1970,
					ZenroVo.Properties.Resources.ErrorCaption,
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Stop);
				return;
			}

			appointmentsFromDate = value;
		}
	}
	/// <summary>
	/// Starts on 1 Jan 2000, like the other From dates.
	/// </summary>
	private DateTime appointmentsFromDate = new DateTime(2000, 1, 1);


	[Category("Date Ranges")]
	[DisplayName("Migrate Appointments/Tasks To")]
	[Description("Migrate appointments and tasks to the specified date.")]
	public DateTime AppointmentsToDate
	{
		get { return appointmentsToDate; }
		set
		{
			appointmentsToDate = value;
		}
	}
	private DateTime appointmentsToDate = new DateTime(2100, 1, 1);


	[Description("Migrate files from the specified date.")]
	[DisplayName("Migrate Files From")]
	[Category("Date Ranges")]
	public DateTime DocumentsFromDate
	{
		get { return documentsFromDate; }
		set
		{
			// Same 1970 year rule. DocumentFilterDate below is stored separately and is not
			// consulted here.
			if (value.Year < 1970)
			{
				MessageBoxEx.Show(ZenroVo.Properties.Resources.AdvancedSettings_DateMustBeLaterThan1970,
					ZenroVo.Properties.Resources.ErrorCaption,
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Stop);
				return;
			}

			documentsFromDate = value;
		}
	}
	private DateTime documentsFromDate = new DateTime(2000, 1, 1);


	[Category("Date Ranges")]
	[DisplayName("Migrate Files To")]
	[Description("Migrate files to the specified date.")]
	public DateTime DocumentsToDate
	{
		get { return documentsToDate; }
		set
		{
			documentsToDate = value;
		}
	}
	/// <summary>
	/// Starts on 1 Jan 2100, like the other To dates.
	/// </summary>
	private DateTime documentsToDate = new DateTime(2100, 1, 1);

	#endregion

	#region Settings


	/// <summary>
	/// No range check, so any int is stored, negatives included. The starting value 0 matches the
	/// attribute.
	/// </summary>
	[DisplayName("Item Export Delay")]
	[Description("Delay for the specified number of milliseconds after exporting a single item from any source system. Can be used to prevent resource overload on source systems if required.")]
	[DefaultValue(0)]
	[Category("Other Options")]
	public int ItemExportDelay { get; set; } = 0;

	/// <summary>
	/// Any int is stored, zero or negative included. There is no bound in this class.
	/// </summary>
	[DefaultValue(3)]
	[Description("The number of simultaneous per-user threads when migrating documents to Drive. This should not normally be changed.")]
	[DisplayName("Drive Thread Count")]
	[Category("Other Options")]
	public int DocumentsThreadCount { get; set; } = 3;


	/// <summary>
	/// Starts false, matching the attribute.
	/// </summary>
	[DefaultValue(false)]
	[Description("If a user migration fails due to a crash, restart the migration. Failures due to none-crash conditions will not be auto-restarted.")]
	[DisplayName("Auto Restart Crashed Users")]
	[Category("Other Options")]
	public bool AutoRestartCrashedUsers { get; set; } = false;
	#endregion

	#region SharePoint Settings

	/// <summary>
	/// Declared in its own region but shown under Document Options together with the file filters
	/// below.
	/// </summary>
	[Description("Optionally place all folders and files in the specified top level folder. Leave empty to not create an extra top level folder.")]
	[DisplayName("Top Level Folder")]
	[Category("Document Options")]
	[DefaultValue("")]
	public string SharePointTopLevelFolder { get; set; } = string.Empty;
	#endregion


	/// <summary>
	/// Accepts MIME types as well as extensions, so its check differs from the email attachment
	/// lists.
	/// </summary>
	[Editor(typeof(
			PropertyEditor<StringListProperty, StringForm, List<string>>
			), typeof(UITypeEditor))]
	[TypeConverter(typeof(StringListTypeConverter))]
	[Category("Document Options")]
	[Description("Specify the list of file extensions, one per line in the format '*.ext', that will be migrated. (*.* for all) or mime types in the format of 'image/jpeg'")]
	[DisplayName("File Extensions/Mime Type Include")]
	public List<string> DocumentsFolderExtensions
	{
		get { return documentsFolderExtensions; }
		set
		{
			foreach (var item in value)
			{
				// An entry passes if it matches the file filter or contains a slash, so
				// "image/jpeg" is accepted whatever the pattern says. With { "*.doc", "image/png",
				// Y }, where Y has no slash and fails the match, the whole list is rejected.
				if (!StringUtil.FileFilterMatch.IsMatch(item) && !item.Contains("/"))
				{
					MessageBoxEx.Show(string.Format(ZenroVo.Properties.Resources.AdvancedSettings_InvalidFileFilter,
						item), ZenroVo.Properties.Resources.ErrorCaption,
						System.Windows.Forms.MessageBoxButtons.OK,
						System.Windows.Forms.MessageBoxIcon.Stop);
					return;
				}
			}

			documentsFolderExtensions = value;
		}
	}
	/// <summary>
	/// Starts with the wildcard entry, like DocumentsEmailExtensions.
	/// </summary>
	private List<string> documentsFolderExtensions = new List<string>() { "*.*" };

	[DisplayName("File Extensions/Mime Type Exclude")]
	[Description("Specify the list of file extensions, one per line in the format '*.ext', that will not be migrated. (*.* for all) or mime types in the format of 'image/jpeg'")]
	[Editor(typeof(
		PropertyEditor<StringListProperty, StringForm, List<string>>
		), typeof(UITypeEditor))]
	[Category("Document Options")]
	[TypeConverter(typeof(StringListTypeConverter))]
	public List<string> DocumentsFolderExtensionsExclude
	{
		get { return documentsFolderExtensionsExclude; }
		set
		{
			foreach (var item in value)
			{
				// Same slash-or-match rule as the include list.
				if (!StringUtil.FileFilterMatch.IsMatch(item) && !item.Contains("/"))
				{
					MessageBoxEx.Show(string.Format(ZenroVo.Properties.Resources.AdvancedSettings_InvalidFileFilter,
						item), ZenroVo.Properties.Resources.ErrorCaption,
						System.Windows.Forms.MessageBoxButtons.OK,
						System.Windows.Forms.MessageBoxIcon.Stop);
					return;
				}
			}

			documentsFolderExtensionsExclude = value;
		}
	}
	/// <summary>
	/// Starts empty, so nothing is excluded by extension or MIME type at the start.
	/// </summary>
	private List<string> documentsFolderExtensionsExclude = new List<string>();

	/// <summary>
	/// These name patterns have no check in the setter, unlike the extension lists. The include
	/// list starts with the wildcard and the exclude list starts empty.
	/// </summary>
	[Category("Document Options")]
	[DisplayName("File names include")]
	[Description("Specify the list of wildcard patterns for file names, one per line, that will be migrated (*.* for all).")]
	[Editor(typeof(
			PropertyEditor<StringListProperty, StringForm, List<string>>
			), typeof(UITypeEditor))]
	[TypeConverter(typeof(StringListTypeConverter))]
	public List<string> DocumentNameIncludePatterns { get; set; } = new List<string>() { "*.*" };
	[DisplayName("File names exclude")]
	[Editor(typeof(
			PropertyEditor<StringListProperty, StringForm, List<string>>
			), typeof(UITypeEditor))]
	[Description("Specify the list of wildcard patterns for file names, one per line, that will not be migrated.")]
	[Category("Document Options")]
	[TypeConverter(typeof(StringListTypeConverter))]
	public List<string> DocumentNameExcludePatterns { get; set; } = new List<string>();

	/// <summary>
	/// Starts true, matching the attribute.
	/// </summary>
	[Category("Document Options")]
	[DefaultValue(true)]
	[Description("Enable delta migrations, where a re-migration will cause any items that have been modified in the source since the last migration to be re-migrated and updated in the destination.")]
	[DisplayName("Overwrite Updated Documents")]
	public bool DocumentsEnableDeltaDriveMigration { get; set; } = true;

	/// <summary>
	/// Declared as long, so sizes above int range fit. DocumentsAttachmentsOverSize is an int and
	/// caps at 2,147,483,647. The starting value is 0.
	/// </summary>
	[DefaultValue(0)]
	[Category("Document Options")]
	[Description("Force Drive re-migration of files of or over the specified size")]
	[DisplayName("Force Drive Remigrations Over Size")]
	public long DocumentsForceRemigrationOver
	{
		get { return documentsForceRemigrationOver; }
		set { documentsForceRemigrationOver = value; }
	}
	private long documentsForceRemigrationOver = 0;

	/// <summary>
	/// Its help text pairs it with DocumentsFromDate and DocumentsToDate, but nothing in this class
	/// links the three values.
	/// </summary>
	[Category("Document Options")]
	[Description("When 'Migrate Files From' - 'Migrate Files To' ranges are set, filter files based on this selection.")]
	[TypeConverter(typeof(CommonEnumConverter))]
	[DisplayName("Filter Date Type")]
	[DefaultValue(DocumentFilterDateType.Modified)]
	public DocumentFilterDateType DocumentFilterDate { get; set; } = DocumentFilterDateType.Modified;

	#region Torletra Options

	/// <summary>
	/// Stored on its own. The Torletra values below keep their contents whether this is on or off.
	/// </summary>
	[Description("Enable Torletra encryption for migrated emails.")]
	[DefaultValue(false)]
	[DisplayName("Torletra Enabled")]
	[Category("Torletra Options")]
	public bool TorletraEnabled { get; set; } = false;
	

	/// <summary>
	/// Has no initializer, so this list is null until assigned. Every other list in this class
	/// starts as an empty or wildcard list.
	/// </summary>
	[Editor(typeof(
			PropertyEditor<StringListProperty, StringForm, List<string>>
			), typeof(UITypeEditor))]
	[DisplayName("Migration Domains")]
	[Category("Torletra Options")]
	[TypeConverter(typeof(StringListTypeConverter))]
	[Description("Specify the list of migration domains to provide for Torletra encryption.")]
	public List<string> TorletraMigrationDomains { get; set; }

	/// <summary>
	/// The string properties in this group have no initializer, so they are null until assigned,
	/// even though their DefaultValue is an empty string.
	/// </summary>
	[DefaultValue("")]
	[Category("Torletra Options")]
	[Description("Specify the default policy owner email address for Torletra encryption.")]
	[DisplayName("Vitru Default Policy Owner Email Address")]
	public string TorletraDefaultPolicyOwnerSmtpAddress { get; set; }

	[DefaultValue("")]
	[Description("Specify the Torletra Token ID, obtained from Torletra.")]
	[DisplayName("Torletra Token ID")]
	[Category("Torletra Options")]
	public string TorletraTokenID { get; set; }

	[Description("Specify the Torletra Secret, obtained from Torletra.")]
	[DefaultValue("")]
	[DisplayName("Torletra Secret")]
	[Category("Torletra Options")]
	public string TorletraSecret { get; set; }

	[Category("Torletra Options")]
	[DefaultValue("")]
	[Description("Specify the Torletra Public Key, optional and obtained from Torletra.")]
	[DisplayName("Torletra Organization Public Key")]
	public string TorletraOrganizationPublicKey { get; set; }

	/// <summary>
	/// Starts empty, which the help text describes as covering all messages. No filtering happens
	/// here.
	/// </summary>
	[Category("Torletra Options")]
	[DisplayName("Include Folders")]
	[Editor(typeof(
	PropertyEditor<StringListProperty, StringForm, List<string>>
	), typeof(UITypeEditor))]
	[TypeConverter(typeof(StringListTypeConverter))]
	[Description("When using Torletra to encrypt messages encrypt only those in the specified folders. Leave empty to encrypt all messages.")]
	public List<string> TorletraIncludeFolders { get; set; } = new List<string>();

	/// <summary>
	/// Starts empty, like TorletraIncludeFolders, and is stored without checks.
	/// </summary>
	[DisplayName("Include Categories")]
	[Editor(typeof(
			PropertyEditor<StringListProperty, StringForm, List<string>>
			), typeof(UITypeEditor))]
	[TypeConverter(typeof(StringListTypeConverter))]
	[Category("Torletra Options")]
	[Description("When using Torletra to encrypt messages encrypt those only tagged with the specified categories. Leave empty to encrypt all messages.")]
	public List<string> TorletraIncludeCategories { get; set; } = new List<string>();

	#endregion

	/// <summary>
	/// Starts false, matching the attribute.
	/// </summary>
	[Description("Allow migrating multiple sources into the same destination")]
	[Category("Other Options")]
	[DisplayName("Allow Multiple Sources")]
	[DefaultValue(false)]
	public bool IsMultipleSourceAllowed { get; set; } = false;

	/// <summary>
	/// Starts false, while MigrateCalendarACLs starts true. The two switches are stored
	/// independently.
	/// </summary>
	[DefaultValue(false)]
	[DisplayName("Send Calendar Sharing Notifications")]
	[Description("Send notifications on calendar sharing change.")]
	[Category("Calendar Options")]
	public bool SendCalendarSharingNotifications { get; set; } = false;
}

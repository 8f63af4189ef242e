using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

using mireza.Migration.Core;

/// <summary>
/// The migration options.
/// </summary>
internal sealed class MigrationOptions
{
    #region Google Docs Options
    /// <summary>
    /// The documents convert ocr.
    /// </summary>
    private bool docsConvertOcr;
    /// <summary>
    /// The documents collection type.
    /// </summary>
    DocumentCollectionType documentsCollectionType = DocumentCollectionType.CollectionPerUser;

    /// <summary>
    /// Indicates whether to use cached item mappings
    /// </summary>
    private bool useCachedItemMappings = true;

    /// <summary>
    /// Gets or sets a value indicating whether to convert text docs
    /// </summary>
    /// <value>
    ///   <c>true</c> if [documents convert text]; otherwise, <c>false</c>.
    /// </value>
    private bool docsConvertText;


    /// <summary>
    /// The initial collection label is read from the resource string when the options object is
    /// built, so it follows the resource text rather than a literal in this file.
    /// </summary>
    private string documentsCollectionName = $"{Resources.Migrated}";
    /// <summary>
    /// The documents allow multi server flag.
    /// </summary>
    private bool documentsAllowMultiServer = true;
    /// <summary>
    /// The documents user list lock users flag.
    /// </summary>
    private bool documentsUserListLockUsers = false;
    /// <summary>
    /// The import google preserve document date.
    /// </summary>
    private bool importGooglePreserveDocumentDate = true;

    /// <summary>
    /// The import google allow non account sharing.
    /// </summary>
    private bool importGoogleAllowNonAccountSharing = false;

    /// <summary>
    /// The max drive items to handle per-request
    /// </summary>
    private int importGoogleDriveMaxItems = 100;

    /// <summary>
    /// The Shared Drive default organizers.
    /// </summary>
    private List<string> teamDriveDefaultOrganizers = new List<string>();

    /// <summary>
    /// The import google batch permissions.
    /// </summary>
    private bool importGoogleBatchPermissions = false;

    /// <summary>
    /// The import google allow alternate user.
    /// </summary>
    private bool importGoogleAllowAlternateUser = false;

    /// <summary>
    /// The notify sharing link members.
    /// </summary>
    private bool notifySharingLinkMembers = false;

    /// <summary>
    /// The Team-Drive file permission model.
    /// </summary>
    private GoogleSharedDriveFilePermissionsModel teamDriveFilePermissions = GoogleSharedDriveFilePermissionsModel.Complete;

    /// <summary>
    /// The Team-Drive folder permission model
    /// </summary>
    private GoogleSharedDriveFolderPermissionsModel teamDriveFolderPermissions;

    /// <summary>
    /// Whether to write permissions as a CSV
    /// </summary>
    private bool teamDriveWritePermissionsCsv = true;

    /// <summary>
    /// How to migrate Google Drive to Team-Drive
    /// </summary>
    private GoogleSharedDriveDomainMigrationOperation teamDriveDomainMigrationOperation;

    /// <summary>
    /// The migrate Team-Drive members.
    /// </summary>
    private bool migrateTeamDriveMembers = false;

    /// <summary>
    /// The remove Team-Drive default organizers.
    /// </summary>
    private bool removeTeamDriveDefaultOrganizers = false;


    /// <summary>
    /// Gets or sets a value indicating whether to convert text docs.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [documents convert text]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [Description("Where possible, convert Text (*.doc, *.txt, etc.) documents to Google Documents format.")]
    [DisplayName("Convert Text")]
    [Category("Drive Options (File and Attachments)")]
    public bool DocumentsConvertText
    {
        // The getter returns the stored flag as is. No other option is consulted here.
        get
        {
            return docsConvertText;
        }
        // Any value is accepted and kept as given. Nothing here depends on the other conversion
        // flags.
        set
        {
            docsConvertText = value;
        }
    }

    /// <summary>
    /// The documents convert spreadsheet.
    /// </summary>
    private bool docsConvertSpreadsheet;

    /// <summary>
    /// Gets or sets a value indicating whether to convert spreadsheet docs
    /// </summary>
    /// <value>
    ///   <c>true</c> if [documents convert spreadsheet]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [Description("Where possible, convert Spreadsheets (*.csv, *.xls, etc.) to Google Documents format.")]
    [DisplayName("Convert Spreadsheets")]
    [Category("Drive Options (File and Attachments)")]
    public bool DocumentsConvertSpreadsheet
    {
        // The stored flag is returned unchanged.
        get
        {
            return docsConvertSpreadsheet;
        }
        // The flag is stored without checking the other conversion options.
        set
        {
            docsConvertSpreadsheet = value;
        }
    }

    /// <summary>
    /// The documents convert presentation.
    /// </summary>
    private bool docsConvertPresentation;

    /// <summary>
    /// Gets or sets a value indicating whether to convert presentation docs
    /// </summary>
    /// <value>
    ///   <c>true</c> if [documents convert presentation]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [Description("Where possible, convert Presentations (*.ppt, etc.) to Google Documents format.")]
    [DisplayName("Convert Presentations")]
    [Category("Drive Options (File and Attachments)")]
    public bool DocumentsConvertPresentation
    {
        // The stored flag is returned unchanged.
        get
        {
            return docsConvertPresentation;
        }
        // The flag is stored as given, on its own.
        set
        {
            docsConvertPresentation = value;
        }
    }

    /// <summary>
    /// The documents convert drawing.
    /// </summary>
    private bool docsConvertDrawing;

    /// <summary>
    /// Gets or sets a value indicating whether to convert drawings
    /// </summary>
    /// <value>
    ///   <c>true</c> if [documents convert drawing]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [Description("Where possible, convert Drawings (*.wmf) to Google Documents format.")]
    [DisplayName("Convert Drawings")]
    [Category("Drive Options (File and Attachments)")]
    public bool DocumentsConvertDrawing
    {
        // The stored flag is returned unchanged.
        get
        {
            return docsConvertDrawing;
        }
        // The flag is stored as given, on its own.
        set
        {
            docsConvertDrawing = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to convert ocr
    /// </summary>
    /// <value>
    ///   <c>true</c> if [documents convert ocr]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Convert OCR")]
    [Description("Where possible, convert images (*.png, *.jpg, etc.) via OCR to Google Documents format.")]
    [Category("Drive Options (File and Attachments)")]
    public bool DocumentsConvertOcr
    {
        // The backing field is declared at the top of the class with the other document fields,
        // not next to this property.
        get
        {
            return docsConvertOcr;
        }
        // The flag is stored as given. It is not tied to the other conversion flags.
        set
        {
            docsConvertOcr = value;
        }
    }

    /// <summary>
    /// The archive inbox email.
    /// </summary>
    private bool archiveInboxEmail;

    /// <summary>
    /// Gets or sets a value indicating whether to archive inbox email
    /// </summary>
    /// <value>
    ///   <c>true</c> if [archive inbox email]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Archive Inbox EMail")]
    [Description("Migrated Inbox email directly into 'All Mail' within Google Apps and not to the Inbox.")]
    [Category("Email Options")]
    public bool ArchiveInboxEmail
    {
        // The stored flag is returned unchanged.
        get
        {
            return archiveInboxEmail;
        }
        // The flag is stored as given.
        set
        {
            archiveInboxEmail = value;
        }
    }

    /// <summary>
    /// The StringListEditor for <see cref="teamDriveDefaultOrganizers"/> property
    /// </summary>
    [DisplayName("Shared Drive Default Organizers")]
    [Description("Specify the list of organizer email addresses. Should be a valid user emails. Group emails are not allowed. These will be applied temporarily during migration of the Shared Drive, in order to improve performance, and removed upon completion if 'Remove Shared Drive Default Organizers' flag is enabled.")]
    [Editor(typeof(mireza.Common.UI.PropertyEditor<mireza.Common.UI.StringListProperty, mireza.Common.UI.StringForm, List<string>>), typeof(UITypeEditor))]
    [TypeConverter(typeof(mireza.Common.UI.StringListTypeConverter))]
    [Category("Shared Drive Options")]
    public List<string> TeamDriveDefaultOrganizers
    {
        // The same list instance is returned each time, not a copy. The list editor and any caller
        // therefore change the stored organizers in place.
        get
        {
            return teamDriveDefaultOrganizers;
        }
        // The list is stored by reference with no check. A null value is kept as null, so readers
        // of this property must allow for that.
        set
        {
            teamDriveDefaultOrganizers = value;
        }
    }
    #endregion

    #region Google Mail Options

    /// <summary>
    /// The inbox sub folder labels.
    /// </summary>
    private bool inboxSubFolderLabels;

    /// <summary>
    /// Gets or sets a value indicating whether to apply the inbox label to sub-folders
    /// </summary>
    /// <value>
    /// <c>true</c> if [inbox sub folder labels]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Apply Inbox Label to Sub-Folders")]
    [Description("When a message from the source system was in a folder in the inbox, create the message with both 'Inbox' and 'Folder Name' labels. Set to False to just create the folder label")]
    [Category("Email Options")]
    public bool InboxSubFolderLabels
    {
        // The stored flag is returned unchanged.
        get
        {
            return inboxSubFolderLabels;
        }

        // The flag is stored as given.
        set
        {
            inboxSubFolderLabels = value;
        }
    }

    /// <summary>
    /// The modify sent address.
    /// </summary>
    private bool modifySentAddress = true;

    /// <summary>
    /// Gets or sets a value indicating whether [modify sent address].
    /// </summary>
    /// <value>
    /// <c>true</c> if [modify sent address]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(true)]
    [DisplayName("Modify Sent Address")]
    [Description("Modify the 'From' header on sent emails to the email address of the destination account if required to enable correct display in Google Apps.")]
    [Category("Email Options")]
    public bool ModifySentAddress
    {
        // The stored flag is returned unchanged.
        get
        {
            return modifySentAddress;
        }

        // The flag is stored as given.
        set
        {
            modifySentAddress = value;
        }
    }

    /// <summary>
    /// The maximum messages in a message batch
    /// </summary>
    private int batchItemCount;

    /// <summary>
    /// Gets or sets the maximum number of messages in a single batch
    /// </summary>
    /// <value>
    /// The maximum number of messages.
    /// </value>
    [DefaultValue(0)]
    [DisplayName("Maximum Batch Count")]
    [Description("Specify the maximum number of messages in a single batch. Specify 0 to let the tool automatically allocate batches. Only applicable for immediate migrations.")]
    [Category("Email Options")]
    public int EmailMaxBatchCount
    {
        // A value of 0 stands for automatic batch sizing, as the grid text says. Callers must
        // treat 0 as that case and not as an empty batch.
        get
        {
            return batchItemCount;
        }

        // The value is stored without a range check, so a negative number is kept as entered.
        set
        {
            batchItemCount = value;
        }
    }

    /// <summary>
    /// The batch item delay.
    /// </summary>
    private int batchItemDelay;

    /// <summary>
    /// Gets or sets the waiting time between sending messages only applies if Email Thread Count is 1
    /// </summary>
    /// <value>
    /// The google email migration delay.
    /// </value>
    [DefaultValue(0)]
    [DisplayName("Email Transfer Delay")]
    [Description("Specify the time to wait between sending messages (only applies if Email Thread Count is 1).")]
    [Category("Email Options")]
    public int GoogleEmailMigrationDelay
    {
        // The value is stored as entered, with no unit attached here. The grid text says the delay
        // only matters when the email thread count is 1.
        get
        {
            return batchItemDelay;
        }

        // The value is stored without a range check, so zero and negative values are kept.
        set
        {
            batchItemDelay = value;
        }
    }

    /// <summary>
    /// The batch thread count
    /// </summary>
    private int batchThreadCount = 50;

    /// <summary>
    /// Gets or sets the number of threads that will be used to migrate email
    /// </summary>
    /// <value>
    /// The google email import thread count.
    /// </value>
    [DefaultValue(50)]
    [DisplayName("Email Import Thread Count")]
    [Description("Set the number of threads that will be used per-user to migrate email to G Suite.")]
    [Category("Email Options")]
    public int GoogleEmailImportThreadCount
    {
        // The initial value of 50 in the field matches the declared default, so the grid shows 50
        // as not modified.
        get
        {
            return batchThreadCount;
        }

        // The value is stored without a range check. A zero or negative thread count is kept as
        // entered.
        set
        {
            batchThreadCount = value;
        }
    }

    /// <summary>
    /// The use limited scopes
    /// </summary>
    private bool useLimitedScopes;

    /// <summary>
    /// Gets or sets a value indicating whether [use limited scopes].
    /// </summary>
    /// <value>
    /// <c>true</c> if [google import mail limited scopes]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Use Limited Scopes")]
    [Description("For email migrations use Limited Scopes. This requires the following scopes to be enabled : 'https://www.googleapis.com/auth/gmail.labels' and 'https://www.googleapis.com/auth/gmail.insert'")]
    [Category("Email Options")]
    public bool GoogleImportMailLimitedScopes
    {
        // The stored flag is returned unchanged.
        get
        {
            return useLimitedScopes;
        }

        // The flag is stored as given.
        set
        {
            useLimitedScopes = value;
        }
    }

    /// <summary>
    /// The force acceptance appointments.
    /// </summary>
    private bool forceAcceptanceAppointments;

    /// <summary>
    /// Gets or sets a value indicating whether [force appointment acceptance].
    /// </summary>
    /// <value>
    /// <c>true</c> if [force appointment acceptance]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Force Appointment Acceptance")]
    [Description("Force acceptance of all migrated appointments.")]
    [Category("Calendar Options")]
    public bool ForceAppointmentAcceptance
    {
        // The stored flag is returned unchanged.
        get
        {
            return forceAcceptanceAppointments;
        }

        // The flag is stored as given.
        set
        {
            forceAcceptanceAppointments = value;
        }
    }

    /// <summary>
    /// The migrated appointment privacy
    /// </summary>
    private AppointmentPrivacy appointmentPrivacy = AppointmentPrivacy.Private;

    /// <summary>
    /// Gets or sets the privacy setting of any migrated appointments
    /// </summary>
    /// <value>
    /// The appointment privacy.
    /// </value>
    [DefaultValue(AppointmentPrivacy.Private)]
    [DisplayName("Appointment Privacy")]
    [Description("Set the privacy of migrated appointments to the following setting.")]
    [Category("Calendar Options")]
    public AppointmentPrivacy AppointmentPrivacy
    {
        // The value comes from the backing field, which is set to Private when the object is
        // built.
        get
        {
            return appointmentPrivacy;
        }

        // Any value of the enumeration can be stored here, including values that are not named
        // members.
        set
        {
            appointmentPrivacy = value;
        }
    }

    /// <summary>
    /// The maximum number of appointment attendees
    /// </summary>
    private int maxAppointmentAttendees = 500;

    /// <summary>
    /// Gets or sets the number of maximum appointment attendees. If the number exceeds the number in this property
    /// attendees will not be added
    /// </summary>
    /// <value>
    /// The maximum appointment attendees.
    /// </value>
    [DefaultValue(500)]
    [DisplayName("Maximum Attendees")]
    [Description("The maximum number of event attendees. When this number has been reached, no more will be added.")]
    [Category("Calendar Options")]
    public int MaxAppointmentAttendees
    {
        // The initial value of 500 in the field matches the declared default.
        get
        {
            return maxAppointmentAttendees;
        }

        // The value is stored without a range check, so zero and negative values are kept.
        set
        {
            maxAppointmentAttendees = value;
        }
    }

    /// <summary>
    /// The default Google calendar import timezone
    /// </summary>
    private string defaultTimezone = mireza.Migration.Google.GoogleCalendarMigrationConstants.DefaultTimezoneDefault;

    /// <summary>
    /// Gets or sets the imported appointment timezone to use when one could not otherwise be obtained. This
    /// only applies to recurring items without a timezone and where the Google calendar timezone is UTC
    /// </summary>
    /// <value>
    /// The google import default timezone.
    /// </value>
    [DefaultValue("Europe/London")]
    [DisplayName("Default Calendar Timezone")]
    [TypeConverter(typeof(mireza.Common.TimezoneStringConverterGoogleApps))]
    [Description("Specify the default calendar timezone to use where a timezone could not otherwise be obtained. This only applies to recurring items without a timezone and where the Google calendar timezone is UTC.")]
    [Category("Calendar Options")]
    public string GoogleImportDefaultTimezone
    {
        // The initial value is taken from the calendar migration constant rather than from a
        // literal in this file.
        get
        {
            return defaultTimezone;
        }

        // The value is stored as given. A timezone identifier is only offered through the type
        // converter, and this setter does not validate it.
        set
        {
            defaultTimezone = value;
        }
    }

    /// <summary>
    /// The alternate appointment imports
    /// </summary>
    private bool sendEventIndividually;

    /// <summary>
    /// Gets or sets a value indicating whether [use alternate calendar import].
    /// </summary>
    /// <value>
    /// <c>true</c> if [send events individually]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Send Individual Events")]
    [Description("Send individual appointment events rather than as a batch (recommended in some cases if rate limits are exceeded)")]
    [Category("Calendar Options")]
    public bool UseAlternateCalendarImport
    {
        // The backing field is named for sending events one at a time, while the property keeps
        // the older "alternate import" name.
        get
        {
            return sendEventIndividually;
        }

        // The flag is stored as given.
        set
        {
            sendEventIndividually = value;
        }
    }

    /// <summary>
    /// The colored categories
    /// </summary>
    private bool coloredCategories = true;

    /// <summary>
    /// Gets or sets a value indicating whether to color appointments based on categories in the source
    /// System
    /// </summary>
    /// <value>
    /// <c>true</c> if [import colored categories]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(true)]
    [DisplayName("Color Categorized Appointments")]
    [Description("Color appointments based on categories in the source system when the source system supports categories.")]
    [Category("Calendar Options")]
    public bool GoogleColoredCategories
    {
        // The stored flag is returned unchanged.
        get
        {
            return coloredCategories;
        }

        // The flag is stored as given.
        set
        {
            coloredCategories = value;
        }
    }

    /// <summary>
    /// The migrate appointment attachments enable
    /// </summary>
    private bool migrateAppointmentAttachments;

    /// <summary>
    /// Gets or sets a value indicating whether [migrate google apointment attachments].
    /// </summary>
    /// <value>
    /// <c>true</c> [migrate google apointment attachments]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Migrate Attachments")]
    [Description("Migrate appointment attachments to Google Drive and share with attendee.")]
    [Category("Calendar Options")]
    public bool MigrateGoogleApointmentAttachments
    {
        // The stored flag is returned unchanged.
        get
        {
            return migrateAppointmentAttachments;
        }

        // The flag is stored as given. The attachment-sharing option is a separate value and is
        // kept whatever this flag is set to.
        set
        {
            migrateAppointmentAttachments = value;
        }
    }

    /// <summary>
    /// The google apointment attachment sharing
    /// </summary>
    private bool googleApointmentAttachmentSharing = true;

    /// <summary>
    /// Gets or sets a value indicating whether [google apointment attachment sharing].
    /// </summary>
    /// <value>
    /// <c>true</c> [google apointment attachment sharing]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(true)]
    [DisplayName("Appointment Attachment Document Sharing")]
    [Description("When migrating appointment attachments to Drive, choose whether the attachment should be shared with the appointment attendees.")]
    [Category("Calendar Options")]
    public bool GoogleApointmentAttachmentSharing
    {
        // The stored flag is returned unchanged.
        get
        {
            return googleApointmentAttachmentSharing;
        }

        // The flag is stored as given, independent of whether attachments are migrated.
        set
        {
            googleApointmentAttachmentSharing = value;
        }
    }
    #endregion

    #region Google Contacts Options

    /// <summary>
    /// The use My contacts
    /// </summary>
    private bool userMyContacts = true;

    /// <summary>
    /// Gets or sets a value indicating whether contacts will be migrated to my contacts otherwise they will only
    /// be migrated to "All contacts"
    /// </summary>
    /// <value>
    /// <c>true</c> if [use my contacts]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(true)]
    [DisplayName("Migrate to 'My Contacts'")]
    [Description("Migrate user contacts to 'My Contacts' instead of only to 'All Contacts'.")]
    [Category("Contacts Options")]
    public bool UseMyContacts
    {
        // The stored flag is returned unchanged.
        get
        {
            return userMyContacts;
        }

        // The flag is stored as given.
        set
        {
            userMyContacts = value;
        }
    }

    /// <summary>
    /// The alternate contact import
    /// </summary>
    private bool sendContactsIndividually = true;

    /// <summary>
    /// Gets or sets a value indicating whether [use alternate contact import].
    /// </summary>
    /// <value>
    /// <c>true</c> if [use alternate contact import]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(true)]
    [DisplayName("Send Individual Contacts")]
    [Description("Send contacts as individual contacts rather than as a batch (recommended to leave as default of True)")]
    [Category("Contacts Options")]
    public bool UseAlternateContactImport
    {
        // The backing field is named for sending contacts one at a time. It starts as true,
        // matching the declared default.
        get
        {
            return sendContactsIndividually;
        }

        // The flag is stored as given.
        set
        {
            sendContactsIndividually = value;
        }
    }

    #endregion

    #region Google Migration Options
    /// <summary>
    /// Gets or sets the Email options label behavior.
    /// </summary>
    /// <value>
    /// The explode labels.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Explode Message Labels")]
    [Description("Instead of labels based on nested folder structure create one label per folder.")]
    [Category("Label Options")]
    public bool ExplodeLabels { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether all labels should be created or just ones that match
    /// </summary>
    /// <value>
    /// <c>true</c> if [create all folder labels]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(true)]
    [DisplayName("Create Sub Labels")]
    [Description("Create sub-labels when creating labels for messages.")]
    [Category("Label Options")]
    public bool CreateAllFolderLabels { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether [check users exist].
    /// </summary>
    /// <value>
    /// <c>true</c> if [check users exist]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(true)]
    [DisplayName("Check Users/Resources/Groups Exist")]
    [Description("Check that users/resources exist within the destination system.")]
    [Category("User Options")]
    public bool CheckUsersExist { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether [create users].
    /// </summary>
    /// <value>
    /// <c>true</c> if [create users]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Create Users/Resources/Groups/Shared Drives")]
    [Description("Create any Users (Resources, Groups or Shared Drives) that do not exist within the Google Apps domain.")]
    [Category("User Options")]
    public bool CreateUsers { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [check services enabled].
    /// </summary>
    /// <value>
    /// <c>true</c> if [check services enabled]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Check Services Enabled")]
    [Description("When running the 'Check Users' action, also check if the selected Google services for that user are enabled.")]
    [Category("User Options")]
    public bool CheckServicesEnabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [change password first login].
    /// </summary>
    /// <value>
    /// <c>true</c> if [change password first login]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Change Password On Login")]
    [Description("Set this to force the user to change their password on first login.")]
    [Browsable(true)]
    [Category("User Options")]
    public bool ChangePasswordFirstLogin { get; set; }

    /// <summary>
    /// Gets or sets the documents collection type.
    /// </summary>
    /// <value>
    /// The documents collection type.
    /// </value>
    [DefaultValue(DocumentCollectionType.CollectionPerUser)]
    [DisplayName("Collection Naming Scheme")]
    [Description("Select how to apply collections to migrated documents.")]
    [Category("Drive Options")]
    [TypeConverter(typeof(mireza.Common.CommonEnumConverter))]
    public DocumentCollectionType DocumentsCollectionType
    {
        // The initial value of CollectionPerUser in the field matches the declared default.
        get
        {
            return documentsCollectionType;
        }

        // Any value of the enumeration can be stored here. The common enum converter only limits
        // what the grid offers.
        set
        {
            documentsCollectionType = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to use cached item mappings in Google Drive migrations.
    /// </summary>
    /// <value>
    ///   <c>true</c> to use cached item mappings; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(true)]
    [DisplayName("Use Cached Item Mappings")]
    [Description("Use cached item mappings when migrating to Drive.")]
    [Category("Drive Options")]
    public bool UseCachedItemMappings
    {
        // The stored flag is returned unchanged.
        get
        {
            return useCachedItemMappings;
        }

        // The flag is stored as given.
        set
        {
            useCachedItemMappings = value;
        }
    }

    /// <summary>
    /// Gets or sets the name of the documents collection.
    /// </summary>
    /// <value>
    /// The name of the documents collection.
    /// </value>
    [DefaultValue("Migrated")]
    [DisplayName("Collection Label")]
    [Description("If 'Collection Naming' includes a collection label, apply this label.")]
    [Category("Drive Options")]
    public string DocumentsCollectionName
    {
        // The stored label is returned as is. It may be null or empty if it was set that way.
        get
        {
            return documentsCollectionName;
        }

        // The label is stored without trimming or validation.
        set
        {
            documentsCollectionName = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether  Drive migrations are allowed multi-servers
    /// </summary>
    /// <value>
    ///   <c>true</c> if [documents allow multi server]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(true)]
    [DisplayName("Multi-Server Drive Migration")]
    [Description("Allow Google Drive migrations to be ran on multiple servers (may slightly degrade performance on a single server).")]
    [Category("Performance Options")]
    public bool DocumentsAllowMultiServer
    {
        // The stored flag is returned unchanged.
        get
        {
            return documentsAllowMultiServer;
        }

        // The flag is stored as given. Drive locks from listed users is a separate option and is
        // not changed here.
        set
        {
            documentsAllowMultiServer = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to use the list of users in the migration to find 
    /// locks for Drive files
    /// </summary>
    /// <value>
    /// <c>true</c> if [documents user list lock users]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Drive Locks from Listed Users")]
    [Description("Use only users from the user list to obtain locks for Drive files when migrating in multi-server configurations. You must always perform migrations with the same user list at any one time to use this option or duplicate items will be migrated.")]
    [Category("Performance Options")]
    public bool DocumentsUserListLockUsers
    {
        // The grid text warns that this option needs the same user list on every concurrent run,
        // or duplicate items are migrated. Nothing in this class enforces that.
        get
        {
            return documentsUserListLockUsers;
        }

        // The flag is stored as given, whatever the multi-server setting is.
        set
        {
            documentsUserListLockUsers = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether google should preserve document date.
    /// </summary>
    /// <value>
    /// <c>true</c> if [import google preserve document date]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(true)]
    [DisplayName("Preserve Modified Date")]
    [Description("When migrating Google Drive items, attempt to preseve the last modified date in the destination domain")]
    [Category("Drive Options")]
    public bool ImportGooglePreserveDocumentDate
    {
        // The stored flag is returned unchanged.
        get
        {
            return importGooglePreserveDocumentDate;
        }

        // The flag is stored as given.
        set
        {
            importGooglePreserveDocumentDate = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether google should allow non-google sharing.
    /// </summary>
    /// <value>
    /// <c>true</c> if [import google allow non account sharing]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Allow Non-Google Sharing")]
    [Description("Allow permissions to be added for users without Google accounts by sending notification emails to those users. Note this can result in many emails being sent to any non-Google addresses.")]
    [Category("Drive Options")]
    public bool ImportGoogleAllowNonAccountSharing
    {
        // The stored flag is returned unchanged.
        get
        {
            return importGoogleAllowNonAccountSharing;
        }

        // The flag is stored as given.
        set
        {
            importGoogleAllowNonAccountSharing = value;
        }
    }

    /// <summary>
    /// Gets or sets the maximum number of drive items to handle per-request
    /// </summary>
    /// <value>
    /// The maximum number of drive items per request.
    /// </value>
    [DefaultValue(100)]
    [DisplayName("Maximum Results Per Request")]
    [Description("The maximum number of results to return for individual queries to the Drive API")]
    [Category("Drive Options")]
    public int ImportGoogleDriveMaxItems
    {
        // The initial value of 100 in the field matches the declared default.
        get
        {
            return importGoogleDriveMaxItems;
        }

        // The value is stored without a range check. A zero or negative page size is kept as
        // entered.
        set
        {
            importGoogleDriveMaxItems = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether google should batch permissions.
    /// </summary>
    /// <value>
    /// <c>true</c> if [import google batch permissions]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Batch Permissions")]
    [Description("Use batching to provide faster, but more error prone, Google Drive migrations")]
    [Category("Drive Options")]
    public bool ImportGoogleBatchPermissions
    {
        // The stored flag is returned unchanged.
        get
        {
            return importGoogleBatchPermissions;
        }

        // The flag is stored as given.
        set
        {
            importGoogleBatchPermissions = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to allow an another user to be the owner of an item than
    /// the one that previously owned it in the source system
    /// </summary>
    /// <value>
    /// <c>true</c> if [import google allow alternate user]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Allow Alternate Item Ownership")]
    [Description("When migrating items, allow the owner to be changed if the actual owner does not exist or is disabled in the destination G Suite domain. Warning: setting this option can cause the ownership of items to change, use only in specialized scenarios")]
    [Category("Drive Options")]
    public bool ImportGoogleAllowAlternateUser
    {
        // The stored flag is returned unchanged.
        get
        {
            return importGoogleAllowAlternateUser;
        }

        // The flag is stored as given.
        set
        {
            importGoogleAllowAlternateUser = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether notification email is sent to sharing link members.
    /// </summary>
    /// <value>
    /// <c>true</c> if [notify sharing link members]; otherwise, <c>false</c>.
    /// </value>
    [DefaultValue(false)]
    [DisplayName("Notify Sharing Link Members")]
    [Description("Send email notification containing drive sharing link to SharePoint Sharing Link members")]
    [Category("Drive Options")]
    public bool NotifySharingLinkMembers
    {
        // The stored flag is returned unchanged.
        get
        {
            return notifySharingLinkMembers;
        }

        // The flag is stored as given.
        set
        {
            notifySharingLinkMembers = value;
        }
    }
    #endregion

    #region GoogleTeamDriveMigrationOptions

    /// <summary>
    /// Gets or sets the value of <see cref="teamDriveFilePermissions"/>
    /// </summary>
    [DefaultValue(GoogleSharedDriveFilePermissionsModel.Complete)]
    [DisplayName("Shared Drive File Permissions")]
    [Description("Select how file permissions will be applied when migrating to Shared Drive")]
    [Category("Shared Drive Options")]
    [TypeConverter(typeof(mireza.Common.CommonEnumConverter))]
    public GoogleSharedDriveFilePermissionsModel TeamDriveFilePermissions
    {
        // The initial value of Complete in the field matches the declared default.
        get
        {
            return teamDriveFilePermissions;
        }

        // Any value of the enumeration can be stored here.
        set
        {
            teamDriveFilePermissions = value;
        }
    }

    /// <summary>
    /// Gets or sets the value of <see cref="teamDriveFolderPermissions"/>
    /// </summary>
    [DefaultValue(GoogleSharedDriveFolderPermissionsModel.AncestorAdministratorsOnly)]
    [DisplayName("Shared Drive Folder Permissions")]
    [Description("Select how folder permissions will be applied when migrating to Shared Drive")]
    [Category("Shared Drive Options")]
    [TypeConverter(typeof(mireza.Common.CommonEnumConverter))]
    public GoogleSharedDriveFolderPermissionsModel TeamDriveFolderPermissions
    {
        // The backing field has no initializer, so it starts at the enumeration's zero value.
        get
        {
            return teamDriveFolderPermissions;
        }

        // Any value of the enumeration can be stored here.
        set
        {
            teamDriveFolderPermissions = value;
        }
    }

    /// <summary>
    /// Gets or sets the value of <see cref="teamDriveWritePermissionsCsv"/>
    /// </summary>
    [DefaultValue(true)]
    [DisplayName("Write Shared Drive Permissions CSV")]
    [Description("Write a CSV file describing the permissions that were applied, or would be applied when migrating to Shared Drive")]
    [Category("Shared Drive Options")]
    public bool TeamDriveWritePermissionsCsv
    {
        // The field starts as true, matching the declared default.
        get { return teamDriveWritePermissionsCsv; }
        set { teamDriveWritePermissionsCsv = value; }
    }

    /// <summary>
    /// Gets or sets the value of <see cref="teamDriveDomainMigrationOperation"/>
    /// </summary>
    [DefaultValue(GoogleSharedDriveDomainMigrationOperation.Move)]
    [DisplayName("Shared Drive Same Domain Migration Operation")]
    [Description("When migrating a Google Drive to Shared Drive within the same domain, move or copy the files and folders.")]
    [Category("Shared Drive Options")]
    public GoogleSharedDriveDomainMigrationOperation TeamDriveDomainMigrationOperation
    {
        // The backing field has no initializer, so it starts at the enumeration's zero value.
        get { return teamDriveDomainMigrationOperation; }
        set { teamDriveDomainMigrationOperation = value; }
    }

    /// <summary>
    /// Gets or sets the value of <see cref="migrateTeamDriveMembers"/>
    /// </summary>
    [DefaultValue(false)]
    [DisplayName("Migrate Shared Drive Members")]
    [Description("Migrate Shared Drive members when migrating a Shared Drive to Shared Drive")]
    [Category("Shared Drive Options")]
    public bool MigrateTeamDriveMembers
    {
        // The stored flag is returned unchanged.
        get { return migrateTeamDriveMembers; }
        set { migrateTeamDriveMembers = value; }
    }

    /// <summary>
    /// Gets or sets the value of <see cref="removeTeamDriveDefaultOrganizers"/>
    /// </summary>
    [DefaultValue(false)]
    [DisplayName("Remove Shared Drive Default Organizers")]
    [Description("Remove the Shared Drive Default Organizers specified in 'Shared Drive Default Organizers' field.")]
    [Category("Shared Drive Options")]
    public bool RemoveTeamDriveDefaultOrganizers
    {
        // The stored flag is returned unchanged.
        get
        {
            return removeTeamDriveDefaultOrganizers;
        }
        // Removing organizers acts on the list held in TeamDriveDefaultOrganizers. With an empty
        // list, setting this flag has nothing to act on.
        set
        {
            removeTeamDriveDefaultOrganizers = value;
        }
    }
    #endregion
}

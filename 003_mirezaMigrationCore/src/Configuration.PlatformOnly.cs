/*
 * Declares a block of global migration settings on the partial Configuration class, nearly all as
 * plain auto-properties whose only content is their attributes. Every property except
 * MigratingUserEmailAddresses carries GlobalSetting. Most also carry ReportingLayout, which gives
 * a display label, a group name and a float key. Many add a marker attribute such as Pst,
 * ExchangeWs, GoogleApps, GroupWise, Scalix, ImapCategory or Exchange2003 that ties the setting to
 * one platform. The only property with logic is NotificationEmailAddresses, which keeps its list
 * in the field bjp and returns a fresh copy with the migrating user's address appended whenever
 * MigratingUserEmailAddresses is set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using mireza.Common;
using mireza.Common.SourceSettings;
using mireza.Portable;

using LongPath = Pri.LongPath;

namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        /// <summary>
        /// This setting carries the ExchangeWs marker, yet its key 545.1f falls between PstEncoding
        /// at 545f and the Scalix setting at 546f; a fractional key sorts between whole-number
        /// neighbours wherever the keys are compared numerically.
        /// </summary>
        [ReportingLayout("Exclude Contact Aliases", "Source Platform Migration Settings", 545.1f)]
        [ExchangeWs]
        [GlobalSetting]
        public bool ExcludeGroupGALContactAliases { get; set; }

        [ReportingLayout("AutoGenerate Missing MessageIds", "Source Platform Migration Settings", 541f)]
        [Pst]
        [GlobalSetting]
        public bool PstAutoGenMissingMessageIds { get; set; }

        [ReportingLayout("Allow Duplicate Messages", "Source Platform Migration Settings", 542f)]
        [Pst]
        [GlobalSetting]
        public bool PstAllowDuplicateMessages { get; set; }

        [ReportingLayout("Migrate Drafts", "Source Platform Migration Settings", 543f)]
        [Pst]
        [GlobalSetting]
        public bool PstAllowDrafts { get; set; }

        /// <summary>
        /// ExchangeWsExcludedItemTypes at 574f has the same label and group, so only the platform
        /// markers and keys tell the two lists apart.
        /// </summary>
        [ReportingLayout("Excluded Item Classes", "Source Platform Migration Settings", 544f)]
        [Pst]
        [GlobalSetting]
        public List<string> PstExcludedItemTypes { get; set; }

        [ReportingLayout("Pst Encoding", "Source Platform Migration Settings", 545f)]
        [Pst]
        [GlobalSetting]
        public string PstEncoding { get; set; }

        [ReportingLayout("Trace Scalix Folder Requests", "Source Platform Migration Settings", 546f)]
        [Scalix]
        [GlobalSetting]
        public bool TraceScalixFolderRequests { get; set; }

        /// <summary>
        /// This is the only setting in the Address Replacements group, and it has no platform
        /// marker; its label reads Replace Usernames even though the property name speaks of domain
        /// addresses.
        /// </summary>
        [ReportingLayout("Replace Usernames", "Address Replacements", 120f)]
        [GlobalSetting]
        public bool ReplaceDomainAddresses { get; set; }

        /// <summary>
        /// This setting has no ReportingLayout, so unlike the other GoogleApps settings it has no
        /// label, group or key.
        /// </summary>
        [GoogleApps]
        [GlobalSetting]
        public bool AllowMissingSpecialFolders { get; set; }

        /// <summary>
        /// ExchangeWsDelegates at 550f shares this label; the same split by marker and key repeats
        /// for signatures (549f and 551f) and out of office (553f and 552f).
        /// </summary>
        [ReportingLayout("Migrate Account Delegates", "Source Platform Migration Settings", 548f)]
        [GoogleApps]
        [GlobalSetting]
        public bool GoogleDelegates { get; set; }

        [ReportingLayout("Migrate Signatures", "Source Platform Migration Settings", 549f)]
        [GoogleApps]
        [GlobalSetting]
        public bool GoogleSignatures { get; set; }

        [ReportingLayout("Migrate Account Delegates", "Source Platform Migration Settings", 550f)]
        [ExchangeWs]
        [GlobalSetting]
        public bool ExchangeWsDelegates { get; set; }

        [ReportingLayout("Migrate Signatures", "Source Platform Migration Settings", 551f)]
        [ExchangeWs]
        [GlobalSetting]
        public bool ExchangeWsSignatures { get; set; }

        [ReportingLayout("Migrate Out Of Office", "Source Platform Migration Settings", 552f)]
        [ExchangeWs]
        [GlobalSetting]
        public bool ExchangeWsOutOfOffice { get; set; }

        /// <summary>
        /// Its key 552.1f places it between the ExchangeWs out-of-office setting at 552f and the
        /// GoogleApps one at 553f.
        /// </summary>
        [ReportingLayout("Migrate Attendee Status", "Source Platform Migration Settings", 552.1f)]
        [ExchangeWs]
        [GlobalSetting]
        public bool ExchangeWsMigrateNonOrganizerAttendeeStatus { get; set; }

        [ReportingLayout("Migrate Out Of Office", "Source Platform Migration Settings", 553f)]
        [GoogleApps]
        [GlobalSetting]
        public bool GoogleOutOfOffice { get; set; }

        [ReportingLayout("Migrate Forwarding Settings", "Source Platform Migration Settings", 554f)]
        [GoogleApps]
        [GlobalSetting]
        public bool GoogleForwarding { get; set; }

        [ReportingLayout("Google Pop Settings", "Source Platform Migration Settings", 555f)]
        [GoogleApps]
        [GlobalSetting]
        public bool GooglePopSettings { get; set; }

        [ReportingLayout("Migrate Imap Settings", "Source Platform Migration Settings", 556f)]
        [GoogleApps]
        [GlobalSetting]
        public bool GoogleImapSettings { get; set; }

        [ReportingLayout("Migrate Nicknames", "Source Platform Migration Settings", 557f)]
        [GoogleApps]
        [GlobalSetting]
        public bool GoogleNicknames { get; set; }

        [ReportingLayout("Google Export Gmail Api Filter", "Source Platform Migration Settings", 559f)]
        [GoogleApps]
        [GlobalSetting]
        public string GoogleExportGmailApiFilter { get; set; }

        /// <summary>
        /// Unlike its neighbours, this setting is marked Exchange2003 and keyed 159f, well below
        /// the 541f to 559f range used by most source settings above.
        /// </summary>
        [ReportingLayout("Modify DN-Based Exchange Contacts", "Source Platform Migration Settings", 159f)]
        [Exchange2003]
        [GlobalSetting]
        public bool ModifyExchangeContactAddreses { get; set; }

        /// <summary>
        /// The report settings share the Reports group, except ProduceInProgressCsvReports, which
        /// is keyed 561f among them but placed in Output Options.
        /// </summary>
        [ReportingLayout("Create Migration Report", "Reports", 560f)]
        [GlobalSetting]
        public bool ProduceReports { get; set; }

        [ReportingLayout("Produce In Progress Csv Reports", "Output Options", 561f)]
        [GlobalSetting]
        public bool ProduceInProgressCsvReports { get; set; }

        [ReportingLayout("Produce User Reports", "Reports", 562f)]
        [GlobalSetting]
        public bool ProduceUserReports { get; set; }

        [ReportingLayout("Launch Report Viewer", "Reports", 563f)]
        [GlobalSetting]
        public bool LaunchReportViewer { get; set; }

        [ReportingLayout("Report Format", "Reports", 564f)]
        [GlobalSetting]
        public ReportFormatType ReportFormatType { get; set; }

        /// <summary>
        /// The image path and report title are plain strings in their own Reports Customisation
        /// group, keyed 565f and 566f, just after the report format at 564f.
        /// </summary>
        [ReportingLayout("Image Path", "Reports Customisation", 565f)]
        [GlobalSetting]
        public string CustomImagePath { get; set; }

        [ReportingLayout("Report Title", "Reports Customisation", 566f)]
        [GlobalSetting]
        public string CustomReportTitle { get; set; }

        [ReportingLayout("Notification Send Email", "Notification Settings", 567f)]
        [GlobalSetting]
        public bool NotificationSendEmail { get; set; }

        /// <summary>
        /// Like the PowerShell script strings, this setting is marked Sanitize = true; it reads and
        /// writes through the field bjp rather than an auto-property, so the getter can add the
        /// migrating user's address.
        /// </summary>
        [ReportingLayout("Notification Email Addresses", "Notification Settings", 568f)]
        [GlobalSetting(Sanitize = true)]
        public List<string> NotificationEmailAddresses
        {
            get
            {
                // A non-null MigratingUserEmailAddresses selects the copying path; when it is
                // null, the stored list is returned as is, and that list may itself be null.
                if (this.MigratingUserEmailAddresses != null)
                {
                    // make sure the current user is in the list so that they get a completion report
                    // copy existing list
                    var globalList = new List<string>(this.bjp ?? new List<string>())
                                         {
                                             this.MigratingUserEmailAddresses
                                         };

                    // The copy starts from bjp, or from an empty list when bjp is null, and the
                    // collection initializer adds the address to it; with bjp = [a] and address b
                    // this returns [a, b], and with bjp null it returns [b]. There is no check for
                    // an existing entry, so b appears twice if bjp already holds it. Because each
                    // call builds a new list, changes the caller makes to it never reach bjp.
                    return globalList;
                }

                // On this path the caller gets bjp itself, so adding to the returned list changes
                // the stored setting.
                return this.bjp;
            }

            set
            {
                // The value is stored as given, with no copy and no migrating address; the address
                // is only added on read. Writing back a list just read while
                // MigratingUserEmailAddresses is set therefore puts the address into bjp, and the
                // next read shows it twice.
                this.bjp = value;
            }
        }

        /// <summary>
        /// This property has neither GlobalSetting nor ReportingLayout, and despite the plural name
        /// it holds one string, which NotificationEmailAddresses appends as a single entry.
        /// </summary>
        public string MigratingUserEmailAddresses { get; set; }


        /// <summary>
        /// The GroupWise settings use keys 142f to 155f, except GroupWiseMessageNotes at 569f.
        /// </summary>
        [ReportingLayout("Category Labels", "Source Platform Migration Settings", 142f)]
        [GroupWise]
        [GlobalSetting]
        public bool CategoryLabels { get; set; }

        [ReportingLayout("Migrate Signature", "Source Platform Migration Settings", 153f)]
        [GroupWise]
        [GlobalSetting]
        public bool GroupWiseSignature { get; set; }

        [ReportingLayout("Migrate Account Delegation", "Source Platform Migration Settings", 155f)]
        [GroupWise]
        [GlobalSetting]
        public bool GroupWiseDelegateUsers { get; set; }

        [ReportingLayout("Migrate Rules/Filters", "Source Platform Migration Settings", 154f)]
        [GroupWise]
        [GlobalSetting]
        public bool GroupWiseFilters { get; set; }

        [ReportingLayout("Migrate Notes", "Source Platform Migration Settings", 569f)]
        [GroupWise]
        [GlobalSetting]
        public bool GroupWiseMessageNotes { get; set; }

        [ReportingLayout("Modify Sent Address", "Destination Platform Migration Settings", 203f)]
        [GoogleApps]
        [GlobalSetting]
        public bool ModifySentAddress { get; set; }

        /// <summary>
        /// This is a plain int; nothing here checks its range, so zero or negative values are
        /// stored unchanged.
        /// </summary>
        [ReportingLayout("Max Message Size", "Destination Platform Migration Settings", 219f)]
        [ExchangeWs]
        [GlobalSetting]
        public int ExchangeWsMaxMessageSize { get; set; }

        /// <summary>
        /// The PowerShell settings from here to PowershellGetUserInitScript have no
        /// ReportingLayout. The Init, Before, After and Finalize stages each pair a run condition
        /// with a script string, while PowershellGetUserInitScript has no condition of its own.
        /// </summary>
        [GlobalSetting]
        public List<NameValueStringPair> PowershellVariables { get; set; }

        [GlobalSetting]
        public SimpleRunCondition RunPowershellInit { get; set; }

        [GlobalSetting]
        public SimpleRunCondition RunPowershellBefore { get; set; }

        /// <summary>
        /// The After stage is the only one typed RunCondition; Init, Before and Finalize use
        /// SimpleRunCondition.
        /// </summary>
        [GlobalSetting]
        public RunCondition RunPowershellAfter { get; set; }

        [GlobalSetting]
        public SimpleRunCondition RunPowershellFinalize { get; set; }

        /// <summary>
        /// The stage scripts and PowershellGetUserInitScript are marked Sanitize = true; the run
        /// conditions and the variable lists are not.
        /// </summary>
        [GlobalSetting(Sanitize = true)]
        public string PowershellInitScript { get; set; }

        [GlobalSetting(Sanitize = true)]
        public string PowershellBeforeScript { get; set; }

        [GlobalSetting(Sanitize = true)]
        public string PowershellAfterScript { get; set; }

        [GlobalSetting(Sanitize = true)]
        public string PowershellFinalizeScript { get; set; }

        /// <summary>
        /// This second name/value list is separate from PowershellVariables, and nothing in this
        /// file connects the two.
        /// </summary>
        [GlobalSetting]
        public List<NameValueStringPair> PowershellVariablesExport { get; set; }

        [GlobalSetting(Sanitize = true)]
        public string PowershellGetUserInitScript { get; set; }

        /// <summary>
        /// Both calendar time zone strings carry ExchangeWs, but this one sits in the Source group
        /// at 570f while Exchange2010WsTimeZone sits in the Destination group at 572f.
        /// </summary>
        [ReportingLayout("Exchange 2007 Calendar TimeZone", "Source Platform Migration Settings", 570f)]
        [GlobalSetting]
        [ExchangeWs]
        public string Exchange2007WsExportTimeZone { get; set; }

        [ReportingLayout("Use Destination Calendar Timezone", "Source Platform Migration Settings", 570.5f)]
        [ExchangeWs]
        [GlobalSetting]
        public bool ExchangeWsUseCalendarTimezone { get; set; }

        /// <summary>
        /// Its type is StandardTimeZone from the Independentsoft.Exchange library, whereas the
        /// 2010/Office 365 zone next to it is a free string.
        /// </summary>
        [ReportingLayout("Exchange 2007 TimeZone", "Destination Platform Migration Settings", 571f)]
        [ExchangeWs]
        [GlobalSetting]
        public Independentsoft.Exchange.StandardTimeZone Exchange2007WsTimeZone { get; set; }

        [ReportingLayout("Exchange 2010/Office 365 Calendar TimeZone", "Destination Platform Migration Settings", 572f)]
        [GlobalSetting]
        [ExchangeWs]
        public string Exchange2010WsTimeZone { get; set; }

        [ReportingLayout("Nest Public Folders", "Destination Platform Migration Settings", 573f)]
        [ExchangeWs]
        [GlobalSetting]
        public bool ExchangeWsNestPublic { get; set; }

        [ReportingLayout("Remove Received Headers", "Destination Platform Migration Settings", 574.2f)]
        [ExchangeWs]
        [GlobalSetting]
        public bool ExchangeWsStripReceivedHeaders { get; set; }

        [ReportingLayout("Use Chunked HTTP Web Requests", "Destination Platform Server Settings", 574.3f)]
        [ExchangeWs]
        [GlobalSetting]
        public bool ExchangeUseChunkedWebRequests { get; set; }

        /// <summary>
        /// This is one of the fractional keys 574.1f to 574.5f that fit between
        /// ExchangeWsExcludedItemTypes at 574f and ExchangeWsNestedPublicName at 575f; the 574.3f
        /// entry uses the Destination Platform Server Settings group instead.
        /// </summary>
        [ReportingLayout("Recoverable Items Destination", "Destination Platform Migration Settings", 574.4f)]
        [ExchangeWs]
        [GlobalSetting]
        public RecoverableItemsDestination ExchangeWsRecoverableItemsDestination { get; set; }

        /// <summary>
        /// The included item classes (573.5f) and excluded item classes (574f) are separate string
        /// lists, and nothing here stops the same class from appearing in both.
        /// </summary>
        [ReportingLayout("Included Item Classes", "Source Platform Migration Settings", 573.5f)]
        [ExchangeWs]
        [GlobalSetting]
        public List<string> ExchangeWsIncludedItemTypes { get; set; }

        [ReportingLayout("Log Excluded Items", "Source Platform Migration Settings", 574.5f)]
        [ExchangeWs]
        [GlobalSetting]
        public bool ExchangeWsLogExcludedItems { get; set; }

        [ReportingLayout("Excluded Item Classes", "Source Platform Migration Settings", 574f)]
        [ExchangeWs]
        [GlobalSetting]
        public List<string> ExchangeWsExcludedItemTypes { get; set; }

        [ReportingLayout("Migrate SMIME Signed Messages Without Modification", "Source Platform Migration Settings", 574.1f)]
        [ExchangeWs]
        [GlobalSetting]
        public bool ExchangeWsMigrateSmimeUnmodified { get; set; }

        [ReportingLayout("Nested Public Folder Name", "Destination Platform Migration Settings", 575f)]
        [ExchangeWs]
        [GlobalSetting]
        public string ExchangeWsNestedPublicName { get; set; }

        /// <summary>
        /// The IMAP settings carry ImapCategory rather than a platform-named marker; the
        /// replacement strings and special folder names are keyed 178.5f and 179f, far from the
        /// 576f and 577f of the first two.
        /// </summary>
        [ReportingLayout("Imap Auto MessageIds", "Source Platform Migration Settings", 576f)]
        [ImapCategory]
        [GlobalSetting]
        public bool ImapAutoMessageIds { get; set; }

        [ReportingLayout("Imap Remove Prefix", "Source Platform Migration Settings", 577f)]
        [ImapCategory]
        [GlobalSetting]
        public string ImapRemovePrefix { get; set; }

        [ReportingLayout("IMAP Replacement Strings", "Source Platform Migration Settings", 178.5f)]
        [ImapCategory]
        [GlobalSetting]
        public List<NameValueStringPair> ImapReplacementStrings { get; set; }

        [ReportingLayout("IMAP Special Folder Names", "Source Platform Migration Settings", 179f)]
        [ImapCategory]
        [GlobalSetting]
        public List<string> ImapSpecialFolderNames { get; set; }

        /// <summary>
        /// This setting shares the Email Options group but is keyed 135f, well below the other
        /// email options at 578f to 581f.
        /// </summary>
        [ReportingLayout("Message Headers Only", "Email Options", 135f)]
        [GlobalSetting]
        public bool MessageHeadersOnly { get; set; }

        [ReportingLayout("Archive Folder Structure", "Email Options", 578f)]
        [GlobalSetting]
        public bool ArchiveFolderStructure { get; set; }

        /// <summary>
        /// Each name string follows its switch by one key: 578f and 579f for the archive folder
        /// structure, 580f and 581f for the modified-messages label.
        /// </summary>
        [ReportingLayout("Archive Folder Structure Name", "Email Options", 579f)]
        [GlobalSetting]
        public string ArchiveFolderStructureName { get; set; }
        
        [ReportingLayout("Label Modified Messages", "Email Options", 580f)]
        [GlobalSetting]
        public bool LabelModifiedMessages { get; set; }

        [ReportingLayout("Modified Messages Label", "Email Options", 581f)]
        [GlobalSetting]
        public string ModifiedMessagesLabel { get; set; }

        /// <summary>
        /// The General Settings keys 5.5f, 7f and 8f are the lowest in this file; the cancel period
        /// is a TimePeriod rather than a raw number.
        /// </summary>
        [ReportingLayout("Auto Cancel Period", "General Settings", 5.5f)]
        [GlobalSetting]
        public TimePeriod AutoCancelPeriod { get; set; }

        [ReportingLayout("Encrypt Passwords", "General Settings", 8f)]
        [GlobalSetting]
        public bool EncryptPasswords { get; set; }

        [ReportingLayout("Validate SSL Certificates", "General Settings", 7f)]
        [GlobalSetting]
        public bool ValidateSSLCertificates { get; set; }

        /// <summary>
        /// The five GoogleApps conversion switches use keys 214f to 218f in a different order from
        /// their declaration: text 214f, spreadsheet 215f, presentation 216f, drawing 217f, OCR
        /// 218f.
        /// </summary>
        [ReportingLayout("Convert Text", "Destination Platform Migration Settings", 214f)]
        [GoogleApps]
        [GlobalSetting]
        public bool DocumentsConvertText { get; set; }

        [ReportingLayout("Convert Drawings", "Destination Platform Migration Settings", 217f)]
        [GoogleApps]
        [GlobalSetting]
        public bool DocumentsConvertDrawing { get; set; }

        [ReportingLayout("Convert OCR", "Destination Platform Migration Settings", 218f)]
        [GoogleApps]
        [GlobalSetting]
        public bool DocumentsConvertOcr { get; set; }

        [ReportingLayout("Convert Presentations", "Destination Platform Migration Settings", 216f)]
        [GoogleApps]
        [GlobalSetting]
        public bool DocumentsConvertPresentation { get; set; }

        [ReportingLayout("Convert Spreadsheets", "Destination Platform Migration Settings", 215f)]
        [GoogleApps]
        [GlobalSetting]
        public bool DocumentsConvertSpreadsheet { get; set; }

        /// <summary>
        /// The Document Options lists are plain strings with no parsing here; the extension/MIME
        /// type lists use 136f and 137f, and the file name patterns use 137.5f and 138.5f.
        /// </summary>
        [ReportingLayout("File Extensions/MimeType Include", "Document Options", 136f)]
        [GlobalSetting]
        public List<string> DocumentsFolderExtensions { get; set; }

        [ReportingLayout("File Extensions/MimeType Exclude", "Document Options", 137f)]
        [GlobalSetting]
        public List<string> DocumentsFolderExtensionsExclude { get; set; }

        [ReportingLayout("File names include", "Document Options", 137.5f)]
        [GlobalSetting] 
        public List<string> DocumentNameIncludePatterns { get; set; } 

        [ReportingLayout("File names exclude", "Document Options", 138.5f)]
        [GlobalSetting]
        public List<string> DocumentNameExcludePatterns { get; set; } 

        /// <summary>
        /// Its key 650f is far above the other document options at 136f to 138.5f, although it
        /// shares their group.
        /// </summary>
        [ReportingLayout("Filter Date Type", "Document Options", 650f)]
        [GlobalSetting]
        public DocumentFilterDateType DocumentFilterDate { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Common.MigrationReadiness;

namespace mireza.Migration.Core
{
    public partial class Configuration
    {
        #region Exchange Ews Only Settings

        /// <summary>
        /// The fractional order 552.1 places this setting after 552 and before the Google settings
        /// at 553 without renumbering them. The other fractional orders in this file work the same
        /// way.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsMigrateNonOrganizerAttendeeStatus", "Settings_Prefix_Calendar")]
        [GlobalSetting(),ExchangeWs(),ReportingLayout("Migrate Attendee Status", "Source Platform Migration Settings",552.1f)]
        public bool ExchangeWsMigrateNonOrganizerAttendeeStatus { get; set; }
        #endregion

        #region GooogleApp Only Settings

        [MigrationReadiness("Settings_GoogleOutOfOffice", "Settings_Prefix_Other")]
        [GlobalSetting()]
        [GoogleApps()]
        [ReportingLayout("Migrate Out Of Office", "Source Platform Migration Settings",553)]
        public bool GoogleOutOfOffice { get;  set; }

        [MigrationReadiness("Settings_GoogleForwarding", "Settings_Prefix_Other")]
        [GlobalSetting]
        [GoogleApps()]
        [ReportingLayout("Migrate Forwarding Settings", "Source Platform Migration Settings",554)]
        public bool GoogleForwarding { get; set; }

        [MigrationReadiness("Settings_GooglePopSettings", "Settings_Prefix_Other")]
        [GlobalSetting]
        [GoogleApps()]
        [ReportingLayout("Google Pop Settings", "Source Platform Migration Settings",555)]
        public bool GooglePopSettings { get; set; }

        [MigrationReadiness("Settings_GoogleImapSettings", "Settings_Prefix_Other")]
        [GlobalSetting()]
        [GoogleApps()]
        [ReportingLayout("Migrate Imap Settings", "Source Platform Migration Settings",556)]
        public bool GoogleImapSettings { get; set; }

        [MigrationReadiness("Settings_GoogleNicknames", "Settings_Prefix_Other")]
        [GlobalSetting]
        [GoogleApps()]
        [ReportingLayout("Migrate Nicknames", "Source Platform Migration Settings",557)]
        public bool GoogleNicknames { get; set; }
        
        /// <summary>
        /// The order 559 leaves 558 unused, so a new Google setting can take that slot without
        /// renumbering the others.
        /// </summary>
        [MigrationReadiness("Settings_GoogleExportGmailApiFilter", "Settings_Prefix_Email")]
        [GlobalSetting]
        [GoogleApps()]
        [ReportingLayout("Google Export Gmail Api Filter", "Source Platform Migration Settings", 559)]
        public string GoogleExportGmailApiFilter { get; set; }
        #endregion
        
        #region Reporting Settings

        [MigrationReadiness("Settings_ProduceReports", "Settings_Prefix_Reporting")]
        [GlobalSetting]
        [ReportingLayout("Create Migration Report", "Reports",560)]
        public bool ProduceReports { get; set; }

        [MigrationReadiness("Settings_ProduceInProgressCsvReports", "Settings_Prefix_Reporting")]
        [GlobalSetting]
        [ReportingLayout("Produce In Progress Csv Reports", "Output Options",561)]
        public bool ProduceInProgressCsvReports { get; set; }

        [GlobalSetting]
        [ReportingLayout("Launch Report Viewer", "Reports",563)]
        public bool LaunchReportViewer { get; set; }

        [GlobalSetting]
        [ReportingLayout("Report Format","Reports", 564)]
        public ReportFormatType ReportFormatType { get; set; }

        [MigrationReadiness("Settings_CustomImagePath", "Settings_Prefix_Reporting")]
        [GlobalSetting]
        [ReportingLayout("Image Path", "Reports Customisation", 565)]
        public string CustomImagePath { get; set; }

        [MigrationReadiness("Settings_CustomReportTitle", "Settings_Prefix_Reporting")]
        [GlobalSetting]
        [ReportingLayout("Report Title", "Reports Customisation", 566)]
        public string CustomReportTitle { get; set; }

        [GlobalSetting]
        [ReportingLayout("Notification Send Email","Notification Settings",567)]
        public bool NotificationSendEmail { get; set; }

        /// <summary>
        /// Sanitize is set because these addresses belong to people. The values returned by the
        /// getter, including the merged migrating-user address, are what gets sanitized when global
        /// settings are exported or reported.
        /// </summary>
        [GlobalSetting(Sanitize = true)]
        [ReportingLayout("Notification Email Addresses","Notification Settings",568)]
        public List<string> NotificationEmailAddresses
        {
            get
            {
                if (this.MigratingUserEmailAddresses != null)
                {
                    // When a migrating-user address is set, the stored list and that address are
                    // merged through a HashSet, so duplicates are dropped using the default
                    // case-sensitive string comparison; addresses differing only in letter case
                    // both survive. A null stored list counts as empty, and the result is a new
                    // list, so changes to it never reach the stored list. HashSet enumeration
                    // order is not guaranteed, so callers should not rely on the order of the
                    // merged result.
                    return (new HashSet<string>(_notificationEmailAddresses ?? new List<string>()){this.MigratingUserEmailAddresses}).ToList();
                }

                // With no migrating-user address, the stored list itself is returned, which may be
                // null, and edits to it change the stored setting. Code that adds to this property
                // must handle both behaviours.
                return _notificationEmailAddresses;
            }

            // The setter stores only the explicit list. The migrating-user address is always added
            // on read and never kept in the stored value, so a read followed by a write of the
            // same list copies that address into the stored list.
            set { _notificationEmailAddresses = value; }
        }

        /// <summary>
        /// This value is merged into NotificationEmailAddresses on every read while it is non-null.
        /// Setting it to an empty string still adds an entry to the merged list, because only null
        /// is checked.
        /// </summary>
        public string MigratingUserEmailAddresses
        {
            get { return csl; }
            set { csl = value; }
        }
        #endregion

        #region Groupwise Only Settings

        /// <summary>
        /// GroupWise orders 142, 153, 154 and 155 are not in declaration order. The filters
        /// setting, at 154, is reported before account delegation, at 155.
        /// </summary>
        [MigrationReadiness("Settings_CategoryLabels", "Settings_Prefix_Email")]
        [GlobalSetting]
        [GroupWise()]
        [ReportingLayout("Category Labels", "Source Platform Migration Settings",142)]
        public bool CategoryLabels { get; set; }


        [MigrationReadiness("Settings_GroupWiseSignature", "Settings_Prefix_User")]
        [GlobalSetting]
        [GroupWise]
        [ReportingLayout("Migrate Signature", "Source Platform Migration Settings",153)]
        public bool GroupWiseSignature { get; set; }

        [MigrationReadiness("Settings_GroupWiseDelegateUsers", "Settings_Prefix_User")]
        [GlobalSetting]
        [GroupWise()]
        [ReportingLayout("Migrate Account Delegation", "Source Platform Migration Settings",155)]
        public bool GroupWiseDelegateUsers { get; set; }

        [MigrationReadiness("Settings_GroupWiseFilters", "Settings_Prefix_User")]
        [GlobalSetting]
        [GroupWise()]
        [ReportingLayout("Migrate Rules/Filters", "Source Platform Migration Settings",154)]
        public bool GroupWiseFilters { get; set; }


        [MigrationReadiness("Settings_GroupWiseMessageNotes", "Settings_Prefix_Calendar")]
        [GlobalSetting()]
        [GroupWise()]
        [ReportingLayout("Migrate Notes", "Source Platform Migration Settings",569)]
        public bool GroupWiseMessageNotes { get; set; }
        #endregion

        #region Exchange and Doc Only Settings

        /// <summary>
        /// Although the region is named for Exchange and documents, this setting carries only the
        /// GoogleApps category attribute, and the code goes by the attribute.
        /// </summary>
        [MigrationReadiness("Settings_ModifySentAddress")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Modify Sent Address", "Destination Platform Migration Settings",203)]
        public bool ModifySentAddress { get; set; }

        #endregion

        #region Exchange Only Settings

        /// <summary>
        /// The readiness key and the reporting order 219 are shared with the trimming option at
        /// 219.5, which keeps the two size-related Exchange options next to each other in reports.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsMaxMessageSize", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Max Message Size","Destination Platform Migration Settings",219)]
        public int ExchangeWsMaxMessageSize { get; set; }

        [MigrationReadiness("Settings_ExchangeWsTrimOversizedHeaders", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Trim Oversized Message Headers","Destination Platform Migration Settings",219.5f)]
        public bool ExchangeWsTrimOversizedHeaders { get; set; }

        [MigrationReadiness("Settings_Exchange2007WsExportTimeZone", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Exchange 2007 Calendar TimeZone", "Source Platform Migration Settings",570)]
        public string Exchange2007WsExportTimeZone { get; set; }

        /// <summary>
        /// This setting has no MigrationReadiness attribute, so it appears in reports but is never
        /// included in readiness checks. The same applies to LaunchReportViewer, ReportFormatType,
        /// the notification settings, ExchangeWsCreateUsers and the email and general settings
        /// declared without that attribute.
        /// </summary>
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Use Destination Calendar Timezone", "Source Platform Migration Settings",570.5f)]
        public bool ExchangeWsUseCalendarTimezone { get; set; }

        /// <summary>
        /// This property is backed by an explicit field rather than an auto-property, so code that
        /// reads or writes that field directly skips the setter.
        /// </summary>
        [MigrationReadiness("Settings_Exchange2007WsTimeZone", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Exchange 2007 TimeZone", "Destination Platform Migration Settings",571)]
        public StandardTimeZone Exchange2007WsTimeZone { get => csw;
            set { csw = value; } }

        [MigrationReadiness("Settings_Exchange2010WsTimeZone", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Exchange 2010/Office 365 Calendar TimeZone", "Destination Platform Migration Settings",572)]
        public string Exchange2010WsTimeZone { get; set; }
        
        [MigrationReadiness("Settings_ExchangeWsNestPublic", "Settings_Prefix_Public_Folders")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Nest Public Folders","Destination Platform Migration Settings", 573)]
        public bool ExchangeWsNestPublic { get; set; }


        [MigrationReadiness("Settings_ExchangeWsStripReceivedHeaders", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Remove Received Headers","Destination Platform Migration Settings",574.2f)]
        public bool ExchangeWsStripReceivedHeaders { get; set; }

        [MigrationReadiness("Settings_ExchangeUseChunkedWebRequests", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Use Chunked HTTP Web Requests","Destination Platform Server Settings",574.3f)]
        public bool ExchangeUseChunkedWebRequests { get; set; }

        [MigrationReadiness("Settings_ExchangeWsRecoverableItemsDestination", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Recoverable Items Destination", "Destination Platform Migration Settings",574.4f)]
        public RecoverableItemsDestination ExchangeWsRecoverableItemsDestination { get; set; }

        /// <summary>
        /// The order 573.5 sorts this setting after the nested-public setting at 573 and before the
        /// excluded classes at 574, not in the order it is declared. Reordering the report means
        /// editing these numbers, not moving the properties.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsIncludedItemTypes", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Included Item Classes","Source Platform Migration Settings",573.5F)]
        public List<string> ExchangeWsIncludedItemTypes { get; set; }

        [MigrationReadiness("Settings_ExchangeWsLogExcludedItems", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Log Excluded Items","Source Platform Migration Settings",574.5F)]
        public bool ExchangeWsLogExcludedItems { get; set; }

        [MigrationReadiness("Settings_ExchangeWsExcludedItemTypes", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Excluded Item Classes","Source Platform Migration Settings",574)]
        public List<string> ExchangeWsExcludedItemTypes { get; set; }

        [MigrationReadiness("Settings_ExchangeWsMigrateSmimeUnmodified", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Migrate SMIME Signed Messages Without Modification","Source Platform Migration Settings",574.1f)]
        public bool ExchangeWsMigrateSmimeUnmodified { get; set; }

        [MigrationReadiness("Settings_ExchangeWsNestedPublicName", "Settings_Prefix_Public_Folders")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Nested Public Folder Name","Destination Platform Migration Settings",575)]
        public string ExchangeWsNestedPublicName { get; set; }

        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Create Users","Destination Platform Migration Settings",578)]
        public bool ExchangeWsCreateUsers { get; set; }
        #endregion

        #region Imap Only Settings

        [MigrationReadiness("Settings_ImapAutoMessageIds", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ImapCategory()]
        [ReportingLayout("Imap Auto MessageIds","Source Platform Migration Settings",576)]
        public bool ImapAutoMessageIds { get; set; }

        [MigrationReadiness("Settings_ImapRemovePrefix", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ImapCategory()]
        [ReportingLayout("Imap Remove Prefix","Source Platform Migration Settings",577)]
        public string ImapRemovePrefix { get; set; }

        /// <summary>
        /// The order 178.5 puts the replacement strings just before the special folder names at
        /// 179, separate from the other IMAP settings in the 576–577.5 range.
        /// </summary>
        [MigrationReadiness("Settings_ImapReplacementStrings", "Settings_Prefix_Email")]
        [GlobalSetting()]
        [ImapCategory()]
        [ReportingLayout("IMAP Replacement Strings","Source Platform Migration Settings",178.5f)]
        public List<NameValueStringPair> ImapReplacementStrings { get; set; }

        [MigrationReadiness("Settings_ImapSpecialFolderNames", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ImapCategory()]
        [ReportingLayout("IMAP Special Folder Names","Source Platform Migration Settings",179)]
        public List<string> ImapSpecialFolderNames { get; set; } = new List<string> { STR_IMAP_FOLDER_INBOX, STR_IMAP_FOLDER_SENT, STR_IMAP_FOLDER_DRAFTS, STR_IMAP_FOLDER_TRASH };

        [MigrationReadiness("Settings_ImapIgnoreSearchDateRange", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ImapCategory()]
        [ReportingLayout("Imap Ignore Search Date Range","Source Platform Migration Settings",577.5f)]
        public bool ImapIgnoreSearchDateRange { get; set; }
        #endregion

        #region OracleCommunications Only Settings

        /// <summary>
        /// This setting shares its reporting order, 576, with ImapAutoMessageIds, and the other
        /// Oracle settings likewise share 577, 178.5, 179 and 577.5 with their IMAP counterparts.
        /// If both ever appear in one report, their relative position depends on how the reporter
        /// breaks ties.
        /// </summary>
        [MigrationReadiness("Settings_ImapAutoMessageIds", "Settings_Prefix_Email")]
        [GlobalSetting]
        [OracleCommunicationsCategory()]
        [ReportingLayout("Oracle Communications Auto MessageIds", "Source Platform Migration Settings", 576)]
        public bool OracleCommunicationsAutoMessageIds { get; set; }

        [MigrationReadiness("Settings_OracleCommunicationsRemovePrefix", "Settings_Prefix_Email")]
        [GlobalSetting]
        [OracleCommunicationsCategory()]
        [ReportingLayout("Oracle Communications Remove Prefix", "Source Platform Migration Settings", 577)]
        public string OracleCommunicationsRemovePrefix { get; set; }

        [MigrationReadiness("Settings_OracleCommunicationsReplacementStrings", "Settings_Prefix_Email")]
        [GlobalSetting()]
        [OracleCommunicationsCategory()]
        [ReportingLayout("Oracle Communications Replacement Strings", "Source Platform Migration Settings", 178.5f)]
        public List<NameValueStringPair> OracleCommunicationsReplacementStrings { get; set; }

        [MigrationReadiness("Settings_OracleCommunicationsSpecialFolderNames", "Settings_Prefix_Email")]
        [GlobalSetting]
        [OracleCommunicationsCategory()]
        [ReportingLayout("Oracle Communications Special Folder Names", "Source Platform Migration Settings", 179)]
        public List<string> OracleCommunicationsSpecialFolderNames { get; set; }

        [MigrationReadiness("Settings_OracleCommunicationsIgnoreSearchDateRange", "Settings_Prefix_Email")]
        [GlobalSetting]
        [OracleCommunicationsCategory()]
        [ReportingLayout("Oracle Communications Ignore Search Date Range", "Source Platform Migration Settings", 577.5f)]
        public bool OracleCommunicationsIgnoreSearchDateRange { get; set; }
        #endregion

        #region
        /// <summary>
        /// The order 135 puts this setting at the top of "Email Options", ahead of the settings
        /// numbered in the 578–583 range.
        /// </summary>
        [MigrationReadiness("Settings_MessageHeadersOnly", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ReportingLayout("Message Headers Only","Email Options",135)]
        public bool MessageHeadersOnly { get; set; }

        /// <summary>
        /// This setting shares order 578 with ExchangeWsCreateUsers, and they are told apart only
        /// by their group, "Email Options" versus "Destination Platform Migration Settings".
        /// </summary>
        [MigrationReadiness("Settings_ArchiveFolderStructure", "Settings_Prefix_Email")]
        [GlobalSetting()]
        [ReportingLayout("Archive Folder Structure","Email Options",578)]
        public bool ArchiveFolderStructure { get; set; }

        [MigrationReadiness("Settings_ArchiveFolderStructureName", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ReportingLayout("Archive Folder Structure Name","Email Options",579)]
        public string ArchiveFolderStructureName { get; set; }

        [MigrationReadiness("Settings_PrivateChatTopLevelFolderName", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ReportingLayout("Private Chat Top Level Folder Name","Email Options",579.5f)]
        public string PrivateChatTopLevelFolderName { get; set; }

        [MigrationReadiness("Settings_LabelModifiedMessages", "Settings_Prefix_Email")]
        [GlobalSetting()]
        [ReportingLayout("Label Modified Messages", "Email Options",580)]
        public bool LabelModifiedMessages { get; set; }

        [GlobalSetting]
        [ReportingLayout("Modified Messages Label", "Email Options",581)]
        public string ModifiedMessagesLabel { get; set; }

        [GlobalSetting]
        [ReportingLayout("Intermediate Mail Storage Location","Email Options",582)]
        public IntermediateMailStorage MailStorage { get; set; }

        [GlobalSetting()]
        [ReportingLayout("Migrate Deleted Items To Litigation Hold","Email Options",583)]
        public bool MigrateDeletedItemsToLitigationHold { get; set; }

        /// <summary>
        /// The orders 5.5, 7 and 8 put the general settings near the top of the report. A
        /// fractional order such as 5.5 fits between existing integer orders.
        /// </summary>
        [MigrationReadiness("Settings_AutoCancelPeriod", "Settings_Prefix_System")]
        [GlobalSetting]
        [ReportingLayout("Auto Cancel Period","General Settings",5.5f)]
        public TimePeriod AutoCancelPeriod { get; set; }

        [GlobalSetting]
        [ReportingLayout("Encrypt Passwords","General Settings",8f)]
        public bool EncryptPasswords { get; set; }

        [MigrationReadiness("Settings_ValidateSSLCertificates", "Settings_Prefix_System")]
        [GlobalSetting]
        [ReportingLayout("Validate SSL Certificates","General Settings",7f)]
        public bool ValidateSSLCertificates { get; set; }
        #endregion

        #region MigrationReadinessAttributes

        [MigrationReadiness("Settings_DocumentsConvertText", "Settings_Prefix_Document_Conversion")]
        [GlobalSetting]
        [GoogleApps()]
        [ReportingLayout("Convert Text", "Destination Platform Migration Settings",214)]
        public bool DocumentsConvertText { get; set; }

        [MigrationReadiness("Settings_DocumentsConvertDrawing", "Settings_Prefix_Document_Conversion")]
        [GlobalSetting]
        [GoogleApps()]
        [ReportingLayout("Convert Drawings", "Destination Platform Migration Settings",217)]
        public bool DocumentsConvertDrawing { get; set; }

        #endregion
    }
}

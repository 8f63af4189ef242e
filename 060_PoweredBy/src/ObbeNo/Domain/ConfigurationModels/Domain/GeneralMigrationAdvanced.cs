/*
 * Holds the advanced migration settings as one flat set of public properties, with no behaviour of
 * its own. Each property carries attribute metadata: localization name and description keys, a
 * section name from SettingsSection, and usually a ConfigurationMap key. A few properties also
 * carry DataAnnotations validation (Range, RegularExpression) or a File attribute. Every value
 * type is nullable and every list or string may be null, so a value that was never set stays
 * distinct from an explicit false, zero or empty value. The properties have no defaults and no
 * order of assignment.
 */
using System;
using System.Collections.Generic;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common.Enums;
using PoweredBy.Domain.Attributes;
using PoweredBy.Localization.Attributes;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Domain.ConfigurationModels.Domain
{
    /// <summary>
    /// Not every property has a ConfigurationMap key; ReplaceDomainAddresses and the
    /// EmailAttachmentsToDrive options are among those without one. MaximumUserThreads has a
    /// ConfigurationMap key but no localization or section attribute. DataAnnotations Range and
    /// RegularExpression treat a null value as valid, so a null setting always passes validation;
    /// RegularExpression also accepts an empty string. RegularExpression must match the whole
    /// string, so proxy.example.com:8080 passes the Address check. Range bounds are inclusive:
    /// CollectCpuUsageInterval accepts 5 and 600 but rejects 4 or 601, and RunHistoryRetentionCount
    /// accepts 0 through 100.
    /// </summary>
    public class GeneralMigrationAdvanced
    {
        /// <summary>
        /// Proxy configuration type setting.
        ///
        /// Declares the <c>ProxySettings</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>DefaultProxy</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ProxyType_Name","Configuration.GeneralMigrationAdvanced_ProxyType_Description")]
        [ConfigurationMap("DefaultProxy")]
        [SettingsSection("ProxySettings")]
        public ProxyType? ProxyType { get; set; }

        /// <summary>
        /// Proxy server address and optional explicit port, for example
        /// <c>proxy.example.com:8080</c>.
        ///
        /// Declares the <c>ProxySettings</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>ProxyAddress</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Address_Name","Configuration.GeneralMigrationAdvanced_Address_Description")]
        [RegularExpression(@"([Hh][Tt][Tt][Pp][Ss]|[Hh][Tt][Tt][Pp])?(\:\/\/)?(?:[a-zA-Z0-9\-\.]+)(?::[0-9]+)")]
        [ConfigurationMap("ProxyAddress")]
        [SettingsSection("ProxySettings")]
        public string Address { get; set; }

        /// <summary>
        /// Proxy username used when the selected proxy type requires
        /// authentication.
        ///
        /// Declares the <c>ProxySettings</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>ProxyUserName</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Username_Name","Configuration.GeneralMigrationAdvanced_Username_Description")]
        [ConfigurationMap("ProxyUserName")]
        [SettingsSection("ProxySettings")]
        public string Username { get; set; }

        /// <summary>
        /// Proxy password matching <see cref="Username"/>.
        ///
        /// Declares the <c>ProxySettings</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>ProxyPassword</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Password_Name","Configuration.GeneralMigrationAdvanced_Password_Description")]
        [ConfigurationMap("ProxyPassword")]
        [SettingsSection("ProxySettings")]
        public string Password { get; set; }

        /// <summary>
        /// Maximum time a paused/stalled user migration may remain idle before
        /// this orchestrator should cancel it.
        ///
        /// Declares the <c>System</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>AutoCancelPeriod</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_AutoCancelPeriod_Name","Configuration.GeneralMigrationAdvanced_AutoCancelPeriod_Description")]
        [ConfigurationMap("AutoCancelPeriod")]
        [SettingsSection("System")]
        public TimePeriod? AutoCancelPeriod { get; set; }

        /// <summary>
        /// Debug detail level for migration worker logs, from basic operational
        /// messages through verbose diagnostics including sensitive data
        /// depending on the selected level.
        ///
        /// Declares the <c>Logging</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as <c>TraceLevel</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_TraceLevel_Name","Configuration.GeneralMigrationAdvanced_TraceLevel_Description")]
        [ConfigurationMap("TraceLevel")]
        [SettingsSection("Logging")]
        public DebugLevel? TraceLevel { get; set; }

        /// <summary>
        /// When true, records underlying Google web requests such as URLs,
        /// payloads, status codes and reasons for support diagnosis.
        ///
        /// Declares the <c>Logging</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>TraceGoogleWebRequests</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_TraceGoogleWebRequests_Name","Configuration.GeneralMigrationAdvanced_TraceGoogleWebRequests_Description")]
        [ConfigurationMap("TraceGoogleWebRequests")]
        [SettingsSection("Logging")]
        public bool? TraceGoogleWebRequests { get; set; }

        /// <summary>
        /// When true, records underlying Microsoft Graph web requests such as
        /// URLs, response codes and basic diagnostic messages for support.
        ///
        /// Declares the <c>Logging</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>TraceMicrosoftGraphWebRequests</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_TraceMicrosoftGraphWebRequests_Name","Configuration.GeneralMigrationAdvanced_TraceMicrosoftGraphWebRequests_Description")]
        [ConfigurationMap("TraceMicrosoftGraphWebRequests")]
        [SettingsSection("Logging")]
        public bool? TraceMicrosoftGraphWebRequests { get; set; }

        /// <summary>
        /// When true, mover workers send their log lines to the central
        /// orchestrator log rather than writing locally only.
        ///
        /// Declares the <c>Logging</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>CentralisedLogging</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Centralised_Logging_Name","Configuration.GeneralMigrationAdvanced_Centralised_Logging_Description")]
        [ConfigurationMap("CentralisedLogging")]
        [SettingsSection("Logging")]
        public bool? CentralisedLogging { get; set; }

        /// <summary>
        /// Maximum number of users that may run this same Configuration at one
        /// time. The orchestrator queues excess user migrations until a slot is
        /// free.
        ///
        /// Declares the <c>System</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>LimitSimultaneousMigrationsForConfig</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_LimitSimultaneousMigrationsForConfig_Name","Configuration.GeneralMigrationAdvanced_LimitSimultaneousMigrationsForConfig_Description")]
        [ConfigurationMap("LimitSimultaneousMigrationsForConfig")]
        [SettingsSection("System")]
        public int? LimitSimultaneousMigrationsForConfig { get; set; }

        /// <summary>
        /// Maximum parallel worker threads for this user.
        ///
        /// Declares the mover Configuration blob key
        /// <c>MaxUserThreads</c>.
        /// </summary>
        [ConfigurationMap("MaxUserThreads")]
        public int? MaximumUserThreads { get; set; }

        /// <summary>
        /// When true, migrations pause while available memory is below
        /// <see cref="MemoryUsageMinimumAvailableMemoryInMBytes"/>. A memory
        /// buffer is required since migrating attachments can take up a lot of
        /// memory, which is not released instantly.
        ///
        /// Declares the <c>System</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>MemoryUsageCheck</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MemoryUsageCheck_Name","Configuration.GeneralMigrationAdvanced_MemoryUsageCheck_Description")]
        [ConfigurationMap("MemoryUsageCheck")]
        [SettingsSection("System")]
        public bool? MemoryUsageCheck { get; set; }

        /// <summary>
        /// Minimum free RAM, in megabytes, that must be left available while
        /// <see cref="MemoryUsageCheck"/> is true.
        ///
        /// Declares the <c>System</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>MemoryUsageMinimumAvailableMemoryInMBytes</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MemoryUsageMinimumAvailableMemoryInMBytes_Name","Configuration.GeneralMigrationAdvanced_MemoryUsageMinimumAvailableMemoryInMBytes_Description")]
        [Range(0, int.MaxValue)]
        [ConfigurationMap("MemoryUsageMinimumAvailableMemoryInMBytes")]
        [SettingsSection("System")]
        public int? MemoryUsageMinimumAvailableMemoryInMBytes { get; set; }

        /// <summary>
        /// When enabled, enforces HTTPS certificate validation for API
        /// calls and fails the migration on certificate errors.
        ///
        /// Declares the <c>System</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>ValidateSSLCertificates</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ValidateSslCertificates_Name","Configuration.GeneralMigrationAdvanced_ValidateSslCertificates_Description")]
        [ConfigurationMap("ValidateSSLCertificates")]
        [SettingsSection("System")]
        public bool? ValidateSslCertificates { get; set; }

        /// <summary>
        /// When enabled, migrate all calendars found in the source mailbox.
        /// Disable to migrate only the primary calendar.
        ///
        /// Declares the <c>CalendarOptions</c> ZenroVoApi section and
        /// maps the value into the mover Configuration blob as
        /// <c>MigrateAllCalendars</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_AllCalendars_Name","Configuration.GeneralMigrationAdvanced_AllCalendars_Description")]
        [ConfigurationMap("MigrateAllCalendars")]
        [SettingsSection("CalendarOptions")]
        public bool? AllCalendars { get; set; }

        /// <summary>
        /// When set, appends this tag to migrated appointment subject lines.
        ///
        /// Declares the <c>CalendarOptions</c> ZenroVoApi section and
        /// maps the value into the mover Configuration blob as
        /// <c>AppointmentSubjectTag</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_AppointmentSubjectTag_Name","Configuration.GeneralMigrationAdvanced_AppointmentSubjectTag_Description")]
        [ConfigurationMap("AppointmentSubjectTag")]
        [SettingsSection("CalendarOptions")]
        public string AppointmentSubjectTag { get; set; }

        /// <summary>
        /// When true, all migrated calendar items carry <see cref="CommonIdPrefixValue"/> before the existing UID.
        ///
        /// Declares the <c>CalendarOptions</c> ZenroVoApi section and
        /// maps the value into the mover Configuration blob as
        /// <c>AppointmentCommonUidPrefix</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_PrefixCommonId_Name","Configuration.GeneralMigrationAdvanced_PrefixCommonId_Description")]
        [ConfigurationMap("AppointmentCommonUidPrefix")]
        [SettingsSection("CalendarOptions")]
        public bool? PrefixCommonId { get; set; }

        /// <summary>
        /// Text to prepend to every calendar event UID to keep migrated
        /// calendar IDs distinct from existing calendars. For example, with
        /// <c>MGRATE-</c>, migrated events show
        /// <c>MGRATE-[GOOGLECALENDARID]</c>, preventing conflicts with
        /// existing content.
        ///
        /// Declares the <c>CalendarOptions</c> ZenroVoApi section and
        /// maps the value into the mover Configuration blob as
        /// <c>AppointmentCommonUidPrefixValue</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_CommonIdPrefixValue_Name","Configuration.GeneralMigrationAdvanced_CommonIdPrefixValue_Description")]
        [ConfigurationMap("AppointmentCommonUidPrefixValue")]
        [SettingsSection("CalendarOptions")]
        public string CommonIdPrefixValue { get; set; }

        /// <summary>
        /// When true, recreates contact groups as address book lists where
        /// migrated contacts keep their group membership.
        ///
        /// Declares the <c>ContactOptions</c> ZenroVoApi section and
        /// maps the value into the mover Configuration blob as
        /// <c>CreateAddressBookGroups</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_AddressBookGroups_Name","Configuration.GeneralMigrationAdvanced_AddressBookGroups_Description")]
        [ConfigurationMap("CreateAddressBookGroups")]
        [SettingsSection("ContactOptions")]
        public bool? AddressBookGroups { get; set; }

        /// <summary>
        /// When address replacements are configured, controls what to do
        /// with addresses that do not match a configured replacement.
        ///
        /// Declares the <c>AddressReplacement</c> ZenroVoApi section and
        /// maps the value into the mover Configuration blob as
        /// <c>NonMatchedAddressReplacementBehaviour</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_NonMatchedAddressReplacement_Name","Configuration.GeneralMigrationAdvanced_NonMatchedAddressReplacement_Description")]
        [ConfigurationMap("NonMatchedAddressReplacementBehaviour")]
        [SettingsSection("AddressReplacement")]
        public NonMatchedAddressReplacementBehaviour? NonMatchedAddressReplacementBehaviour { get; set; }

        /// <summary>
        /// Email address replacement rules used when
        /// <see cref="ReplaceDomainAddresses"/> is enabled.
        ///
        /// Declares the <c>AddressReplacement</c> ZenroVoApi section and
        /// maps the value into the mover Configuration blob as
        /// <c>DomainReplacementsFile</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_AddressReplacements_Name", "Configuration.GeneralMigrationAdvanced_AddressReplacements_Description")]
        [ConfigurationMap("DomainReplacementsFile")]
        [SettingsSection("AddressReplacement")]
        [File("DomainReplacementsFile", SettingsType.ZenroVoApiBasic, "Configuration.GeneralMigrationAdvanced_AddressReplacements_Description_API", false)]
        public string AddressReplacements { get; set; }

        /// <summary>
        /// When true, replaces email addresses in migrated email items.
        ///
        /// Declares the <c>DomainReplacementTypes</c> ZenroVoApi section
        /// and maps the value into the mover Configuration blob as
        /// <c>DomainReplacementEmail</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Email_Name","Configuration.GeneralMigrationAdvanced_Email_Description")]
        [ConfigurationMap("DomainReplacementEmail")]
        [SettingsSection("DomainReplacementTypes")]
        public bool? Email { get; set; }

        /// <summary>
        /// When true, replaces email addresses in migrated appointment items.
        ///
        /// Declares the <c>DomainReplacementTypes</c> ZenroVoApi section
        /// and maps the value into the mover Configuration blob as
        /// <c>DomainReplacementAppointment</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Appointments_Name","Configuration.GeneralMigrationAdvanced_Appointments_Description")]
        [ConfigurationMap("DomainReplacementAppointment")]
        [SettingsSection("DomainReplacementTypes")]
        public bool? Appointments { get; set; }

        /// <summary>
        /// When true, replaces email addresses in migrated contact items.
        ///
        /// Declares the <c>DomainReplacementTypes</c> ZenroVoApi section
        /// and maps the value into the mover Configuration blob as
        /// <c>DomainReplacementContact</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Contacts_Name","Configuration.GeneralMigrationAdvanced_Contacts_Description")]
        [ConfigurationMap("DomainReplacementContact")]
        [SettingsSection("DomainReplacementTypes")]
        public bool? Contacts { get; set; }

        /// <summary>
        /// When true, migrates calendar sharing (ACL) information on
        /// migrated calendars where possible.
        ///
        /// Declares the <c>CalendarOptions</c> ZenroVoApi section and
        /// maps the value into the mover Configuration blob as
        /// <c>MigrateCalendarACLs</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_SharedCalendarInformation_Name","Configuration.GeneralMigrationAdvanced_SharedCalendarInformation_Description")]
        [ConfigurationMap("MigrateCalendarACLs")]
        [SettingsSection("CalendarOptions")]
        public bool? SharedCalendarInformation { get; set; }

        /// <summary>
        /// When true, replaces email addresses in migrated user data.
        ///
        /// Declares the <c>DomainReplacementTypes</c> ZenroVoApi section
        /// and maps the value into the mover Configuration blob as
        /// <c>DomainReplacementUser</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Users_Name","Configuration.GeneralMigrationAdvanced_Users_Description")]
        [ConfigurationMap("DomainReplacementUser")]
        [SettingsSection("DomainReplacementTypes")]
        public bool? Users { get; set; }

        /// <summary>
        /// When true, replaces email addresses in migrated tasks.
        ///
        /// Declares the <c>DomainReplacementTypes</c> ZenroVoApi section
        /// and maps the value into the mover Configuration blob as
        /// <c>DomainReplacementTask</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Tasks_Name","Configuration.GeneralMigrationAdvanced_Tasks_Description")]
        [ConfigurationMap("DomainReplacementTask")]
        [SettingsSection("DomainReplacementTypes")]
        public bool? Tasks { get; set; }

        /// <summary>
        /// When true, replaces email addresses in migrated sites.
        ///
        /// Declares the <c>DomainReplacementTypes</c> ZenroVoApi section
        /// and maps the value into the mover Configuration blob as
        /// <c>DomainReplacementSite</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_Sites_Name","Configuration.GeneralMigrationAdvanced_Sites_Description")]
        [ConfigurationMap("DomainReplacementSite")]
        [SettingsSection("DomainReplacementTypes")]
        public bool? Sites { get; set; }

        /// <summary>
        /// Mailbox folder names to migrate. Only listed folders are processed.
        /// Leave empty to include all allowed folders.
        ///
        /// Declares the <c>EmailOptions</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>IncludedFolders</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_IncludedFolders_Name","Configuration.GeneralMigrationAdvanced_IncludedFolders_Description")]
        [ConfigurationMap("IncludedFolders")]
        [SettingsSection("EmailOptions")]
        public List<string> IncludedFolders { get; set; }

        /// <summary>
        /// Mailbox folder names to skip during migration.
        ///
        /// Declares the <c>EmailOptions</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>ExcludedFolders</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ExcludedFolders_Name","Configuration.GeneralMigrationAdvanced_ExcludedFolders_Description")]
        [ConfigurationMap("ExcludedFolders")]
        [SettingsSection("EmailOptions")]
        public List<string> ExcludedFolders { get; set; }

        /// <summary>
        /// When true, copies message attachments when migrating email.
        ///
        /// Declares the <c>EmailOptions</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>MigrateAttachments</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MigrateAttachments_Name","Configuration.GeneralMigrationAdvanced_MigrateAttachments_Description")]
        [ConfigurationMap("MigrateAttachments")]
        [SettingsSection("EmailOptions")]
        public bool? MigrateAttachments { get; set; }

        /// <summary>
        /// Attachment file extensions to skip while still migrating the parent
        /// messages.
        ///
        /// Declares the <c>EmailOptions</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>ExcludedAttachmentExtensions</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ExcludeAttachmentsExtension_Name","Configuration.GeneralMigrationAdvanced_ExcludeAttachmentsExtension_Description")]
        [ConfigurationMap("ExcludedAttachmentExtensions")]
        [SettingsSection("EmailOptions")]
        public List<string> ExcludeAttachmentsExtension { get; set; }

        /// <summary>
        /// Destination location for migrated email, such as regular mailbox
        /// folders or the litigation hold archive.
        ///
        /// Declares the <c>EmailOptions</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>MigrationFolders</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MigrationFolders_Name","Configuration.GeneralMigrationAdvanced_MigrationFolders_Description")]
        [ConfigurationMap("MigrationFolders")]
        [SettingsSection("EmailOptions")]
        public MigrationFolders? MigrationFolders { get; set; }

        /// <summary>
        /// When true, repair or normalise message data that some mail servers
        /// reject during import.
        ///
        /// Declares the <c>EmailOptions</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>ModifyMessages</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ModifyInvalidMessages_Name","Configuration.GeneralMigrationAdvanced_ModifyInvalidMessages_Description")]
        [ConfigurationMap("ModifyMessages")]
        [SettingsSection("EmailOptions")]
        public bool? ModifyInvalidMessages { get; set; }

        /// <summary>
        /// When true, adds <see cref="ModifiedMessagesLabel"/> to messages
        /// that were modified so they can be found afterward.
        ///
        /// Declares the <c>EmailOptions</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>LabelModifiedMessages</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_LabelModifiedMessages_Name","Configuration.GeneralMigrationAdvanced_LabelModifiedMessages_Description")]
        [ConfigurationMap("LabelModifiedMessages")]
        [SettingsSection("EmailOptions")]
        public bool? LabelModifiedMessages { get; set; }

        /// <summary>
        /// Label stored with messages that needed modification so they can be
        /// reviewed later.
        ///
        /// Declares the <c>EmailOptions</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>ModifiedMessagesLabel</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ModifiedMessagesLabel_Name","Configuration.GeneralMigrationAdvanced_ModifiedMessagesLabel_Description")]
        [ConfigurationMap("ModifiedMessagesLabel")]
        [SettingsSection("EmailOptions")]
        public string ModifiedMessagesLabel { get; set; }

        /// <summary>
        /// Which source mailbox labels to migrate. Blank means all labels;
        /// enter one or more label names to limit which content is migrated.
        ///
        /// Declares the <c>EmailOptions</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>MessageLabels</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MessageLabels_Name","Configuration.GeneralMigrationAdvanced_MessageLabels_Description")]
        [ConfigurationMap("MessageLabels")]
        [SettingsSection("EmailOptions")]
        public string MessageLabels { get; set; }

        /// <summary>
        /// When true, migrates only message headers.
        ///
        /// Declares the <c>EmailOptions</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>MessageHeadersOnly</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MigrateHeadersOnly_Name","Configuration.GeneralMigrationAdvanced_MigrateHeadersOnly_Description")]
        [ConfigurationMap("MessageHeadersOnly")]
        [SettingsSection("EmailOptions")]
        public bool? MigrateHeadersOnly { get; set; }

        /// <summary>
        /// When true, adds a wrapper folder to the archive destination.
        ///
        /// Declares the <c>EmailOptions</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>ArchiveFolderStructure</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ArchiveFolderStructure_Name","Configuration.GeneralMigrationAdvanced_ArchiveFolderStructure_Description")]
        [ConfigurationMap("ArchiveFolderStructure")]
        [SettingsSection("EmailOptions")]
        public bool? ArchiveFolderStructure { get; set; }

        /// <summary>
        /// Name of the wrapper folder used when archive folder structure is
        /// enabled.
        ///
        /// Declares the <c>EmailOptions</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>ArchiveFolderStructureName</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ArchiveFolderStructureName_Name","Configuration.GeneralMigrationAdvanced_ArchiveFolderStructureName_Description")]
        [ConfigurationMap("ArchiveFolderStructureName")]
        [SettingsSection("EmailOptions")]
        public string ArchiveFolderStructureName { get; set; }

        /// <summary>
        /// When true, routes deleted items to the litigation hold archive.
        ///
        /// Declares the <c>EmailOptions</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>MigrateDeletedItemsToLitigationHold</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MigrateDeletedItemsToLitigationHold_Name","Configuration.GeneralMigrationAdvanced_MigrateDeletedItemsToLitigationHold_Description")]
        [ConfigurationMap("MigrateDeletedItemsToLitigationHold")]
        [SettingsSection("EmailOptions")]
        public bool? MigrateDeletedItemsToLitigationHold { get; set; }

        /// <summary>
        /// Top-level folder name for migrated private chat items.
        ///
        /// Declares the <c>EmailOptions</c> ZenroVoApi section and maps
        /// the value into the mover Configuration blob as
        /// <c>PrivateChatTopLevelFolderName</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_PrivateChatTopLevelFolderName_Name","Configuration.GeneralMigrationAdvanced_PrivateChatTopLevelFolderName_Description")]
        [ConfigurationMap("PrivateChatTopLevelFolderName")]
        [SettingsSection("EmailOptions")]
        public string PrivateChatTopLevelFolderName { get; set; }

        /// <summary>
        /// Delay between processing items, in milliseconds.
        ///
        /// Declares the <c>System</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>ItemExportDelay</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ItemExportDelay_Name","Configuration.GeneralMigrationAdvanced_ItemExportDelay_Description")]
        [Range(0, int.MaxValue)]
        [ConfigurationMap("ItemExportDelay")]
        [SettingsSection("System")]
        public int? ItemExportDelay { get; set; }

        /// <summary>
        /// When true Successfully migrated item will be recorded in the item
        /// results
        ///
        /// Declares the <c>Reports</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>RecordAllResults</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_RecordSuccesses_Name","Configuration.GeneralMigrationAdvanced_RecordSuccesses_Description")]
        [ConfigurationMap("RecordAllResults")]
        [SettingsSection("Reports")]
        public bool? RecordSuccesses { get; set; }

        /// <summary>
        /// Error reasons and the replacement text to use for them in reports.
        ///
        /// Declares the <c>Reports</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>ResultReplacements</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ErrorReasonModifications_Name","Configuration.GeneralMigrationAdvanced_ErrorReasonModifications_Description")]
        [ConfigurationMap("ResultReplacements")]
        [SettingsSection("Reports")]
        public List<NameValueStringPair> ErrorReasonModifications { get; set; }

        /// <summary>
        /// When true, report on whether documents have been migrated
        /// with their unique source and destination ids.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_RecordDocumentMappings_Name","Configuration.GeneralMigrationAdvanced_RecordDocumentMappings_Description")]
        [ConfigurationMap("RecordDocumentIds")]
        [SettingsSection("Reports")]
        public bool? RecordDocumentMappings { get; set; }

        /// <summary>
        /// When true, includes the source and destination document ID
        /// mappings in the report.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_IncludeDocumentMappingsInReport_Name","Configuration.GeneralMigrationAdvanced_IncludeDocumentMappingsInReport_Description")]
        [ConfigurationMap("IncludeDocumentMappingsInReport")]
        [SettingsSection("Reports")]
        public bool? IncludeDocumentMappingsInReport { get; set; }

        /// <summary>
        /// Path to an image file used as the report logo instead of the default.
        ///
        /// Declares the <c>Reports</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>CustomImagePath</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ImagePath_Name","Configuration.GeneralMigrationAdvanced_ImagePath_Description")]
        [ConfigurationMap("CustomImagePath")]
        [SettingsSection("Reports")]
        [File("CustomImagePath", SettingsType.ZenroVoApiBasic, "Configuration.GeneralMigrationAdvanced_ImagePath_Description_API", false)]
        public string ImagePath { get; set; }

        /// <summary>
        /// Custom title used for migration reports.
        ///
        /// Declares the <c>Reports</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>CustomReportTitle</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ReportTitle_Name","Configuration.GeneralMigrationAdvanced_ReportTitle_Description")]
        [ConfigurationMap("CustomReportTitle")]
        [SettingsSection("Reports")]
        public string ReportTitle { get; set; }

        /// <summary>
        /// When true, a migration report is produced.
        ///
        /// Declares the <c>Reports</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>ProduceReports</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_CreateMigrationReport_Name","Configuration.GeneralMigrationAdvanced_CreateMigrationReport_Description")]
        [ConfigurationMap("ProduceReports")]
        [SettingsSection("Reports")]
        public bool? CreateMigrationReport { get; set; }

        /// <summary>
        /// When true, replaces source domain addresses with the configured
        /// domain replacement before writing migrated addresses to the
        /// destination.
        ///
        /// Declares the <c>AddressReplacement</c> ZenroVoApi section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ReplaceDomainAddresses_Name","Configuration.GeneralMigrationAdvanced_ReplaceDomainAddresses_Description")]
        [SettingsSection("AddressReplacement")]
        public bool? ReplaceDomainAddresses { get; set; }

        /// <summary>
        /// When true, domain replacements are taken only from the replacements
        /// CSV file.
        ///
        /// Declares the <c>AddressReplacement</c> ZenroVoApi section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DomainReplacementsFromCsvOnly_Name","Configuration.GeneralMigrationAdvanced_DomainReplacementsFromCsvOnly_Description")]
        [SettingsSection("AddressReplacement")]
        public bool? DomainReplacementsFromCsvOnly { get; set; }

        /// <summary>
        /// Controls how documents attached to email are migrated.
        ///
        /// Declares the <c>EmailAttachmentsToDrive</c> ZenroVoApi
        /// section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsMigrationType_Name","Configuration.GeneralMigrationAdvanced_DocumentsMigrationType_Description")]
        [SettingsSection("EmailAttachmentsToDrive")]
        public DocumentMigrationType? DocumentsMigrationType { get; set; }

        /// <summary>
        /// Method to use when replacing the email attachment with a link to the
        /// migrated document.
        ///
        /// Declares the <c>EmailAttachmentsToDrive</c> ZenroVoApi section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentEmailSharingType_Name","Configuration.GeneralMigrationAdvanced_DocumentEmailSharingType_Description")]
        [SettingsSection("EmailAttachmentsToDrive")]
        public DocumentEmailSharingType? DocumentEmailSharingType { get; set; }

        /// <summary>
        /// File extensions of email attachments to process when migrating
        /// attachments to drive.
        ///
        /// Declares the <c>EmailAttachmentsToDrive</c> ZenroVoApi
        /// section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsEmailExtensions_Name","Configuration.GeneralMigrationAdvanced_DocumentsEmailExtensions_Description")]
        [SettingsSection("EmailAttachmentsToDrive")]
        public List<string> DocumentsEmailExtensions { get; set; }

        /// <summary>
        /// When true, messages whose attachments are migrated to drive are
        /// modified.
        ///
        /// Declares the <c>EmailAttachmentsToDrive</c> ZenroVoApi
        /// section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsModifyMessages_Name","Configuration.GeneralMigrationAdvanced_DocumentsModifyMessages_Description")]
        [SettingsSection("EmailAttachmentsToDrive")]
        public bool? DocumentsModifyMessages { get; set; }

        /// <summary>
        /// When true, attachments migrated to drive are dropped from the
        /// message.
        ///
        /// Declares the <c>EmailAttachmentsToDrive</c> ZenroVoApi
        /// section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsDropAttachments_Name","Configuration.GeneralMigrationAdvanced_DocumentsDropAttachments_Description")]
        [SettingsSection("EmailAttachmentsToDrive")]
        public bool? DocumentsDropAttachments { get; set; }

        /// <summary>
        /// Attachment size above which email attachments are migrated to
        /// drive.
        ///
        /// Declares the <c>EmailAttachmentsToDrive</c> ZenroVoApi
        /// section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsAttachmentsOverSize_Name","Configuration.GeneralMigrationAdvanced_DocumentsAttachmentsOverSize_Description")]
        [SettingsSection("EmailAttachmentsToDrive")]
        public int? DocumentsAttachmentsOverSize { get; set; }

        /// <summary>
        /// Drive folder into which oversized attachments are moved,
        /// e.g. [MyDocuments/MigratedAttachments].
        ///
        /// Declares the <c>EmailAttachmentsToDrive</c> ZenroVoApi
        /// section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_OversizedAttachmentsFolder_Name","Configuration.GeneralMigrationAdvanced_OversizedAttachmentsFolder_Description")]
        [SettingsSection("EmailAttachmentsToDrive")]
        public string OversizedAttachmentsFolder { get; set; }

        /// <summary>
        /// When true and a message is oversized, all of its attachments are
        /// migrated to drive.
        ///
        /// Declares the <c>EmailAttachmentsToDrive</c> ZenroVoApi
        /// section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsStripAllWhenOversized_Name","Configuration.GeneralMigrationAdvanced_DocumentsStripAllWhenOversized_Description")]
        [SettingsSection("EmailAttachmentsToDrive")]
        public bool? DocumentsStripAllWhenOversized { get; set; }

        /// <summary>
        /// Maximum parallel worker threads for document migration.
        ///
        /// Declares the <c>System</c> ZenroVoApi section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DriveThreadCount_Name","Configuration.GeneralMigrationAdvanced_DriveThreadCount_Description")]
        [SettingsSection("System")]
        public int? DocumentsThreadCount { get; set; }

        /// <summary>
        /// Allows parallel runs to claim various groups of migrations.
        /// If enabled, this locking mechanism will group the migrations by specific key including:
        /// ---Config, which is to start blocking by config (level of difficulty: low)
        /// ---Source/Target which is by source(i.e Google)/target(i.e O365)-combo (level of difficulty: medium) 
        /// ---Routes, which is the most strict level-- by source(i.e Google)/target(i.e O365)/ServiceAccount/HostingCompany which batch all configs and only
        /// allow one user migration per route(level of difficulty: hard)
        ///
        /// Declares the <c>System</c> ZenroVoApi section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DistributedLockType_Name","Configuration.GeneralMigrationAdvanced_DistributedLockType_Description")]
        [SettingsSection("System")]
        public DistributedLockType? DistributedLockType { get; set; }

        /// <summary>
        /// Automatically restart any users that stop in the middle of a run for
        /// some reason.
        ///
        /// Declares the <c>System</c> ZenroVoApi section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_AutoRestartCrashedUsers_Name","Configuration.GeneralMigrationAdvanced_AutoRestartCrashedUsers_Description")]
        [SettingsSection("System")]
        public bool? AutoRestartCrashedUsers { get; set; }

        /// <summary>
        /// When true, writes CSV reports while migrations are still running,
        /// in addition to the normal end-of-run reports.
        ///
        /// Declares the <c>Reports</c> ZenroVoApi section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ProduceInProgressCsvReports_Name","Configuration.GeneralMigrationAdvanced_ProduceInProgressCsvReports_Description")]
        [SettingsSection("Reports")]
        public bool? ProduceInProgressCsvReports { get; set; }

        /// <summary>
        /// File extensions to include when migrating documents from folders.
        /// Please provide the extensions or MIME types you want to include in the migration.
        /// For example: pdf, .docx, .png, image/png, application/pdf.
        /// Leave this list empty to migrate all file types.
        ///
        /// Declares the <c>DocumentOptions</c> ZenroVoApi section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensions_Name","Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensions_Description")]
        [SettingsSection("DocumentOptions")]
        public List<string> DocumentsFolderExtensions { get; set; }

        /// <summary>
        /// File extensions to exclude when migrating documents from folders.
        /// Please provide the extensions or MIME types you want to exclude from the migration.
        /// For example: pdf, .docx, .png, image/png, application/pdf.
        /// Leave this list empty to exclude no file types.
        ///
        /// Declares the <c>DocumentOptions</c> ZenroVoApi section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensionsExclude_Name","Configuration.GeneralMigrationAdvanced_DocumentsFolderExtensionsExclude_Description")]
        [SettingsSection("DocumentOptions")]
        public List<string> DocumentsFolderExtensionsExclude { get; set; }

        /// <summary>
        /// Regex patterns to include when migrating documents from folders. Other files will be skipped.
        /// Please use .NET regex patterns.
        /// For example: Invoice_\d{4}\.pdf, .*2024.*, .*\.docx.
        /// Leave this list empty to migrate documents regardless of name.
        ///
        /// Declares the <c>DocumentOptions</c> ZenroVoApi section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentNameIncludePatterns_Name","Configuration.GeneralMigrationAdvanced_DocumentNameIncludePatterns_Description")]
        [SettingsSection("DocumentOptions")]
        public List<string> DocumentNameIncludePatterns { get; set; }

        /// <summary>
        /// Regex patterns to exclude when migrating documents from folders. Those files will be skipped.
        /// Please use .NET regex patterns.
        /// For example: Invoice_\d{4}\.pdf, .*2024.*, .*\.docx.
        /// Leave this list empty to migrate documents regardless of name.
        ///
        /// Declares the <c>DocumentOptions</c> ZenroVoApi section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentNameExcludePatterns_Name","Configuration.GeneralMigrationAdvanced_DocumentNameExcludePatterns_Description")]
        [SettingsSection("DocumentOptions")]
        public List<string> DocumentNameExcludePatterns { get; set; }

        /// <summary>
        /// Enable delta synchronization for drive migrations, so that
        /// subsequent migrations only migrate new or modified files.
        ///
        /// Declares the <c>DocumentOptions</c> ZenroVoApi section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsEnableDeltaDriveMigration_Name","Configuration.GeneralMigrationAdvanced_DocumentsEnableDeltaDriveMigration_Description")]
        [SettingsSection("DocumentOptions")]
        public bool? DocumentsEnableDeltaDriveMigration { get; set; }

        /// <summary>
        /// Threshold controlling forced re-migration of documents.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentsForceRemigrationOver_Name","Configuration.GeneralMigrationAdvanced_DocumentsForceRemigrationOver_Description")]
        [SettingsSection("DocumentOptions")]
        public long? DocumentsForceRemigrationOver { get; set; }

        /// <summary>
        /// Optional top-level SharePoint or OneDrive subfolder for imported documents.
        /// </summary>
        [LocalizationAttribute("Configuration.Import_SharePoint_Top_Level_Folder","Configuration.Import_SharePoint_Top_Level_Folder_Desc")]
        [ConfigurationMap("SharePointTopLevelFolder")]
        [SettingsSection("DocumentOptions")]
        public string SharePointTopLevelFolder { get; set; }

        /// <summary>
        /// Date field used when filtering documents.
        ///
        /// Declares the <c>DocumentOptions</c> ZenroVoApi section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_DocumentFilterDate_Name","Configuration.GeneralMigrationAdvanced_DocumentFilterDate_Description")]
        [SettingsSection("DocumentOptions")]
        public DocumentFilterDateType? DocumentFilterDate { get; set; }

        /// <summary>
        /// Migration history metrics interval in seconds. Controls how often migration snapshots are captured for graphing.
        ///
        /// Declares the <c>System</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>MigrationHistoryInterval</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MigrationHistoryInterval_Name","Configuration.GeneralMigrationAdvanced_MigrationHistoryInterval_Description")]
        [ConfigurationMap("MigrationHistoryInterval")]
        [SettingsSection("System")]
        public int? MigrationHistoryInterval { get; set; }

        /// <summary>
        /// Migration performance stats interval in seconds. Controls how often performance statistics are collected for trending analysis.
        ///
        /// Declares the <c>System</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>MigrationPerformanceStatsInterval</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_MigrationPerformanceStatsInterval_Name","Configuration.GeneralMigrationAdvanced_MigrationPerformanceStatsInterval_Description")]
        [ConfigurationMap("MigrationPerformanceStatsInterval")]
        [SettingsSection("System")]
        public int? MigrationPerformanceStatsInterval { get; set; }

        /// <summary>
        /// Allow multiple source types to be mapped to one destination.
        ///
        /// Declares the <c>System</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>IsMultipleSourceAllowed</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_IsMultipleSourceAllowed_Name","Configuration.GeneralMigrationAdvanced_IsMultipleSourceAllowed_Description")]
        [ConfigurationMap("IsMultipleSourceAllowed")]
        [SettingsSection("System")]
        public bool? IsMultipleSourceAllowed { get; set; }

        /// <summary>
        /// When true, sends calendar sharing notifications to grantees when calendar sharing is migrated.
        ///
        /// Declares the <c>CalendarOptions</c> ZenroVoApi section and
        /// maps the value into the mover Configuration blob as
        /// <c>SendCalendarSharingNotifications</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_SendCalendarSharingNotifications_Name","Configuration.GeneralMigrationAdvanced_SendCalendarSharingNotifications_Description")]
        [ConfigurationMap("SendCalendarSharingNotifications")]
        [SettingsSection("CalendarOptions")]
        public bool? SendCalendarSharingNotifications { get; set; }

        /// <summary>
        /// Email header regex list; items whose headers match are excluded.
        ///
        /// Declares the <c>EmailOptions</c> ZenroVoApi section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ExcludeEmailHeaderRegex_Name","Configuration.GeneralMigrationAdvanced_ExcludeEmailHeaderRegex_Description")]
        [SettingsSection("EmailOptions")]
        public List<NameValueStringPair> ExcludeEmailHeaderRegex { get; set; }

        /// <summary>
        /// Cache users and groups for migrations to reduce repeated API lookups during user and group migrations.
        ///
        /// Declares the <c>System</c> ZenroVoApi section.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_CacheUsersGroups_Name","Configuration.GeneralMigrationAdvanced_CacheUsersGroups_Description")]
        [SettingsSection("System")]
        public bool? CacheUsersAndGroups { get; set; }

        /// <summary>
        /// Run job types such as mail, calendar, etc in parallel if there is no dependency.
        ///
        /// Declares the <c>System</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>ParallelTypesMigration</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_ParallelMigrationType_Name","Configuration.GeneralMigrationAdvanced_ParallelMigrationType_Description")]
        [ConfigurationMap("ParallelTypesMigration")]
        [SettingsSection("System")]
        public bool? ParallelTypesMigration { get; set; }

        /// <summary>
        /// Enable or disable CPU usage metrics collection for migration performance monitoring. 
        /// When disabled, the CPU usage interval setting has no effect.
        ///
        /// Declares the <c>System</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>EnableCpuUsageMetrics</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_EnableCpuUsageMetrics_Name","Configuration.GeneralMigrationAdvanced_EnableCpuUsageMetrics_Description")]
        [ConfigurationMap("EnableCpuUsageMetrics")]
        [SettingsSection("System")]
        public bool? EnableCpuUsageMetrics { get; set; }

        /// <summary>
        /// Interval in seconds for collecting CPU usage metrics during migration performance tracking,
        /// between 5 and 600. Only applies when CPU metrics are enabled.
        ///
        /// Declares the <c>System</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>CollectCpuUsageInterval</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_CollectCpuUsageInterval_Name","Configuration.GeneralMigrationAdvanced_CollectCpuUsageInterval_Description")]
        [Range(5, 600)]
        [ConfigurationMap("CollectCpuUsageInterval")]
        [SettingsSection("System")]
        public int? CollectCpuUsageInterval { get; set; }

        /// <summary>
        /// Number of run history entries to retain during cleanup, between 0 and 100.
        ///
        /// Declares the <c>System</c> ZenroVoApi section and maps the
        /// value into the mover Configuration blob as
        /// <c>RunHistoryRetentionCount</c>.
        /// </summary>
        [LocalizationAttribute("Configuration.GeneralMigrationAdvanced_RunHistoryRetentionCount_Name","Configuration.GeneralMigrationAdvanced_RunHistoryRetentionCount_Description")]
        [Range(0, 100)]
        [ConfigurationMap("RunHistoryRetentionCount")]
        [SettingsSection("System")]
        public int? RunHistoryRetentionCount { get; set; }

    } //end of class
}

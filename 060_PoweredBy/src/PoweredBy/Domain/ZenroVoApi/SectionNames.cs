/*
 * Holds string constants, grouped in one nested static class per platform plus a General group.
 * Many values repeat across groups, for example "AccountDetails" in seven of them, so a string
 * alone does not tell which group it came from. Because these are const fields, C# copies their
 * values into each referencing assembly at compile time. A changed value reaches such assemblies
 * only after they are rebuilt.
 */
namespace PoweredBy.Domain.ZenroVoApi
{
	public static class SectionNames
	{
		/// <summary>
		/// The options constant is the bare string "Options", the same value as
		/// AzureStorage.OPTIONS and GoogleTakeout.TAKEOUT_OPTIONS.
		/// </summary>
		public static class AmazonStorage
		{
			public const string ACCOUNT_DETAILS = "AccountDetails";
			public const string AMAZON_STORAGE_DETAILS = "AmazonStorageDetails";
			public const string AMAZON_OPTIONS = "Options";
			/// <summary>
			/// Same values as the decryption and encryption constants in GoogleStorage, though
			/// named differently there.
			/// </summary>
			public const string AMAZON_DECRYPTION_OPTIONS = "DecryptionOptions";
			public const string AMAZON_ENCRYPTION_OPTIONS = "EncryptionOptions";
		}

		/// <summary>
		/// Key vault and customer supplied key each have a decryption and an encryption value. Only
		/// the encryption pair's strings end in "Options".
		/// </summary>
		public static class AzureStorage
		{
			public const string ACCOUNT_DETAILS = "AccountDetails";
			public const string AZURE_STORAGE_DETAILS = "AzureStorageDetails";
			public const string OPTIONS = "Options";
            /// <summary>
            /// The value is "Document", not the "DocumentOptions" that DOCUMENT_OPTIONS holds in
            /// other groups, so the two are not interchangeable.
            /// </summary>
            public const string DOCUMENT_OPTIONS = "Document";
			public const string STORAGE_OPTIONS = "StorageOptions";
			public const string AZURE_KEY_VAULT_DECRYPTION_OPTIONS = "AzureKeyVaultDecryption";
			public const string CUSTOMER_SUPPLIED_KEY_DECRYPTION_OPTIONS = "CustomerSuppliedKeyDecryption";
			public const string AZURE_KEY_VAULT_ENCRYPTION_OPTIONS = "AzureKeyVaultEncryptionOptions";
			public const string CUSTOMER_SUPPLIED_KEY_ENCRYPTION_OPTIONS = "CustomerSuppliedKeyEncryptionOptions";
		}

		/// <summary>
		/// Box and Dropbox share these three strings but are separate classes, so callers reach the
		/// constant through the platform they handle.
		/// </summary>
		public static class Box
		{
			public const string ACCOUNT_DETAILS = "AccountDetails";
			public const string TRANSFER_SETTINGS = "TransferSettings";
			public const string DOCUMENT_SETTINGS = "DocumentSettings";
		}

		/// <summary>
		/// The same first three values as Box, plus DropboxSettings and Notifications.
		/// </summary>
		public static class Dropbox
		{
			public const string ACCOUNT_DETAILS = "AccountDetails";
			public const string TRANSFER_SETTINGS = "TransferSettings";
			public const string DOCUMENT_SETTINGS = "DocumentSettings";
			public const string DROPBOX_SETTINGS = "DropboxSettings";
			public const string NOTIFICATIONS = "Notifications";
		}

		/// <summary>
		/// Only option values, one each for appointments, contacts, documents, email and tasks,
		/// with no account details constant.
		/// </summary>
		public static class DummyPlatform
		{
			public const string APPOINTMENT_OPTIONS = "AppointmentOptions";
			public const string CONTACT_OPTIONS = "ContactOptions";
			public const string DOCUMENT_OPTIONS = "DocumentOptions";
			public const string EMAIL_OPTIONS = "EmailOptions";
			public const string TASK_OPTIONS = "TaskOptions";
		}

		/// <summary>
		/// DOCUMENT_OPTIONS here shares its value with the same-named constant in General, Google
		/// and DummyPlatform.
		/// </summary>
		public static class FileSystem
		{
			public const string DOCUMENT_OPTIONS = "DocumentOptions";
			public const string ACTIVE_DIRECTORY_OPTIONS = "ActiveDirectoryOptions";
		}

		/// <summary>
		/// Shares several values with platform groups: DocumentOptions, ContactOptions,
		/// EmailOptions and CalendarOptions each appear in at least one other class.
		/// </summary>
		public static class General
		{
			public const string DOMAIN_NAMES = "DomainNames";
			public const string EMAIL_DATES = "EmailDates";
			public const string APPOINTMENTMENT_TASK_DATES = "AppointmentTaskDates";
			public const string FILE_DATES = "FileDates";
			public const string EMAIL_OPTIONS = "EmailOptions";
			public const string CALENDAR_OPTIONS = "CalendarOptions";
			public const string EMAIL_ATTACHMENTS_TO_DRIVE = "EmailAttachmentsToDrive";
			public const string SYSTEM = "System";
			public const string LOGGING = "Logging";
			public const string DOMAIN_REPLACEMENT_TYPES = "DomainReplacementTypes";
			public const string PROXY_SETTINGS = "ProxySettings";
			public const string ADDRESS_REPLACEMENT = "AddressReplacement";
			public const string REPORT_CUSTOMISATION = "ReportCustomisation";
			public const string REPORTS = "Reports";
			public const string DOCUMENT_OPTIONS = "DocumentOptions";
			public const string CONTACT_OPTIONS = "ContactOptions";
			/// <summary>
			/// The value is "ChatMessageDates", with Message singular, unlike the constant name.
			/// </summary>
			public const string CHAT_MESSAGES_DATES = "ChatMessageDates";
		}

		/// <summary>
		/// Google-specific sections, ranging from the two credential-related details values to
		/// scope and shared drive options.
		/// </summary>
		public static class Google
		{
			public const string ACCOUNT_DETAILS = "AccountDetails";
			public const string SERVICE_ACCOUNT_DETAILS = "ServiceAccountDetails";
			public const string DOCUMENT_OPTIONS = "DocumentOptions";
			public const string DOCUMENT_OPTIONS_FILE_AND_ATTACHMENTS = "DocumentOptionsFileAndAttachments";
			public const string OTHER_OPTIONS = "OtherOptions";
			public const string APPOINTMENT_OPTIONS = "AppointmentOptions";
			public const string CHAT_OPTIONS = "ChatOptions";
			public const string EMAIL_OPTIONS = "EmailOptions";
			public const string MIGRATION_OPTIONS = "MigrationOptions";
			public const string TRANSFER_SETTINGS = "TransferSettings";
			public const string CALENDAR_OPTIONS = "CalendarOptions";
			public const string PERFORMANCE_OPTIONS = "PerformanceOptions";
			public const string USER_OPTIONS = "UserOptions";
			/// <summary>
			/// The value is plural, "ContactsOptions", unlike "ContactOptions" in General,
			/// DummyPlatform, HostedExchange, Office and Zimbra.
			/// </summary>
			public const string CONTACTS_OPTIONS = "ContactsOptions";
			public const string LABEL_OPTIONS = "LabelOptions";
			public const string SHARED_DRIVE_OPTIONS = "SharedDriveOptions";
			public const string SCOPES_OPTIONS = "ScopesOptions";
		}

		/// <summary>
		/// Decryption and encryption values match AmazonStorage's, so the two storage groups differ
		/// only in their details and options strings.
		/// </summary>
		public static class GoogleStorage
		{
			public const string ACCOUNT_DETAILS = "AccountDetails";
			public const string GOOGLE_CLOUD_STORAGE_DETAILS = "GoogleCloudStorageDetails";
			public const string GOOGLE_CLOUD_STORAGE_OPTIONS = "GoogleCloudStorageOptions";
			public const string DECRYPTION_OPTIONS = "DecryptionOptions";
			public const string ENCRYPTION_OPTIONS = "EncryptionOptions";
		}

		/// <summary>
		/// TAKEOUT_OPTIONS is the bare string "Options", matching AmazonStorage and AzureStorage.
		/// </summary>
		public static class GoogleTakeout
		{
			public const string TAKEOUT_PREFIX = "TakeoutPrefix";
			public const string DOMAIN_NAME = "DomainName";
			public const string TAKEOUT_OPTIONS = "Options";
		}

		/// <summary>
		/// MailArchiveOptions and MessageOptions here have the same values as the two constants in
		/// MailArchive.
		/// </summary>
		public static class GoogleVault
		{
			public const string VAULT_OPTIONS = "VaultOptions";
			public const string MAIL_ARCHIVE_OPTIONS = "MailArchiveOptions";
			public const string MESSAGE_OPTIONS = "MessageOptions";
			public const string CHAT_OPTIONS = "ChatOptions";
		}

		/// <summary>
		/// Uses the "Settings" suffix throughout; AccountArchiveSettings, AppointmentSettings,
		/// ContactSettings, MessageSettings and OtherSettings recur in LotusNotes.
		/// </summary>
		public static class GroupWise
		{
			public const string SERVER_DETAILS = "ServerDetails";
			public const string TRUSTED_APPLICATION = "TrustedApplication";
			public const string ACCOUNT_ARCHIVE_SETTINGS = "AccountArchiveSettings";
			public const string APPOINTMENT_SETTINGS = "AppointmentSettings";
			public const string MESSAGE_SETTINGS = "MessageSettings";
			public const string CONTACT_SETTINGS = "ContactSettings";
			public const string OTHER_SETTINGS = "OtherSettings";
			public const string LEGACY_SETTINGS = "LegacySettings";
		}

		/// <summary>
		/// Holds the provider value next to account details and contact options.
		/// </summary>
		public static class HostedExchange
		{
			public const string HOSTED_EXCHANGE_PROVIDER = "HostedExchangeProvider";
			public const string ACCOUNT_DETAILS = "AccountDetails";
			public const string CONTACT_OPTIONS = "ContactOptions";
		}


		/// <summary>
		/// ServerDetails here also appears in GroupWise, LotusNotes and Zimbra; MessageOptions
		/// appears in GoogleVault and MailArchive.
		/// </summary>
		public static class Imap
		{
			public const string SERVER_DETAILS = "ServerDetails";
			public const string MESSAGE_OPTIONS = "MessageOptions";
			public const string TEST_DETAILS = "TestDetails";
			public const string TIMEOUT_OPTIONS = "TimeoutOptions";
		}

		/// <summary>
		/// Mostly "Settings" values, shared in part with GroupWise, plus database detail and form
		/// type values.
		/// </summary>
		public static class LotusNotes
		{
			public const string SERVER_DETAILS = "ServerDetails";
			public const string CLIENT_AUTHORIZATION_SETTINGS = "ClientAuthorizationSettings";
			public const string WINDOWS_AUTHORIZATION_SETTINGS = "WindowsAuthorizationSettings";
			public const string CONTACT_SETTINGS = "ContactSettings";
			public const string FORM_TYPES = "FormTypes";
			public const string MESSAGE_SETTINGS = "MessageSettings";
			public const string USER_DATABASE_DETAILS = "UserDatabaseDetails";
			public const string APPOINTMENT_SETTINGS = "AppointmentSettings";
			public const string RESOURCE_DATABASE_DETAILS = "ResourceDatabaseDetails";
			public const string ACCOUNT_ARCHIVE_SETTINGS = "AccountArchiveSettings";
			public const string SYSTEM_SETTINGS = "SystemSettings";
			public const string OTHER_SETTINGS = "OtherSettings";
		}

		/// <summary>
		/// Same values as the matching GoogleVault constants.
		/// </summary>
		public static class MailArchive
		{
			public const string MAIL_ARCHIVE_OPTIONS = "MailArchiveOptions";
			public const string MESSAGE_OPTIONS = "MessageOptions";
		}

		public static class Office
		{
			public const string PLAN_DETAILS = "PlanDetails";
			public const string ACCOUNT_DETAILS = "AccountDetails";
			public const string ONE_DRIVE_BUSINESS_SHAREPOINT = "OneDriveBusinessSharePoint";
			public const string TRANSFER_SETTINGS = "TransferSettings";
			public const string CALENDAR_OPTIONS = "CalendarOptions";
			/// <summary>
			/// The value is "Archive2Anywhere", while PstArchive.ARCHIVE_ANYWHERE holds
			/// "Archive2AnywhereOptions"; the constants share a name but not a value.
			/// </summary>
			public const string ARCHIVE_ANYWHERE = "Archive2Anywhere";
			public const string MAPI_PROPERTIES_OPTIONS = "MapiPropertiesOptions";
			public const string CALENDAR_TIMEZONE = "CalendarTimezone";
			public const string PUBLIC_FOLDER_OPTIONS = "PublicFolderOptions";
			/// <summary>
			/// Despite the constant name, the value is just "Version".
			/// </summary>
			public const string EXCHANGE_VERSION = "Version";
			public const string CONTACT_OPTIONS = "ContactOptions";
			/// <summary>
			/// The value is "Office365Groups", not the constant's name.
			/// </summary>
			public const string OFFICE_GROUPS = "Office365Groups";
			public const string CALENDAR_APPOINTMENTS = "CalendarAppointments";
			public const string EMAIL_OPTIONS = "EmailOptions";
			public const string USER_OPTIONS = "UserOptions";
		}

		public static class PstArchive
		{
			/// <summary>
			/// The value starts with upper-case "PST", so a case-sensitive comparison must use this
			/// exact casing.
			/// </summary>
			public const string PST_ARCHIVE_OPTIONS = "PSTArchiveOptions";
			public const string ARCHIVE_ANYWHERE = "Archive2AnywhereOptions";
			public const string MAPI_PROPERTIES_OPTIONS = "MapiPropertiesOptions";
		}

		public static class SharePoint
		{
			/// <summary>
			/// The value is "SharePointVersion", not "Version" as Office.EXCHANGE_VERSION holds.
			/// </summary>
			public const string VERSION = "SharePointVersion";
			public const string ACCOUNT = "Account";
			public const string SHARE_POINT = "SharePoint";
			public const string DOCUMENT_OPTIONS = "DocumentOptions";
			public const string TRANSFER_SETTINGS = "TransferSettings";
		}

		/// <summary>
		/// ContactOptions, EmailOptions and CalendarOptions here carry the same values as the
		/// constants of those names in General.
		/// </summary>
		public static class Zimbra
		{
			public const string SERVER_DETAILS = "ServerDetails";
			public const string ADMIN_SETTINGS = "AdminSettings";
			public const string DOMAIN_SETTINGS = "DomainSettings";
			public const string CONTACT_OPTIONS = "ContactOptions";
			public const string EMAIL_OPTIONS = "EmailOptions";
			public const string CALENDAR_OPTIONS = "CalendarOptions";
			public const string TASK_OPTIONS = "TaskOptions";
			public const string OTHER_OPTIONS = "OtherOptions";
		}
	}
}

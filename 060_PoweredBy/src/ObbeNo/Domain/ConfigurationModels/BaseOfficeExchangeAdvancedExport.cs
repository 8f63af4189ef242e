/*
 * Carries export-side settings for Exchange Web Services, PowerShell, SharePoint and Microsoft
 * Graph as plain read/write properties with no logic of their own. Most properties carry a
 * ConfigurationMap attribute naming a key that ends in Export, while a block of option properties
 * carries none. There are no initializers, so value types start at their defaults and strings,
 * lists and other references start at null.
 */
using PoweredBy.Domain.Attributes;
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;

namespace PoweredBy.Domain.ConfigurationModels
{

    /// <summary>
    /// Abstract and made only of auto-properties, so it cannot be created directly and no range or
    /// consistency check happens here.
    /// </summary>
    public abstract class BaseOfficeExchangeAdvancedExport
    {
        /// <summary>
        /// The attribute argument is a literal string, so renaming the property keeps its key, and
        /// the key text must be edited on its own to change the pairing.
        /// </summary>
        [ConfigurationMap("ExchangeWsRetryCountExport")]
        public int RetryCount { get; set; }
        [ConfigurationMap("Exchange2007WsExportTimeZone")]
        public string ExportTimeZone { get; set; }
        [ConfigurationMap("PowershellGetUserInitScript")]
        public string PowershellGetUserInitScript { get; set; }
        [ConfigurationMap("ExchangeWsTimeoutExport")]
        public int Timeout { get; set; }
        /// <summary>
        /// Typed long, unlike the int Timeout, so it can hold values past the int range.
        /// </summary>
        [ConfigurationMap("ExchangeWsMaxWaitTimeExport")]
        public long ExchangeWsMaxWaitTime { get; set; }
        [ConfigurationMap("ExchangeWsAnchorMailboxExport")]
        public bool AnchorMailbox { get; set; }
        [ConfigurationMap("ExchangeWsDirectEWSUrlExport")]
        public string DirectEwsUrl { get; set; }
        [ConfigurationMap("ExchangeWsAuthenticationMethodExport")]
        public ExchangeWSAuthenticationMethod AuthenticationMethod { get; set; }
        [ConfigurationMap("ExchangeWsUseLoggedInCredentialsExport")]
        public bool UseLoggedInCredentials { get; set; }
        [ConfigurationMap("ExchangeWsCredentialMethodExport")]
        public ExchangeCredentialMethod CredentialMethod { get; set; }
        /// <summary>
        /// Never created here, so it stays null until assigned; code that enumerates it needs a
        /// null check.
        /// </summary>
        [ConfigurationMap("PowershellVariablesExport")]
        public List<NameValueStringPair> PowershellVariables { get; set; }

        //SharePoint Settings
        [ConfigurationMap("SharePointAdminUrlExport")]
        public string SharePointAdminUrl { get; set; }
        /// <summary>
        /// SharePoint keeps a retry count and timeout separate from the Exchange ones above, so
        /// each pair is set independently.
        /// </summary>
        [ConfigurationMap("SharePointRetryCountExport")]
        public int SharePointRetryCount { get; set; }
        [ConfigurationMap("SharePointTimeoutExport")]
        public int SharePointTimeout { get; set; }
        /// <summary>
        /// Typed long, so sizes beyond the int range fit.
        /// </summary>
        [ConfigurationMap("SharePointMaxFileSizeExport")]
        public long SharePointMaxFileSize { get; set; }
        [ConfigurationMap("SharePointProvisionOneDriveSiteExport")]
        public bool SharePointProvisionOneDriveSite { get; set; }
        [ConfigurationMap("SharePointProvisionSitesTimeoutCheckExport")]
        public int SharePointProvisionSitesTimeoutCheck { get; set; }
        [ConfigurationMap("SharePointTeamSiteUrlExport")]
        public string SharePointTeamSiteUrl { get; set; }
        [ConfigurationMap("SharePointMySitesUrlExport")]
        public string SharePointMySitesUrl { get; set; }
        [ConfigurationMap("SharePointHybridExport")]
        public bool SharePointHybrid { get; set; }
        [ConfigurationMap("SharePointTruncateFolderExport")]
        public bool SharePointTruncateFolder { get; set; }
        [ConfigurationMap("SharePointPreserveFileCreatedModifiedDatesExport")]
        public bool SharePointPreserveFileCreatedModifiedDates { get; set; }

        //Options
        [ConfigurationMap("ExchangeWsIncludePublicFoldersListExport")]
        public bool ExchangeWsIncludePublicFoldersList { get; set; }
        [ConfigurationMap("ExchangeWsPublicFolderUserNameExport")]
        public string ExchangeWsPublicFolderUserName { get; set; }
        /// <summary>
        /// From here through ExcludeGroupGALContactAliases no property has a ConfigurationMap
        /// attribute, so this class ties none of them to an Export key.
        /// </summary>
        public DocumentEmailSharingType SharePointDocumentSharingType { get; set; }
        public bool ExchangeWsDelegates { get; set; }
        public bool ExchangeWsSignatures  { get; set; }
        public bool ExchangeWsOutOfOffice  { get; set; }
        /// <summary>
        /// Both this list and ExchangeWsIncludedItemTypes start null, and nothing here checks
        /// whether a type appears in both.
        /// </summary>
        public List<string> ExchangeWsExcludedItemTypes { get; set; }
        public bool ExchangeWsMigrateSmimeUnmodified  { get; set; }
        public RecoverableItemsMigration ExchangeWsIncludeRecoverableMailItems { get; set; }
        public string ExchangeWsRecoverableMailItemsLabel { get; set; }
        public bool ExchangeWsLogExcludedItems { get; set; }
        public List<string> ExchangeWsIncludedItemTypes { get; set; }
        public List<ExtendedMapiPropertyName> ExtendedMapiProperties { get; set; }
        public StubArchiveType ExchangeWsArchive2AnywhereType { get; set; }
        public string ExchangeWsArchive2AnywhereUri { get; set; }
        public string ExchangeWsArchive2AnywhereApiKey { get; set; }
        public int ExchangeWsArchive2AnywhereRetry { get; set; }
        public int ExchangeWsArchive2AnywhereTimeout { get; set; }
        public PrimaryContactType ExchangeWsPrimaryContactType { get; set; }
        public bool ExchangeWsMigrateNonOrganizerAttendeeStatus { get; set; }
        public bool ExcludeGroupGALContactAliases { get; set; }
        /// <summary>
        /// Attribute mapping resumes here; the Graph settings also keep their own timeout and retry
        /// count apart from the Exchange and SharePoint ones.
        /// </summary>
        [ConfigurationMap("MicrosoftGraphClientIdExport")]
        public string MicrosoftGraphClientId { get; set; }
        [ConfigurationMap("MicrosoftGraphClientSecretExport")]
        public string MicrosoftGraphClientSecret { get; set; }
        [ConfigurationMap("Office365GroupEmailExport")]
        public string Office365GroupEmail { get; set; }
        [ConfigurationMap("MicrosoftGraphTimeoutExport")]
        public int MicrosoftGraphTimeout { get; set; }
        [ConfigurationMap("MicrosoftGraphRetryCountExport")]
        public int MicrosoftGraphRetryCount { get; set; }
    }
}

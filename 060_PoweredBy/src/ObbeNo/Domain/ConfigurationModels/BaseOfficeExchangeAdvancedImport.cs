/*
 * Holds advanced import settings for Exchange, SharePoint, PowerShell scripts and Microsoft Graph
 * as plain auto-properties on an abstract base, so only derived classes are created and they
 * inherit every member. Each property carries a ConfigurationMap attribute with a key string, and
 * no member has logic, so whatever reads or fills these values lies outside this class. Until set,
 * ints and longs are 0, bools false, and strings and lists null.
 */
using PoweredBy.Domain.Attributes;
using mireza.Common;
using mireza.Migration.Core;
using Independentsoft.Exchange;
using System.Collections.Generic;

namespace PoweredBy.Domain.ConfigurationModels
{
    public abstract class BaseOfficeExchangeAdvancedImport
    {
        /// <summary>
        /// The attribute key differs from the property name here, as it does for many properties
        /// below; renaming a property leaves its key string unchanged, and the key can be edited
        /// without touching the property.
        /// </summary>
        [ConfigurationMap("ExchangeWsMaxMessageSize")]
        public int MaxMessageSize { get; set; }

        /// <summary>
        /// The script settings come in pairs, a run condition followed by the script text it
        /// governs, for the init, before, after and finalize stages; the after stage uses
        /// RunCondition while the other three use SimpleRunCondition.
        /// </summary>
        [ConfigurationMap("RunPowershellInit")]
        public SimpleRunCondition RunPowershellInit { get; set; }
        [ConfigurationMap("PowershellInitScript")]
        public string PowershellInitScript { get; set; }
        [ConfigurationMap("RunPowershellBefore")]
        public SimpleRunCondition RunPowershellBefore { get; set; }
        [ConfigurationMap("PowershellBeforeScript")]
        public string PowershellBeforeScript { get; set; }
        [ConfigurationMap("RunPowershellAfter")]
        public RunCondition RunPowershellAfter { get; set; }
        [ConfigurationMap("PowershellAfterScript")]
        public string PowershellAfterScript { get; set; }
        [ConfigurationMap("RunPowershellFinalize")]
        public SimpleRunCondition RunPowershellFinalize { get; set; }
        [ConfigurationMap("PowershellFinalizeScript")]
        public string PowershellFinalizeScript { get; set; }

        /// <summary>
        /// Two separate time zone settings keyed by Exchange version, with different types: one a
        /// StandardTimeZone, the other a plain string.
        /// </summary>
        [ConfigurationMap("Exchange2007WsTimeZone")]
        public StandardTimeZone Exchange2007WsTimeZone { get; set; }
        [ConfigurationMap("Exchange2010WsTimeZone")]
        public string Exchange2010WsTimeZone { get; set; }

        [ConfigurationMap("ExchangeWsStripReceivedHeaders")]
        public bool StripReceivedHeaders { get; set; }

        [ConfigurationMap("ExchangeWsRecoverableItemsDestination")]
        public RecoverableItemsDestination ExchangeWsRecoverableItemsDestination { get; set; }

        [ConfigurationMap("ExchangeWsNestPublic")]
        public bool NestPublic { get; set; }
        [ConfigurationMap("ExchangeWsNestedPublicName")]
        public string NestedPublicName { get; set; }
        [ConfigurationMap("ExchangeWsRetryCount")]
        public int RetryCount { get; set; }
        [ConfigurationMap("ExchangeWsTimeout")]
        public int Timeout { get; set; }
        [ConfigurationMap("ExchangeWsAnchorMailbox")]
        public bool AnchorMailbox { get; set; }
        [ConfigurationMap("ExchangeUseChunkedWebRequests")]
        public bool UseChunkedWebRequests { get; set; }
        /// <summary>
        /// Declared as long, unlike the int retry count and timeout above it, so it can hold values
        /// beyond int range.
        /// </summary>
        [ConfigurationMap("ExchangeWsMaxWaitTime")]
        public long ExchangeWsMaxWaitTime { get; set; }
        [ConfigurationMap("ExchangeWsDirectEWSUrl")]
        public string DirectEwsUrl { get; set; }
        [ConfigurationMap("ExchangeWsAuthenticationMethod")]
        public ExchangeWSAuthenticationMethod AuthenticationMethod { get; set; }
        [ConfigurationMap("ExchangeWsUseLoggedInCredentials")]
        public bool UseLoggedInCredentials { get; set; }
        [ConfigurationMap("ExchangeWsCredentialMethod")]
        public ExchangeCredentialMethod CredentialMethod { get; set; }

        /// <summary>
        /// A list of name/value pairs that stays null unless assigned, so enumerating it on an
        /// unset model throws.
        /// </summary>
        [ConfigurationMap("PowershellVariables")]
        public List<NameValueStringPair> PowershellVariables { get; set; }
        [ConfigurationMap("SharePointAdminUrl")]
        public string SharePointAdminUrl { get; set; }
        [ConfigurationMap("SharePointRetryCount")]
        public int SharePointRetryCount { get; set; }
        [ConfigurationMap("SharePointTimeout")]
        public int SharePointTimeout { get; set; }
        /// <summary>
        /// Declared as long like the wait time, so file sizes above int's limit of 2,147,483,647
        /// fit.
        /// </summary>
        [ConfigurationMap("SharePointMaxFileSize")]
        public long SharePointMaxFileSize { get; set; }
        [ConfigurationMap("SharePointProvisionOneDriveSite")]
        public bool SharePointProvisionOneDriveSite { get; set; }
        [ConfigurationMap("SharePointProvisionSitesTimeoutCheck")]
        public int SharePointProvisionSitesTimeoutCheck { get; set; }
        [ConfigurationMap("SharePointTeamSiteUrl")]
        public string SharePointTeamSiteUrl { get; set; }
        [ConfigurationMap("SharePointMySitesUrl")]
        public string SharePointMySitesUrl { get; set; }
        [ConfigurationMap("SharePointTruncateFolder")]
        public bool SharePointTruncateFolder { get; set; }
        [ConfigurationMap("SharePointPreserveFileCreatedModifiedDates")]
        public bool SharePointPreserveFileCreatedModifiedDates { get; set; }
        [ConfigurationMap("SharePointIgnoreSyncLimits")]
        public bool SharePointIgnoreSyncLimits { get; set; }
        /// <summary>
        /// A list of integer ids that is also null until assigned.
        /// </summary>
        [ConfigurationMap("PowershellScriptIds")]
        public List<int> PowershellScriptIds { get; set; }

        [ConfigurationMap("MicrosoftGraphClientId")]
        public string MicrosoftGraphClientId { get; set; }
        [ConfigurationMap("MicrosoftGraphClientSecret")]
        public string MicrosoftGraphClientSecret { get; set; }
        [ConfigurationMap("Office365GroupEmail")]
        public string Office365GroupEmail { get; set; }
        /// <summary>
        /// The Graph timeout, retry count and page size are ints that stay 0 when not set; this
        /// class applies no minimum.
        /// </summary>
        [ConfigurationMap("MicrosoftGraphTimeout")]
        public int MicrosoftGraphTimeout { get; set; }
        [ConfigurationMap("MicrosoftGraphRetryCount")]
        public int MicrosoftGraphRetryCount { get; set; }
        [ConfigurationMap("MicrosoftGraphPageSize")]
        public int MicrosoftGraphPageSize { get; set; }
        [ConfigurationMap("Office365GroupTimeoutCheck")]
        public int Office365GroupTimeoutCheck { get; set; }
        /// <summary>
        /// Two independent library names, one under a SharePoint key and one under an Office 365
        /// group key.
        /// </summary>
        [ConfigurationMap("SharePointDefaultDocumentLibraryName")]
        public string SharePointDefaultDocumentLibraryName { get; set; }
        [ConfigurationMap("Office365GroupDocumentLibraryName")]
        public string Office365GroupDocumentLibraryName { get; set; }
    }
}

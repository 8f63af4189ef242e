/*
 * Defines two concrete Box export settings classes as attribute-tagged auto-properties: the
 * advanced one carries only a document sharing type, the other the connection values such as
 * client credentials, retry and timeout counts and an authorisation code.
 */
using PoweredBy.Domain.Attributes;
using mireza.Migration.Core;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class BoxExportAdvancedSettings
    {
        [ConfigurationMap("BoxDocumentSharingType")]
        public DocumentEmailSharingType SharingType { get; set; }
    }

    public class BoxExportSettings
    {
        [ConfigurationMap("BoxClientIdExport")]
        public string ClientId { get; set; }

        [ConfigurationMap("BoxClientSecretExport")]
        public string ClientSecret { get; set; }

        [ConfigurationMap("BoxAdminEmailExport")]
        public string AdminEmail { get; set; }

        /// <summary>
        /// Retry count and timeout are ints that stay 0 when unset; nothing here checks their
        /// range.
        /// </summary>
        [ConfigurationMap("BoxRetryCountExport")]
        public int RetryCount { get; set; }

        [ConfigurationMap("BoxTimeoutExport")]
        public int Timeout { get; set; }

        [ConfigurationMap("BoxRedirectUriExport")]
        public string RedirectUri { get; set; }
        [ConfigurationMap("BoxAuthorisationCodeExport")]
        public string AuthorisationCode { get; set; }

        [ConfigurationMap("BoxTestUserNameExport")]
        public string TestUserName { get; set; }
        /// <summary>
        /// Unlike the other keys in this class, this one has no Export suffix.
        /// </summary>
        [ConfigurationMap("IsBoxCMGoApplication")]
        public bool IsBoxCMGoApplication { get; set; }
    }
}

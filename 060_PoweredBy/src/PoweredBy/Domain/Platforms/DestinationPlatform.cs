/*
 * Lists destination platforms, each with a display name and short key in PlatformAttribute and a
 * separate Description text.
 */
using System.ComponentModel;

namespace PoweredBy.Domain.Platforms
{
    /// <summary>
    /// Values are implicit, so GoogleApps is 0 and AmazonStorage is 7; inserting a member renumbers
    /// every member after it.
    /// </summary>
    public enum DestinationPlatform
    {
        [PlatformAttribute("Google Workspace", "gmail")]
        [Description("Google Workspace")]
        GoogleApps,
        /// <summary>
        /// The two display texts can differ, as they do for GoogleVault.
        /// </summary>
        [PlatformAttribute("Vault", "vault")]
        [Description("Google Vault")]
        GoogleVault,
        /// <summary>
        /// Member names need not match the key: Office maps to office365, and
        /// Office365OnlineArchive to 365archive.
        /// </summary>
        [PlatformAttribute("Office 365", "office365")]
        [Description("Office 365")]
        Office,
        [PlatformAttribute("Exchange", "exchange")]
        [Description("Microsoft Exchange")]
        Exchange,
        [PlatformAttribute("Online Archive", "365archive")]
        [Description("Exchange Online Archive")]
        Office365OnlineArchive,
        [PlatformAttribute("Azure Storage", "azurestorage")]
        [Description("Azure Storage")]
        AzureStorage,
        [PlatformAttribute("Google Cloud Storage", "googlecloudstorage")]
        [Description("Google Cloud Storage")]
        GoogleCloudStorage,
        [PlatformAttribute("Amazon S3", "amazonstorage")]
        [Description("Amazon S3")]
        AmazonStorage
    }
}

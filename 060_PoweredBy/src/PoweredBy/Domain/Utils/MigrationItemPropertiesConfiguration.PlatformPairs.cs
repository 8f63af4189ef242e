using mireza.Migration.Core;
using PoweredBy.Domain.Platforms;

namespace PoweredBy.Domain.Utils;

public static partial class MigrationItemPropertiesConfiguration
{
    /// <summary>
    /// Fills the export and import user types allowed per source/destination pair, keyed as
    /// GetPossibleFieldsConfigurationKey builds the key ("Source_Destination"). The pairs and types
    /// are those of the earlier configuration table (left out of the build, see the 060 props),
    /// which keyed them "Source-Destination". A pair missing here makes the lookups throw
    /// KeyNotFoundException, as the remarks on the field say.
    /// </summary>
    static MigrationItemPropertiesConfiguration()
    {
        PossibleMigrationDestinationItemProperties = new()
        {
            {
                $"{SourcePlatform.GoogleApps}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.Chat, UserType.News, UserType.Group ],
                    [ UserType.Email, UserType.OAuthToken, UserType.News, UserType.Chat, UserType.Group ]
                )
            },
            {
                $"{SourcePlatform.GoogleApps}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.GoogleApps}_{DestinationPlatform.Office}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.Chat, UserType.News ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Resource ]
                )
            },
            {
                $"{SourcePlatform.GoogleApps}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email, UserType.OAuthToken ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.GoogleApps}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email, UserType.OAuthToken ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.GoogleApps}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email, UserType.Chat ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.GoogleApps}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email, UserType.Chat ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.GoogleApps}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email, UserType.Chat ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Office}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.Document, UserType.User, UserType.Exchange, UserType.Resource ],
                    [ UserType.Email, UserType.OAuthToken, UserType.News, UserType.Chat, UserType.Group ]
                )
            },
            {
                $"{SourcePlatform.Office}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email, UserType.User, UserType.Exchange, UserType.Resource ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Office}_{DestinationPlatform.Office}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Resource ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Resource ]
                )
            },
            {
                $"{SourcePlatform.Office}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Resource ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.Office}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Resource ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.Office}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email, UserType.Document ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Office}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email, UserType.Document ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Office}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email, UserType.Document ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Zimbra}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email, UserType.OAuthToken ],
                    [ UserType.Email, UserType.OAuthToken, UserType.News ]
                )
            },
            {
                $"{SourcePlatform.Zimbra}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Zimbra}_{DestinationPlatform.Office}", new(
                    [ UserType.Email, UserType.OAuthToken ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Resource ]
                )
            },
            {
                $"{SourcePlatform.Zimbra}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email, UserType.OAuthToken ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.Zimbra}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email, UserType.OAuthToken ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.Zimbra}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Zimbra}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Zimbra}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Imap}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.News ]
                )
            },
            {
                $"{SourcePlatform.Imap}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Imap}_{DestinationPlatform.Office}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User, UserType.Exchange, UserType.Resource ]
                )
            },
            {
                $"{SourcePlatform.Imap}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User ]
                )
            },
            {
                $"{SourcePlatform.Imap}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User ]
                )
            },
            {
                $"{SourcePlatform.Imap}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Imap}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Imap}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.ExchangeNew}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.User ],
                    [ UserType.Email, UserType.OAuthToken, UserType.News, UserType.User, UserType.Chat ]
                )
            },
            {
                $"{SourcePlatform.ExchangeNew}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.ExchangeNew}_{DestinationPlatform.Office}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.User ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Resource ]
                )
            },
            {
                $"{SourcePlatform.ExchangeNew}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.User ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.ExchangeNew}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.User ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.ExchangeNew}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.ExchangeNew}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.ExchangeNew}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.HostedExchange}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.User ],
                    [ UserType.Email, UserType.OAuthToken, UserType.News, UserType.User, UserType.Chat ]
                )
            },
            {
                $"{SourcePlatform.HostedExchange}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.HostedExchange}_{DestinationPlatform.Office}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.User ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Resource ]
                )
            },
            {
                $"{SourcePlatform.HostedExchange}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.User ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.HostedExchange}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.User ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.HostedExchange}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.HostedExchange}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.HostedExchange}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.FileSystem}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.Chat ]
                )
            },
            {
                $"{SourcePlatform.FileSystem}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.FileSystem}_{DestinationPlatform.Office}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User, UserType.Document, UserType.Resource, UserType.Exchange ]
                )
            },
            {
                $"{SourcePlatform.FileSystem}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.FileSystem}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.FileSystem}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.FileSystem}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.FileSystem}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Dropbox}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email, UserType.MicrosoftTeam ],
                    [ UserType.Email, UserType.Chat ]
                )
            },
            {
                $"{SourcePlatform.Dropbox}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Dropbox}_{DestinationPlatform.Office}", new(
                    [ UserType.Email, UserType.MicrosoftTeam ],
                    [ UserType.Email, UserType.User, UserType.Document, UserType.Resource, UserType.Exchange ]
                )
            },
            {
                $"{SourcePlatform.Dropbox}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.Dropbox}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.Dropbox}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email, UserType.MicrosoftTeam ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Dropbox}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email, UserType.MicrosoftTeam ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Dropbox}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email, UserType.MicrosoftTeam ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Box}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.Chat ]
                )
            },
            {
                $"{SourcePlatform.Box}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Box}_{DestinationPlatform.Office}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User, UserType.Document, UserType.Resource, UserType.Exchange ]
                )
            },
            {
                $"{SourcePlatform.Box}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.Box}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.Box}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Box}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Box}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Pst}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.OAuthToken, UserType.News ]
                )
            },
            {
                $"{SourcePlatform.Pst}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Pst}_{DestinationPlatform.Office}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Resource ]
                )
            },
            {
                $"{SourcePlatform.Pst}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.Pst}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.Pst}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Pst}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Pst}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Office365OnlineArchive}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email, UserType.OAuthToken ],
                    [ UserType.Email, UserType.OAuthToken, UserType.News ]
                )
            },
            {
                $"{SourcePlatform.Office365OnlineArchive}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Office365OnlineArchive}_{DestinationPlatform.Office}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Resource ]
                )
            },
            {
                $"{SourcePlatform.Office365OnlineArchive}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.Office365OnlineArchive}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.Office365OnlineArchive}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email, UserType.Document ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Office365OnlineArchive}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email, UserType.Document ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.Office365OnlineArchive}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email, UserType.Document ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.MailArchive}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.News ]
                )
            },
            {
                $"{SourcePlatform.MailArchive}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.MailArchive}_{DestinationPlatform.Office}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User, UserType.Exchange, UserType.Resource ]
                )
            },
            {
                $"{SourcePlatform.MailArchive}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User ]
                )
            },
            {
                $"{SourcePlatform.MailArchive}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User ]
                )
            },
            {
                $"{SourcePlatform.MailArchive}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.MailArchive}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.MailArchive}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.SharePoint}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email, UserType.Document ],
                    [ UserType.Email, UserType.Chat ]
                )
            },
            {
                $"{SourcePlatform.SharePoint}_{DestinationPlatform.GoogleVault}", new(
                    [],
                    []
                )
            },
            {
                $"{SourcePlatform.SharePoint}_{DestinationPlatform.Office}", new(
                    [ UserType.Email, UserType.Document ],
                    [ UserType.Email, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.SharePoint}_{DestinationPlatform.Exchange}", new(
                    [],
                    []
                )
            },
            {
                $"{SourcePlatform.SharePoint}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [],
                    []
                )
            },
            {
                $"{SourcePlatform.SharePoint}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email, UserType.Document ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.SharePoint}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email, UserType.Document ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.SharePoint}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email, UserType.Document ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.AzureStorage}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.Chat ]
                )
            },
            {
                $"{SourcePlatform.AzureStorage}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.AzureStorage}_{DestinationPlatform.Office}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.AzureStorage}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.AzureStorage}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.AzureStorage}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.AzureStorage}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.AzureStorage}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.AmazonStorage}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.Chat ]
                )
            },
            {
                $"{SourcePlatform.AmazonStorage}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.AmazonStorage}_{DestinationPlatform.Office}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.AmazonStorage}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.AmazonStorage}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.AmazonStorage}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.AmazonStorage}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.AmazonStorage}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.GoogleCloudStorage}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.Chat ]
                )
            },
            {
                $"{SourcePlatform.GoogleCloudStorage}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.GoogleCloudStorage}_{DestinationPlatform.Office}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.GoogleCloudStorage}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.GoogleCloudStorage}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.GoogleCloudStorage}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.GoogleCloudStorage}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.GoogleCloudStorage}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.GoogleVault}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.News ]
                )
            },
            {
                $"{SourcePlatform.GoogleVault}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.GoogleVault}_{DestinationPlatform.Office}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User, UserType.Exchange, UserType.Resource ]
                )
            },
            {
                $"{SourcePlatform.GoogleVault}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User ]
                )
            },
            {
                $"{SourcePlatform.GoogleVault}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User ]
                )
            },
            {
                $"{SourcePlatform.GoogleVault}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.GoogleVault}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.GoogleVault}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.GoogleTakeout}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.News ]
                )
            },
            {
                $"{SourcePlatform.GoogleTakeout}_{DestinationPlatform.Office}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User, UserType.Exchange, UserType.Resource ]
                )
            },
            {
                $"{SourcePlatform.GoogleTakeout}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User ]
                )
            },
            {
                $"{SourcePlatform.GoogleTakeout}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email ],
                    [ UserType.Email, UserType.User ]
                )
            },
            {
                $"{SourcePlatform.GoogleTakeout}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.GoogleTakeout}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.GoogleTakeout}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.GoogleTakeout}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.DummyPlatform}_{DestinationPlatform.GoogleApps}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.Chat, UserType.News ],
                    [ UserType.Email, UserType.OAuthToken, UserType.News, UserType.Chat ]
                )
            },
            {
                $"{SourcePlatform.DummyPlatform}_{DestinationPlatform.GoogleVault}", new(
                    [ UserType.Email ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.DummyPlatform}_{DestinationPlatform.Office}", new(
                    [ UserType.Email, UserType.OAuthToken, UserType.Chat, UserType.News ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document, UserType.Exchange, UserType.Resource ]
                )
            },
            {
                $"{SourcePlatform.DummyPlatform}_{DestinationPlatform.Exchange}", new(
                    [ UserType.Email, UserType.OAuthToken ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.DummyPlatform}_{DestinationPlatform.Office365OnlineArchive}", new(
                    [ UserType.Email, UserType.OAuthToken ],
                    [ UserType.Email, UserType.OAuthToken, UserType.User, UserType.Document ]
                )
            },
            {
                $"{SourcePlatform.DummyPlatform}_{DestinationPlatform.AzureStorage}", new(
                    [ UserType.Email, UserType.Chat ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.DummyPlatform}_{DestinationPlatform.GoogleCloudStorage}", new(
                    [ UserType.Email, UserType.Chat ],
                    [ UserType.Email ]
                )
            },
            {
                $"{SourcePlatform.DummyPlatform}_{DestinationPlatform.AmazonStorage}", new(
                    [ UserType.Email, UserType.Chat ],
                    [ UserType.Email ]
                )
            }
        };
    }
}

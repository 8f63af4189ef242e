using System.Linq;
using mireza.Migration.Core;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.O365Group;

namespace Tests.SharePoint
{
    /// <summary>Rules the OneDrive/SharePoint jobs rest on.</summary>
    public class SharePointRulesTests
    {
        /// <summary>
        /// An online target's SharePoint and OneDrive hosts come from its admin-center address
        /// (contoso-admin.sharepoint.com gives contoso.sharepoint.com and contoso-my.sharepoint.com);
        /// the importer opens the user's OneDrive on the -my host.
        /// </summary>
        [Theory]
        [InlineData("https://contoso-admin.sharepoint.com", "https://contoso.sharepoint.com", "https://contoso-my.sharepoint.com")]
        [InlineData("https://Fabrikam-admin.sharepoint.us/", "https://fabrikam.sharepoint.us", "https://fabrikam-my.sharepoint.us")]
        public void OnlineTarget_SiteAndOneDriveHostsFollowTheAdminCenter(string adminUrl, string siteUrl, string mySiteUrl)
        {
            var configuration = new Configuration
            {
                MigrationPlatformImport = MigrationPlatformImport.Office365,
                ExchangeWsAuthenticationMethod = ExchangeWSAuthenticationMethod.Basic,
                ExchangeWsAdminName = "admin@contoso.test",
                ExchangeWsAdminPassword = "secret",
                ExchangeWsDomainName = "contoso.test",
                SharePointAdminUrl = adminUrl,
            };

            var resolver = new ConfigurationResolver(configuration, false, false);

            Assert.Equal(siteUrl, resolver.SharePointUrl);
            Assert.Equal(mySiteUrl, resolver.SharePointMyUrl);
        }

        /// <summary>
        /// A configured admin-center address of an online tenant is taken as it is, so the
        /// SharePoint check passes.
        /// </summary>
        [Fact]
        public void ConfiguredAdminUrl_IsTakenAsItIs()
        {
            Assert.Equal("https://contoso-admin.sharepoint.com",
                OneDriveHelper.GetCheckSharePointAdminUrl("contoso.test", false, "https://contoso-admin.sharepoint.com"));
        }

        /// <summary>
        /// A library's custom fields are the editable fields of an allowed type in its schema; a
        /// read-only field is left out.
        /// </summary>
        [Fact]
        public void CustomFields_AreTheEditableFieldsOfTheSchema()
        {
            var schema = "<List><Fields>"
                + "<Field ID=\"{11111111-1111-1111-1111-111111111111}\" Name=\"Project\" DisplayName=\"Project\" Type=\"Text\" />"
                + "<Field ID=\"{22222222-2222-2222-2222-222222222222}\" Name=\"Total\" DisplayName=\"Total\" Type=\"Number\" ReadOnly=\"TRUE\" />"
                + "</Fields></List>";

            Assert.Equal(new[] { "Project" }, SharePointHelper.GetCustomFields(schema).Select(f => f.Name));
        }

        /// <summary>
        /// With the channel message type HtmlBodyOnly, a Teams channel message is exported with its
        /// body.
        /// </summary>
        [Fact]
        public void ChannelMessage_HtmlBodyOnly_KeepsTheBody()
        {
            var configuration = new Configuration { ExportChannelMessageType = ExportChatMessage.HtmlBodyOnly };
            var message = new mireza.Migration.SharePoint.Common.Models.ChannelMessage.Message
            {
                Body = new mireza.Migration.SharePoint.Common.Models.ChannelMessage.Body { Content = "<p>Hello team</p>" }
            };

            var body = O365GroupHelper.BuildEmailChannelBody(message, "ann@contoso.test", null, configuration, new UserConfiguration(configuration));

            Assert.Contains("<p>Hello team</p>", body);
        }

        /// <summary>
        /// A sharing link's kind follows its scope and role: "domain" links are anonymous,
        /// "organization" links are for the tenant, Edit/Contribute make edit links; an unknown role
        /// gives no link (the importer then creates none).
        /// </summary>
        [Theory]
        [InlineData("domain", "Edit", SharingLinkKind.AnonymousEdit)]
        [InlineData("domain", "Read", SharingLinkKind.AnonymousView)]
        [InlineData("organization", "Contribute", SharingLinkKind.OrganizationEdit)]
        [InlineData("organization", "Read", SharingLinkKind.OrganizationView)]
        [InlineData("organization", "no such role", SharingLinkKind.Uninitialized)]
        public void SharingLink_KindFollowsScopeAndRole(string scope, string role, SharingLinkKind expected)
        {
            Assert.Equal(expected, OneDriveHelper.ResolveLinkKind(scope, role, null));
        }

        /// <summary>
        /// The hidden footer of a private-chat summary reads back as the ids written into it, so a
        /// later run finds the chat it made for that conversation.
        /// </summary>
        [Fact]
        public void ChatSummaryFooter_ReadsBackItsIds()
        {
            string marker = string.Format(TeamMessageBuilder.MESSAGE_IDENTIFIER_TEMPLATE, "1700000000000", "chat7");
            string body = "<div>summary" + string.Format(TeamMessageBuilder.PRIVATE_CHAT_REHYDRATION_MESSAGE_FOOTER_TEMPLATE, "Chats", marker);

            var identifier = new TeamMessageBuilder().ParsePrivateChatRehydrationMessageIdentifier(body);

            Assert.Equal("1700000000000", identifier?.LatestMessageEntryId);
            Assert.Equal("chat7", identifier?.RehydrationMessageId);
        }
    }
}

using mireza.Migration.Core;
using mireza.Migration.SharePoint.Common;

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
    }
}

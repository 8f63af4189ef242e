/*
 * Turns a Core.Configuration into resolved SharePoint connection settings for either import or
 * export jobs. The constructor picks each import or export value according to isExport and then
 * branches. The on-premise path builds network credentials and returns early. The online path
 * validates Migration API storage, the admin URL, account and Graph application settings, throwing
 * on the first missing required value. Most results are exposed as read-only properties, while the
 * site URLs and Tenant are computed on each read from the stored admin URL, hybrid flag and
 * top-level domain.
 */
using mireza.Common;
using System;
using System.Net;

namespace mireza.Migration.SharePoint.Common
{
    /// <summary>
    /// Resolving calculated configuration values from config db
    /// </summary>
    public class ConfigurationResolver : Core.OneDriveSharePoint.Interfaces.IConfigurationResolver
    {
        /// <summary>
        /// Resolving calculated configuration values from config db
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="isExport">Is configuration for Export jobs.</param>
        /// <param name="checkIsSharePointTestShouldRun">Can be set to false for specific cases like table migration. By default, it will assume true, which checks if SharePoint Url is empty.</param>
        public ConfigurationResolver(Core.Configuration configuration, bool isExport,
            bool checkIsSharePointTestShouldRun = true)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));

            // _validateSiteUrls keeps the caller's value for the lifetime of the object.
            // CheckIsSharePointTestShouldRun, by contrast, may be switched off below or by a
            // caller later, and the hybrid site URL getters read only the former.
            _validateSiteUrls = checkIsSharePointTestShouldRun;
            CheckIsSharePointTestShouldRun = checkIsSharePointTestShouldRun;
            _configuration = configuration;
            _authenticationMethod = isExport
                ? configuration.ExchangeWsAuthenticationMethodExport
                : configuration.ExchangeWsAuthenticationMethod;
            _isExport = isExport;
            _testGroupEmail = isExport ? configuration.Office365GroupEmailExport : configuration.Office365GroupEmail;
            _isSharePointOnPremise = configuration.IsSharePointOnPremise(isExport);
            _timeout = isExport ? configuration.SharePointTimeoutExport : configuration.SharePointTimeout;
            _retryCount = isExport ? configuration.SharePointRetryCountExport : configuration.SharePointRetryCount;
            _isModernAuthentication = isExport
                ? configuration.IsModernAuthenticationExport()
                : configuration.IsModernAuthenticationImport();
            _isSharePointMigrationApi = isExport
                ? configuration.SharePointOnlineMigrationApiExport
                : configuration.SharePointOnlineMigrationApi;
            _azureEnvironment = isExport
                ? configuration.AzureEnvironmentExport
                : configuration.AzureEnvironment;

            // On premise, the admin name, password, domain, timeout, retry count and central
            // administration URL below overwrite the values picked earlier. _isHybrid, the Graph
            // settings and TopLevelDomain are never set, so they keep their defaults (false, zero
            // or null).
            if (IsSharePointOnPremise)
            {
                //no need to get app only token in this case
                CheckIsSharePointTestShouldRun = false;

                _adminName = configuration.SharePointOnPremiseAdminNameExport;
                _adminPassword = configuration.SharePointOnPremiseAdminPasswordExport;
                _domain = configuration.SharePointOnPremiseDomainNameExport;
                _timeout = configuration.SharePointOnPremiseTimeoutExport;
                _retryCount = configuration.SharePointOnPremiseRetryCountExport;
                _sharePointAdminUrl =
                    configuration.SharePointOnPremiseCentralAdministrationUrlExport;

                // The NetworkCredential carries user name, password and domain separately. The
                // checks that follow throw through ThrowIf if any part is empty, so construction
                // fails rather than leaving blank credentials.
                _credentials = new NetworkCredential(AdminUserName, AdminPassword, Domain);

                ThrowIf.Argument.IsEmpty(AdminUserName, nameof(AdminUserName));
                ThrowIf.Argument.IsEmpty(AdminPassword, nameof(AdminPassword));
                ThrowIf.Argument.IsEmpty(Domain, nameof(Domain));
                // Returning here skips every online-only step below, including admin URL trimming
                // and the authentication-method checks.
                return;
            }
            else
            {
                // Storage settings are read and checked only when the Migration API is enabled and
                // the caller asked for checks. Otherwise MigrationApiAzureStorage,
                // AzureAccountName and AzureAccountKey stay at their defaults.
                if (IsSharePointMigrationApi && CheckIsSharePointTestShouldRun)
                {
                    _migrationApiAzureStorage = configuration.SharePointOnlineMigrationApiStorage;

                    _azureAccountName = isExport
                        ? configuration.SharePointOnlineMigrationApiStorageAccountNameExport
                        : configuration.SharePointOnlineMigrationApiStorageAccountName;
                    _azureAccountKey = isExport
                        ? configuration.SharePointOnlineMigrationApiStorageAccountKeyExport
                        : configuration.SharePointOnlineMigrationApiStorageAccountKey;

                    // Only the AzureHosted storage value requires an account name and key; any
                    // other value skips these checks.
                    if (MigrationApiAzureStorage == SharePointMigrationApiStorage.AzureHosted)
                    {
                        if (string.IsNullOrEmpty(AzureAccountName) || string.IsNullOrEmpty(AzureAccountKey))
                        {
                            throw new Core.CustomExceptions.ConfigurationCheckException(
                                "Azure Account name and Account Key are required for Migartion API with SharePoint Online.");
                        }

                        try
                        {
                            // Decoding serves only as a format test and its result is discarded. A
                            // key such as "abc", whose length is not a multiple of four, raises
                            // FormatException, which becomes a configuration error.
                            Convert.FromBase64String(AzureAccountKey);
                        }
                        catch (FormatException)
                        {
                            throw new Core.CustomExceptions.ConfigurationCheckException(
                                "Azure Account Key is should be Base64 encoded.");
                        }
                    }
                }

                _sharePointAdminUrl =
                    (isExport
                        ? configuration.SharePointAdminUrlExport
                        : configuration.SharePointAdminUrl)
                    .Trim(new[] { '/' });
            }

            // The online path takes credentials from the Exchange Web Services admin settings.
            // User name and domain are required for every authentication method, and the password
            // only for non-modern authentication, which is checked at the end.
            _adminName = isExport ? configuration.ExchangeWsAdminNameExport : configuration.ExchangeWsAdminName;
            ThrowIf.Argument.IsEmpty(AdminUserName, nameof(AdminUserName));

            _adminPassword =
                isExport ? configuration.ExchangeWsAdminPasswordExport : configuration.ExchangeWsAdminPassword;
            _domain = isExport ? configuration.ExchangeWsDomainNameExport : configuration.ExchangeWsDomainName;

            ThrowIf.Argument.IsEmpty(Domain, nameof(Domain));

            _clientId = isExport ? configuration.MicrosoftGraphClientIdExport : configuration.MicrosoftGraphClientId;
            // The delegated client id has no export counterpart, so both directions share it.
            ClientIdDelegated = configuration.MicrosoftGraphClientIdDelegated;
            _certificatePath = isExport
                ? configuration.MicrosoftGraphPfxCertificatePathExport
                : configuration.MicrosoftGraphPfxCertificatePath;
            _certificatePassword = isExport
                ? configuration.MicrosoftGraphPfxCertificatePasswordExport
                : configuration.MicrosoftGraphPfxCertificatePassword;

            // Exposed as ClientSecretDelegated.
            _clientSecret = isExport
                ? configuration.MicrosoftGraphClientSecretExport
                : configuration.MicrosoftGraphClientSecret;

            _isHybrid = isExport ? configuration.SharePointHybridExport : configuration.SharePointHybrid;
            // Uses the constructor argument rather than the property; on this path the two are
            // equal, because only the on-premise branch changes the property. When checks are off,
            // the trimmed configured URL is kept.
            _sharePointAdminUrl = checkIsSharePointTestShouldRun
                ? OneDriveHelper.GetCheckSharePointAdminUrl(Domain, IsHybrid, SharePointAdminUrl)
                : SharePointAdminUrl;

            // TopLevelDomain is derived only for non-hybrid tenants. In hybrid mode it stays null,
            // and the URL getters use configured site URLs instead.
            if (IsHybrid == false)
            {
                _topLevelDomain = OneDriveHelper.GetTopLevelDomainFromSharePointAdminUrl(SharePointAdminUrl);
            }

            _microsoftGraphTimeout = isExport
                ? configuration.MicrosoftGraphTimeoutExport
                : configuration.MicrosoftGraphTimeout;
            _microsoftGraphPageSize =
                isExport ? configuration.MicrosoftGraphPageSizeExport : configuration.MicrosoftGraphPageSize;
            _microsoftGraphRetryCount = isExport
                ? configuration.MicrosoftGraphRetryCountExport
                : configuration.MicrosoftGraphRetryCount;

            // Modern authentication requires a client id and a certificate path. The exception is
            // deprovisioning mode when MaaS settings mark authentication as certificate based. A
            // null MaasSettings makes the comparison false, so the checks still run.
            if (AuthenticationMethod == Core.ExchangeWSAuthenticationMethod.ModernAuthentication)
            {
                if (!(configuration.IsDeprovisioningMode && configuration.MaasSettings?.AuthBasedOnCertificate == true))
                {
                    ThrowIf.Argument.IsEmpty(ClientId, nameof(ClientId));
                    ThrowIf.Argument.IsEmpty(CertificatePath, nameof(CertificatePath));
                }
            }
            else
            {
                // Every other authentication method signs in with the admin password, so it must
                // be present.
                ThrowIf.Argument.IsEmpty(AdminPassword, nameof(AdminPassword));
            }
        }

        /// <summary>
        /// Copy of the constructor's check flag that the on-premise branch never clears. It alone
        /// decides whether hybrid site URLs must be configured.
        /// </summary>
        private readonly bool _validateSiteUrls;

        private string _clientIdDelegated;

        /// <summary>
        /// Mutable, unlike most settings. It is set from configuration only on the online path
        /// (null on premise) and may be replaced by callers afterwards.
        /// </summary>
        public string ClientIdDelegated
        {
            get => _clientIdDelegated;
            set => _clientIdDelegated = value;
        }

        private readonly string _clientSecret;

        /// <summary>
        /// Returns the Graph client secret read for the chosen direction; null on premise.
        /// </summary>
        public string ClientSecretDelegated => _clientSecret;

        private readonly string _azureAccountKey;

        public string AzureAccountKey => _azureAccountKey;

        private readonly string _azureAccountName;

        public string AzureAccountName => _azureAccountName;

        private readonly SharePointMigrationApiStorage _migrationApiAzureStorage;

        public SharePointMigrationApiStorage MigrationApiAzureStorage => _migrationApiAzureStorage;

        private readonly int _microsoftGraphRetryCount;

        public int MicrosoftGraphRetryCount => _microsoftGraphRetryCount;

        /// <summary>
        /// Set only on the on-premise path; null for online configurations.
        /// </summary>
        private readonly ICredentials _credentials;

        public ICredentials Credentials => _credentials;

        private readonly string _topLevelDomain;

        public string TopLevelDomain => _topLevelDomain;

        private readonly bool _isModernAuthentication;

        public bool IsModernAuthentication => _isModernAuthentication;

        private readonly int _retryCount;

        /// <summary>
        /// Timeout and RetryCount hold the on-premise values when IsSharePointOnPremise is true,
        /// and otherwise the online values for the chosen direction.
        /// </summary>
        public int RetryCount => _retryCount;

        private readonly int _timeout;

        public int Timeout => _timeout;

        private readonly bool _isHybrid;

        public bool IsHybrid => _isHybrid;

        /// <summary>
        /// May be assigned twice in the constructor: first trimmed from configuration, then
        /// possibly replaced by the value from OneDriveHelper. On premise it is the central
        /// administration URL, untrimmed.
        /// </summary>
        private readonly string _sharePointAdminUrl;

        public string SharePointAdminUrl => _sharePointAdminUrl;

        private readonly Core.Configuration _configuration;

        public Core.Configuration Configuration => _configuration;

        private readonly string _adminName;

        public string AdminUserName => _adminName;

        private readonly string _adminPassword;

        public string AdminPassword => _adminPassword;

        private readonly bool _isExport;

        public bool IsExport => _isExport;

        private readonly bool _isSharePointOnPremise;

        public bool IsSharePointOnPremise => _isSharePointOnPremise;

        private readonly Core.ExchangeWSAuthenticationMethod _authenticationMethod;

        public Core.ExchangeWSAuthenticationMethod AuthenticationMethod => _authenticationMethod;

        private readonly string _domain;

        public string Domain => _domain;

        private readonly string _certificatePassword;

        public string CertificatePassword => _certificatePassword;

        private readonly string _certificatePath;

        public string CertificatePath => _certificatePath;

        private readonly string _clientId;

        public string ClientId => _clientId;
        /// <summary>
        /// Computed on every read rather than cached, so a hybrid configuration with an empty My
        /// Site URL and checks enabled throws each time this is read.
        /// </summary>
        public string SharePointMyUrl => GetSharePointMySiteUrl();

        /// <summary>
        /// Resolves SharePoint My Site Url from  config db. Hybrid specific contains configuration for My Site dont get included in AdminUrl hence requested from config table.
        /// </summary>
        /// <returns>SharePoint My Site root url. e.g. https://tenantname-my.sharepoint.com</returns>
        private string GetSharePointMySiteUrl()
        {
            if (IsHybrid)
            {
                var mySiteUrl = _isExport
                    ? _configuration.SharePointMySitesUrlExport
                    : _configuration.SharePointMySitesUrl;

                // With checks disabled an empty URL is allowed, and the null or empty value is
                // returned as is.
                if (_validateSiteUrls && string.IsNullOrEmpty(mySiteUrl))
                {
                    throw new Core.CustomExceptions.ConfigurationCheckException(
                        "Please enter public facing OneDrive URL in the Migration Wiz Console.");
                }

                return mySiteUrl;
            }
            else
            {
                if (IsSharePointOnPremise)
                {
                    // The on-premise My Site URL is returned as configured, with no emptiness
                    // check.
                    return _configuration.SharePointOnPremiseMySiteUrlExport;
                }

                // Without this guard Tenant would return empty and the result would be a URL with
                // an empty tenant part.
                if (string.IsNullOrEmpty(SharePointAdminUrl))
                {
                    return string.Empty;
                }

                return $"https://{Tenant}-my.sharepoint.{TopLevelDomain}";
            }
        }

        /// <summary>
        /// Computed on every read, like SharePointMyUrl, and throws in the same hybrid case when
        /// the team site URL is empty.
        /// </summary>
        public string SharePointUrl => GetSharePointSiteUrl();
        
        /// <summary>
        /// Resolves SharePoint Team Site Url from  config db. Hybrid specific contains configuration for Team Site dont get included in AdminUrl hence requested from config table.
        /// </summary>
        /// <returns>SharePoint Team Site root url. e.g. https://tenantname.sharepoint.com</returns>
        private string GetSharePointSiteUrl()
        {
            if (IsHybrid)
            {
                var teamSiteUrl = _isExport
                    ? _configuration.SharePointTeamSiteUrlExport
                    : _configuration.SharePointTeamSiteUrl;

                if (_validateSiteUrls && string.IsNullOrEmpty(teamSiteUrl))
                {
                    throw new Core.CustomExceptions.ConfigurationCheckException(
                        "Please enter public SharePoint Team Site URL in the Migration Wiz Console.");
                }

                return teamSiteUrl;
            }
            else
            {
                if (IsSharePointOnPremise)
                {
                    // The on-premise team site URL is returned as configured, with no emptiness
                    // check.
                    return _configuration.SharePointOnPremiseTeamSiteUrlExport;
                }

                if (string.IsNullOrEmpty(SharePointAdminUrl))
                {
                    return string.Empty;
                }

                return $"https://{Tenant}.sharepoint.{TopLevelDomain}";
            }
        }

        private readonly int _microsoftGraphTimeout;

        public int MicrosoftGraphTimeout => _microsoftGraphTimeout;

        private readonly int _microsoftGraphPageSize;

        public int MicrosoftGraphPageSize => _microsoftGraphPageSize;

        /// <summary>
        /// Derives the tenant name from the admin URL host. The early returns come first, so Uri
        /// parsing happens only for an online, non-hybrid configuration with an admin URL, and
        /// empty configurations never throw here.
        /// </summary>
        public string Tenant
        {
            get
            {
                if (IsSharePointOnPremise)
                {
                    return string.Empty;
                }

                if (string.IsNullOrEmpty(SharePointAdminUrl))
                {
                    return string.Empty;
                }

                if (IsHybrid)
                {
                    /* in hybrid mode "tenant" is useless, because "mode" and "tenant" is opposite
                     * if we have a tenant, there is nothing we need to know about hybrid
                    */
                    return string.Empty;
                }

                var uri = new Uri(SharePointAdminUrl);

                var hostName = uri.GetComponents(UriComponents.Host, UriFormat.UriEscaped);
                // Example: host "contoso-admin.sharepoint.com" has "-admin" at index 7, so
                // Remove(7) leaves "contoso". Because the last occurrence is used,
                // "a-admin-admin.sharepoint.com" yields "a-admin".
                var i = hostName.LastIndexOf("-admin", StringComparison.OrdinalIgnoreCase);
                if (i != -1)
                {
                    return hostName.Remove(i).ToLower();
                }

                // A host with no "-admin" part, such as contoso.sharepoint.com, cannot be mapped
                // to a tenant.
                throw new ArgumentException(
                    $"Could not resolve SharePoint admin-center URI: {SharePointAdminUrl}",
                    nameof(SharePointAdminUrl));
            }
        }

        private readonly bool _isSharePointMigrationApi;
        public bool IsSharePointMigrationApi => _isSharePointMigrationApi;

        private readonly Core.AzureEnvironment _azureEnvironment;
        public Core.AzureEnvironment AzureEnvironment => _azureEnvironment;

        private readonly string _testGroupEmail;

        public string TestGroupEmail => _testGroupEmail;

        private bool _checkIsSharePointTestShouldRun;

        /// <summary>
        /// Starts as the constructor argument, is forced to false on premise, and can be changed by
        /// callers. A later change does not affect _validateSiteUrls or anything already resolved
        /// in the constructor.
        /// </summary>
        public bool CheckIsSharePointTestShouldRun
        {
            get => _checkIsSharePointTestShouldRun;
            set => _checkIsSharePointTestShouldRun = value;
        }
    }
}

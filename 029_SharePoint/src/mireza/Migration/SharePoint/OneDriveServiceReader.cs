using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Exceptions;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace mireza.Migration.SharePoint
{
    /// <summary>
    /// Class OneDriveServiceReader.
    /// </summary>
    public class OneDriveServiceReader
        : IOneDriveServiceReader
    {
        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>The logger.</value>
        internal static NLog.Logger ReaderLog = NLog.LogManager.GetLogger(nameof(OneDriveServiceReader));
        /// <summary>
        /// The admin user name
        /// </summary>
        protected readonly string _adminUserName;
        /// <summary>
        /// The service target URL
        /// </summary>
        protected string _serviceTargetUrl;
        /// <summary>
        /// The configuration
        /// </summary>
        protected IOneDriveConfig _config;
        /// <summary>
        /// The domain name
        /// </summary>
        protected string _domainName;
        /// <summary>
        /// The is sites migration
        /// </summary>
        protected bool _isSitesMigration;
        /// <summary>
        /// The request
        /// </summary>
        protected IOneDriveRest _request;
        /// <summary>
        /// The site groups
        /// </summary>
        protected readonly Dictionary<int, string> _siteGroups = new Dictionary<int, string>();
        /// <summary>
        /// The site users
        /// </summary>
        protected readonly Dictionary<int, string> _siteUsers = new Dictionary<int, string>();
        /// <summary>
        /// The library lists
        /// </summary>
        protected List<InternalSharePointList> _libraryLists = new List<InternalSharePointList>();
        /// <summary>
        /// The library types to process
        /// </summary>
        protected readonly int[] _libraryTypesToProcess = new int[] { 101, 109, 700 };
        /// <summary>
        /// The CSOM
        /// </summary>
        protected IOneDriveCsom _csom;
        /// <summary>
        /// The share point admin URL
        /// </summary>
        protected string _sharePointAdminUrl;
        /// <summary>
        /// The configuration
        /// </summary>
        protected Configuration _configuration;
        /// <summary>
        /// The share point admin service
        /// </summary>
        protected readonly ISharePointAdminService SharePointAdminService;
        /// <summary>
        /// The is google
        /// </summary>
        protected bool _isGoogle;
        /// <summary>
        /// The user identifier
        /// </summary>
        protected string _userId;
        /// <summary>
        /// The is share point on premise
        /// </summary>
        protected bool _isSharePointOnPremise;
        /// <summary>
        /// The configuration resolver
        /// </summary>
        protected readonly ConfigurationResolver _configurationResolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="OneDriveServiceReader"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="sharePointAdminService">The share point admin service.</param>
        /// <param name="adminUserName">Name of the admin user.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <param name="domainName">Name of the domain.</param>
        /// <param name="sharePointAdminUrl">The share point admin URL.</param>
        /// <param name="isSharePointOnPremise">if set to <c>true</c> [is share point on premise].</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="serviceTargetUrl">The service target URL.</param>
        public OneDriveServiceReader(Configuration configuration, ISharePointAdminService sharePointAdminService, string adminUserName, string adminPassword, string domainName, string sharePointAdminUrl, bool isSharePointOnPremise, string userId, string serviceTargetUrl)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(sharePointAdminService, "ISharePointAdminService");
            ThrowIf.Argument.IsNull(adminUserName, "adminUserName");
            ThrowIf.Argument.IsNull(adminPassword, "adminPassword");
            ThrowIf.Argument.IsNull(domainName, nameof(domainName));
            this._configuration = configuration;
            this.SharePointAdminService = sharePointAdminService;
            this._serviceTargetUrl = serviceTargetUrl;
            this._domainName = domainName;
            this._adminUserName = adminUserName;
            this._sharePointAdminUrl = sharePointAdminUrl;
            this._isSharePointOnPremise = isSharePointOnPremise;
            this._isGoogle = this._configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleApps;
            this._userId = userId;
            this._configurationResolver = new ConfigurationResolver(_configuration, true, true);
            this._csom = new OneDriveCsomClient(this._configurationResolver);
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        public IOneDriveConfig Config
        {
            get
            {
                return this._config;
            }
        }

        /// <summary>
        /// Gets the library lists.
        /// </summary>
        /// <value>The library lists.</value>
        public List<InternalSharePointList> LibraryLists
        {
            get
            {
                return this._libraryLists;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is google.
        /// </summary>
        /// <value><c>true</c> if this instance is google; otherwise, <c>false</c>.</value>
        public bool IsGoogle
        {
            get
            {
                return this._isGoogle;
            }
        }
        /// <summary>
        /// Gets the service target URL.
        /// </summary>
        /// <value>The service target URL.</value>
        public string ServiceTargetUrl
        {
            get
            {
                return _serviceTargetUrl;
            }
        }

        /// <summary>
        /// Sets up.
        /// </summary>
        /// <param name="isSitesMigration">if set to <c>true</c> [is sites migration].</param>
        /// <param name="config">The configuration.</param>
        /// <param name="isEnvironmentScan">if set to <c>true</c> [is environment scan].</param>
        /// <exception cref="OneDriveExporterException"></exception>
        public virtual void SetUp(bool isSitesMigration, IOneDriveConfig config, bool isEnvironmentScan = false)
        {
            this._isSitesMigration = isSitesMigration;
            this._config = config;
            // For personal drives the admin service may replace the config before the drive URL is
            // looked up; team sites keep the config that was passed in.
            if (!this._isSitesMigration)
            {
                this._config = this.SharePointAdminService.CheckEmailIsUserId(isSitesMigration, config);
            }

            if (!isSitesMigration)
            {
                this.GetOneDriveDetails();
            }
            else
            {
                var siteUrl = this.SetTeamSiteUrl(this._configurationResolver.SharePointUrl);
                this._config.AuthenticateUrl = siteUrl;
            }
            // Every later step uses AuthenticateUrl, so a site without one fails setup instead of
            // continuing without a REST client or libraries.
            if (!string.IsNullOrEmpty(this._config.AuthenticateUrl))
            {
                this._request = new OneDriveRestClient(this._configurationResolver);
                // An environment scan skips the user and group cache and loads only the document
                // libraries.
                if (!isEnvironmentScan)
                {
                    this.GetUsersAndGroups();
                }
                this.GetSiteLists();
            }
            else
            {
                throw new OneDriveExporterException("SharePoint tenant context not available.");
            }
        }

        /// <summary>
        /// Gets the one drive stream.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <param name="tempFile">The temporary file.</param>
        /// <param name="retryCount">The retry count.</param>
        /// <returns>Stream.</returns>
        public virtual Stream GetOneDriveStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0)
        {
            // Files with a known size between 1 byte and 10 MB are fetched without a temp file. A
            // size of zero or below, or 10 MB and more, keeps the temp file that was passed in.
            if ((document.FileSize > 0 && document.FileSize < (1024 * 1024 * 10)))
            {
                tempFile = null;
            }
            return _request.GetStream(document, from, to, tempFile, retryCount);
        }

        /// <summary>
        /// Gets the one drive stream.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="userType">The user type.</param>
        /// <param name="tempFile">The temporary file.</param>
        /// <returns>Stream.</returns>
        public virtual Stream GetOneDriveStream(InternalDocument document, UserType userType, string tempFile)
        {
            return this._csom.DownloadFileFromSharePoint(_config.AuthenticateUrl, document, userType, tempFile);
        }

        /// <summary>
        /// Gets the site groups.
        /// </summary>
        /// <param name="resourceUrl">The resource URL.</param>
        /// <returns>List&lt;OneDriveGroupCollection.Result&gt;.</returns>
        public virtual List<OneDriveGroupCollection.Result> GetSiteGroups(string resourceUrl = null)
        {
            var results = new List<OneDriveGroupCollection.Result>();
            try
            {
                ReaderLog.Debug($"Retrieving groups.");
                // The loop follows the next-page link until it is null. A response without results
                // stops early and keeps the pages already read, and any exception is logged and
                // yields the partial list instead of failing.
                while (true)
                {
                    // The default endpoint is built only for the first page; after that
                    // resourceUrl holds the next-page link.
                    resourceUrl ??= EndPoints.Group.Groups(_config.AuthenticateUrl);
                    ReaderLog.Debug("GetSiteGroups Endpoint : {resourceUrl}", resourceUrl);
                    var responseResult = _request.GetRequest(resourceUrl, 0);
                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<OneDriveGroupCollection.Data>(responseResult);
                    ReaderLog.Debug("Next Link : {nextLink}", result?.D?.Next);
                    if (result?.D?.Results == null)
                    {
                        ReaderLog.Warn("Error retrieving groups", "no data");
                        break;
                    }
                    results.AddRange(result.D.Results);
                    // do we have another page
                    if (result.D.Next == null)
                        break;
                    resourceUrl = result.D.Next;
                }
                ReaderLog.Debug("{total} groups retrieved", results.Count);
            }
            catch (Exception ex)
            {
                ReaderLog.Warn(ex, "Error retrieving groups -> [{errorMessage}], continuing.", ex.Message);
            }
            return results;
        }

        /// <summary>
        /// Gets the site users.
        /// </summary>
        /// <param name="resourceUrl">The resource URL.</param>
        /// <returns>List&lt;OneDriveUserCollection.Result&gt;.</returns>
        public virtual List<OneDriveUserCollection.Result> GetSiteUsers(string resourceUrl = null)
        {
            var results = new List<OneDriveUserCollection.Result>();

            try
            {
                ReaderLog.Debug("Retrieving users.");
                // Same paging as for groups, except that an empty next link also ends the loop.
                while (true)
                {
                    resourceUrl ??= EndPoints.User.Users(_config.AuthenticateUrl, string.Empty);
                    ReaderLog.Debug("GetSiteUsers Endpoint :{resourceUrl}", resourceUrl);
                    var responseResult = _request.GetRequest(resourceUrl, 0);
                    OneDriveUserCollection.Data result = Newtonsoft.Json.JsonConvert.DeserializeObject<OneDriveUserCollection.Data>(responseResult);
                    ReaderLog.Debug("Next Link : {nextLink}", result?.D?.Next);
                    if (result?.D?.Results == null)
                    {
                        ReaderLog.Warn("Error retrieving users", "no data");
                        break;
                    }
                    results.AddRange(result.D?.Results);
                    // do we have another page
                    if (string.IsNullOrEmpty(result.D?.Next))
                        break;
                    resourceUrl = result.D.Next;
                }
                ReaderLog.Debug("{total} users retrieved.", results.Count);
            }
            catch (Exception ex)
            {
                ReaderLog.Warn(ex, "Error retrieving users -> [{errorMessage}], continuing.", ex.Message);
            }
            return results;
        }

        /// <summary>
        /// Processes the files folders.
        /// </summary>
        /// <param name="getAllItemsArgs">The get all items arguments.</param>
        public virtual void ProcessFilesFolders(GetAllLibraryItemsArgs getAllItemsArgs)
        {
            _csom.GetAllFilesFolders(getAllItemsArgs, true);
        }

        /// <summary>
        /// Gets the one drive details.
        /// </summary>
        /// <exception cref="SharePointMigrationException"></exception>
        public void GetOneDriveDetails()
        {
            try
            {
                var url = this.SharePointAdminService.GetOneDriveSiteUrl(_config);
                if (!string.IsNullOrEmpty(url))
                {
                    // The server-relative URL is the site URL with the configured personal-site
                    // host prefix removed; AuthenticateUrl keeps the full URL.
                    this._config.ServerRelativeUrl = url.Replace(_configurationResolver.SharePointMyUrl, string.Empty);
                    this._config.AuthenticateUrl = url;
                    ReaderLog.Debug("Url {siteRelativeUrl}, AuthenticateUrl {AuthenticateUrl}", this._config.ServerRelativeUrl, this._config.AuthenticateUrl);
                }
                else
                {
                    ReaderLog.Warn("No url value for user [{userName}].", this._config.SharePointUserId);
                    // Any exception is rethrown after logging, so a missing drive always aborts
                    // setup.
                    throw new SharePointMigrationException($"User [{_serviceTargetUrl}] not found or does not have access to a One Drive instance.");
                }
            }
            catch (Exception ex)
            {
                ReaderLog.Warn(ex, "Error retrieving OneDrive data -> [{errorMessage}]", ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Gets the site lists.
        /// </summary>
        /// <exception cref="Exception"></exception>
        public virtual void GetSiteLists()
        {
            try
            {
                ReaderLog.Debug("Retrieving document libraries for site [{siteUrl}].", this._config.AuthenticateUrl);
                // A library is kept when its base template is in the fixed list or in the
                // configured on-premises template strings, which are compared as decimal text.
                // Results are appended, so calling this twice duplicates entries.
                _libraryLists.AddRange(_csom.GetLists(_config.AuthenticateUrl, false, false)
                               .Where(o => this._libraryTypesToProcess.Contains(o.BaseTemplate)
                                          || _configuration.SharePointOnPremiseDocumentLibraryBaseTemplateExport.Contains(o.BaseTemplate.ToString())));
                ReaderLog.Debug("Site [{siteUrl}] has [{libraryLists}] document libraries of the following base types [{baseTemplates}].", this._config.AuthenticateUrl, this._libraryLists.Count, string.Join(", ", this._configuration.SharePointOnPremiseDocumentLibraryBaseTemplateExport));
                if (ReaderLog.IsDebugEnabled)
                {
                    this._libraryLists.ForEach(list => ReaderLog.Debug("[{libraryName}] [{id}] with item count [{itemCount}].", list.Title, list.Id, list.ItemCount));
                }
            }
            catch (Exception ex)
            {
                ReaderLog.Warn(ex, "Error retrieving Site Lists -> [{errorMessage}], continuing.", ex.Message);
                // Although the message says it is continuing, the exception is rethrown.
                throw;
            }
        }
        /// <summary>
        /// Processes the item.
        /// </summary>
        /// <param name="getItemArgs">The get item arguments.</param>
        /// <param name="processByPath">if set to <c>true</c> [process by path].</param>
        /// <returns>InternalSharePointItem.</returns>
        public InternalSharePointItem ProcessItem(GetItemArgs getItemArgs, bool processByPath = false)
        {
            if (processByPath)
                return _csom.ProcessItemByPath(getItemArgs);
            else
                return _csom.ProcessItemById(getItemArgs);
        }

        /// <summary>
        /// Sets the URL.
        /// </summary>
        /// <param name="sharePointOnPremiseTeamSiteUrlExport">The share point on premise team site URL export.</param>
        /// <returns>System.String.</returns>
        protected string SetTeamSiteUrl(string sharePointOnPremiseTeamSiteUrlExport)
        {
            string url;
            // A full URL is used as is. Otherwise the value is treated as a site path under the
            // given base URL, with leading slashes removed. Trailing slashes are trimmed so later
            // endpoint concatenation does not double them.
            if (mireza.Common.StringUtil.IsValidUrl(this._serviceTargetUrl))
            {
                ReaderLog.Debug("Target ServiceUrl is a valid URL [{serviceTargetUrl}]", this._serviceTargetUrl);
                url = this._serviceTargetUrl;
            }
            else
            {
                ReaderLog.Debug("Target ServiceUrl is tenant name only [{serviceTargetUrl}]", this._serviceTargetUrl);
                url = sharePointOnPremiseTeamSiteUrlExport + "/" + _serviceTargetUrl.TrimStart(new char[] { '/' });
            }
            ReaderLog.Debug("Team root url set to [{serviceTargetUrl}]", _serviceTargetUrl);
            return url.TrimEnd(new char[] { '/' });
        }
        /// <summary>
        /// Gets the users and groups.
        /// </summary>
        protected void GetUsersAndGroups()
        {
            var groups = GetSiteGroups(null);
            // Ids already cached are skipped, so repeated setups do not throw on duplicate keys.
            // Users without an email are left out of the user map.
            foreach (var data in groups.Where(o => !_siteGroups.ContainsKey(o.Id)))
            {
                _siteGroups.Add(data.Id, data.LoginName);
            }
            var result = GetSiteUsers(null);
            foreach (var u in result.Where(o => !_siteUsers.ContainsKey(o.Id) && !string.IsNullOrEmpty(o.Email)))
            {
                _siteUsers.Add(u.Id, u.Email);
            }
        }
        /// <summary>
        /// Gets the files folders report.
        /// </summary>
        /// <param name="library">The library list.</param>
        /// <param name="processItem">The process item.</param>
        /// <param name="userContext">The user context.</param>
        /// <exception cref="System.ArgumentNullException">
        /// library
        /// or
        /// processItem
        /// or
        /// userContext
        /// </exception>
        protected void GetFilesFoldersReport(InternalSharePointList library, Delegates.ProcessReportItemDelegate processItem, SharePointScanProcessUserContext userContext)
        {
            ThrowIf.Argument.IsNull(library, nameof(library));
            ThrowIf.Argument.IsNull(processItem, nameof(processItem));
            ThrowIf.Argument.IsNull(userContext, nameof(userContext));
            GetAllLibraryItemsArgs getAllItemsArgs = new GetAllLibraryItemsArgs(this._configuration, library.Id.ToString(), this._config.AuthenticateUrl)
            {
                Library = library,
                ProcessReportItem = processItem,
                UserContext = userContext,
                IsEnvironmentScan = true
            };
            _csom.GetAllFilesFolders(getAllItemsArgs, true);
        }
        /// <summary>
        /// Get site local admins.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="retryCount">The retry count.</param>
        /// <returns>SharePointSiteDetail.</returns>
        protected SharePointSiteDetail GetSiteAdminsSiteTitle(string siteUrl, int retryCount = 0)
        {
            List<SharePointUser> users = new List<SharePointUser>();
            // Site admins come from the users of the current AuthenticateUrl, not from siteUrl;
            // only the title is read from siteUrl.
            var rootUsers = GetSiteUsers(null);

            if (rootUsers != null)
                rootUsers.Where(o => o.IsSiteAdmin)
                    .ToList()
                    .ForEach(o => users.Add(new SharePointUser()
                    {
                        Email = o.Email,
                        Id = o.Id,
                        LoginName = o.LoginName,
                        PrincipalType = CSOMEnumMapper.Map((Microsoft.SharePoint.Client.Utilities.PrincipalType)Enum.Parse(typeof(Microsoft.SharePoint.Client.Utilities.PrincipalType), o.PrincipalType.ToString())),
                        Title = o.Title
                    }));
            var site = _csom.GetSiteDetails(siteUrl, retryCount);
            SharePointSiteDetail dpsite = new SharePointSiteDetail
            {
                CollectionAdministrators = users,
                Title = site.Title
            };
            return dpsite;
        }


    }
}

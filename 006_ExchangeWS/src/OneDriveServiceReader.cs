/*
 * Reads a SharePoint or OneDrive site for a migration. SetUp works out the site URL the content
 * lives at, checks that the admin account is a site collection administrator, logs server details,
 * caches site groups and users, and collects the visible document libraries. Later calls depend on
 * the state SetUp fills in: OneDriveConfig.AuthenticateUrl, SiteClient, the id-to-login and
 * id-to-email maps, and SharePointLists. SetUp must therefore run first. Item reads build a set of
 * CSOM field-selector expressions and pass them, with the caller's delegates, to
 * OneDriveApi.GetAllLibraryItems_. Groups and users are read as paged JSON, following each page's
 * next link until none is returned.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using mireza.Migration.ExchangeWS;
using mireza.Migration.ExchangeWS.EnvironmentScan;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Configuration = mireza.Migration.Core.Configuration;

class OneDriveServiceReader : IOneDriveServiceReader
{
    internal static NLog.Logger Log = LogManager.GetLogger(StringTable.xp(1968635331));

    /// <summary>
    /// Internal names of fields that BuildFieldExpressions leaves out of its select clause, even
    /// when the field is not flagged ReadOnlyField.
    /// </summary>
    private static string[] READ_ONLY_PROPS = new string[] { StringTable.xp(1968635175), StringTable.xp(1968635153), StringTable.xp(1968635136) };

    /// <summary>
    /// The admin credentials are passed to every OneDriveApi, WebTransport and OneDriveHelper call
    /// this class makes.
    /// </summary>
    protected readonly string AdminPassword;
    protected readonly string AdminUser;
    /// <summary>
    /// Either a full site URL or a path relative to the configured team site URL; ResolveSiteUrl
    /// decides which, and ResolvePersonalUrl puts it in its error message.
    /// </summary>
    protected string InputUrl;
    /// <summary>
    /// Set in SetUp and possibly replaced by the object CheckEmailIsUserId returns; its
    /// AuthenticateUrl is the site that every later read targets.
    /// </summary>
    protected IOneDriveConfig OneDriveConfig;
    protected string TenantName;
    /// <summary>
    /// Holds SetUp's isSharePointOnline flag; when it is false, the config is passed through
    /// CheckEmailIsUserId.
    /// </summary>
    protected bool UseEmailUserId;
    /// <summary>
    /// Created only in SetUp, after the admin is confirmed as site collection administrator; used
    /// for downloads and for the paged group and user REST reads.
    /// </summary>
    protected WebTransport SiteClient;
    /// <summary>
    /// Created only when the export platform is not Google Drive; used for client contexts, list
    /// collections, admin checks and library item reads.
    /// </summary>
    protected OneDriveApi SharePointClient;
    protected string AdminUrl;
    protected Configuration MigrationConfiguration;
    protected bool IsGoogleMigration;
    protected string AdminDomain;
    /// <summary>
    /// Set in SetUp from the admin service. It decides which URL the profile lookup uses and
    /// whether the admin's rights on the personal site are checked.
    /// </summary>
    private bool mIsGlobalAdministrator;
    protected bool IsExport;
    private OneDriveAdminService mOneDriveAdminService;
    /// <summary>
    /// Filled by LoadGroupsAndUsers, where the first login name seen for a group id is kept; the
    /// getter returns this same dictionary, not a copy.
    /// </summary>
    protected readonly Dictionary<int, string> GroupLoginNames = new Dictionary<int, string>();
    /// <summary>
    /// Only users with a non-empty email are added; the first email seen for an id wins.
    /// </summary>
    protected readonly Dictionary<int, string> UserEmails = new Dictionary<int, string>();
    /// <summary>
    /// Filled only when the export platform is Google Drive, and only for users that have both a
    /// login name and an email.
    /// </summary>
    protected readonly Dictionary<string, string> UserEmailsByLogin = new Dictionary<string, string>();
    /// <summary>
    /// Field metadata read by BuildFieldExpressions; while it is empty, no select-clause fields
    /// come from it.
    /// </summary>
    protected List<SharePointFieldResourceCollection.Result> mResultsFields = new List<SharePointFieldResourceCollection.Result>();
    /// <summary>
    /// GetSiteLists appends to this list without clearing it, so each further call adds the
    /// libraries again.
    /// </summary>
    protected List<InternalSharePointList> SharePointLists = new List<InternalSharePointList>();
    /// <summary>
    /// Base templates that let a document library pass the GetSiteLists filter, alongside the
    /// configured on-premise template list.
    /// </summary>
    protected readonly int[] ExcludedBaseTemplates = new int[] { 101, 109, 700 };

    /// <summary>
    /// Only stores the settings and, for non-Google-Drive exports, creates the OneDriveApi client;
    /// URL resolution and permission checks wait for SetUp.
    /// </summary>
    public OneDriveServiceReader(Configuration config, string username, string password, string tenantName, string adminUrl, bool isExport, string adminDomain, string inputUrl)
    {
        MigrationConfiguration = config;
        InputUrl = inputUrl;
        TenantName = tenantName;
        AdminUser = username;
        AdminPassword = password;
        AdminUrl = adminUrl;
        IsExport = isExport;
        // The Google flag tests the import platform, while the client check below tests the export
        // platform.
        IsGoogleMigration = MigrationConfiguration.MigrationPlatformImport == MigrationPlatformImport.Google;
        AdminDomain = adminDomain;

        if (MigrationConfiguration.MigrationPlatform != MigrationPlatformExport.GoogleDrive)
        {
            SharePointClient = new OneDriveApi(MigrationConfiguration, AdminUser, AdminPassword, true, IsExport, TenantName);
        }
    }

    public IOneDriveConfig Config
    {
        get { return OneDriveConfig; }
    }

    public List<InternalSharePointList> LibraryLists
    {
        get { return SharePointLists; }
    }

    /// <summary>
    /// Empty until SetUp has loaded groups, and stays empty when SetUp is called with skipUserSetup
    /// true.
    /// </summary>
    public Dictionary<int, string> GetGroupLoginNames()
    {
        return GroupLoginNames;
    }

    public Dictionary<int, string> GetUserEmails()
    {
        return UserEmails;
    }

    public Dictionary<string, string> GetUserEmailsByLogin()
    {
        return UserEmailsByLogin;
    }

    public bool IsGoogle
    {
        get { return IsGoogleMigration; }
    }

    public bool IsGlobalAdmin()
    {
        return mIsGlobalAdministrator;
    }

    public void SetGlobalAdmin(bool value)
    {
        mIsGlobalAdministrator = value;
    }

    /// <summary>
    /// Must run before any read. The steps run in this order: admin service, optional user-id
    /// check, global-admin flag, URL resolution, personal-site admin check, site-admin check,
    /// client creation, detail log, groups and users, then libraries. Throws when AuthenticateUrl
    /// ends up null or the admin is not a site collection administrator.
    /// </summary>
    public virtual void SetUp(bool isSharePointOnline, IOneDriveConfig config, bool useEWS = false, bool skipUserSetup = false)
    {
        UseEmailUserId = isSharePointOnline;
        OneDriveConfig = config;

        mOneDriveAdminService = new OneDriveAdminService(MigrationConfiguration, AdminUser, AdminPassword, TenantName, AdminUrl, true, OneDriveConfig, useEWS);

        // From here on, the config used is whatever CheckEmailIsUserId returned, which may be a
        // different object from the one passed in.
        if (!UseEmailUserId)
            OneDriveConfig = OneDriveHelper.CheckEmailIsUserId(MigrationConfiguration, OneDriveConfig, isSharePointOnline, AdminUser, AdminPassword, TenantName, AdminUrl, true);

        SetGlobalAdmin(mOneDriveAdminService.IsGlobalAdministrator);

        // When isSharePointOnline is false, AuthenticateUrl and OneDriveFolderPath come from the
        // user's profile. A global admin queries it at the admin URL; any other account queries it
        // at MySharePointHost.
        if (!isSharePointOnline)
        {
            string url = IsGlobalAdmin() ? AdminUrl : OneDriveConfig.MySharePointHost;

            ResolvePersonalUrl(url);
        } else
        {
            // The site URL comes from InputUrl, taken as it is if valid, or appended to the
            // configured team site URL.
            string oneDriveUrl = ResolveSiteUrl(MigrationConfiguration.SharePointTeamSiteUrlExport);

            OneDriveConfig.AuthenticateUrl = oneDriveUrl;
        }

        // Every later step addresses AuthenticateUrl, so a null value stops SetUp here.
        if (null != OneDriveConfig.AuthenticateUrl)
        {
            if (IsGlobalAdmin())
            {
                // For a global admin, this makes the admin a site collection administrator of the
                // personal site when it is not one already, before the check below runs.
                Common_CheckUserProfile__(OneDriveHelper.SharePointOnlineUserId(AdminUser));
            }

            bool isSiteAdmin = OneDriveHelper.IsSiteCollectionAdministrator(MigrationConfiguration, OneDriveConfig.AuthenticateUrl, AdminUser, AdminPassword, true, TenantName);
            if (isSiteAdmin)
            {
                SiteClient = new WebTransport(MigrationConfiguration, OneDriveConfig.AuthenticateUrl, AdminUser, AdminPassword, true, false, TenantName);

                // Null makes GetSharePointDetail use AuthenticateUrl; its failures are only
                // logged, so setup continues.
                GetSharePointDetail(null);

                if (!skipUserSetup)
                {
                    // With skipUserSetup, GroupLoginNames, UserEmails and UserEmailsByLogin stay
                    // empty.
                    LoadGroupsAndUsers();
                }

                // GetSiteLists rethrows its errors, so a failure here ends SetUp.
                GetSiteLists();
            } else
            {
                throw new Exception($"The User {OneDriveConfig.AuthenticateUrl} is not a Site Collection Administrator for \"{AdminUser}\".");
            }
        } else
        {
            throw new Exception("Authenticate Url is Null.");
        }
    }

    public virtual System.IO.Stream GetOneDriveStream(InternalDocument file, long maxMemorySize, long maxFileOrChunkByteSizeToUpload, string name, int retryCount = 0)
    {
        // Files with a known size from 1 byte up to 10,485,759 bytes (under 10 × 1024 × 1024) get
        // a null name, while zero-size or larger files keep the caller's name. For example,
        // FileSize 5,000,000 gives null, and 20,000,000 keeps the name.
        if (file.FileSize > 0 && file.FileSize < 10485760L)
        {
            name = null;
        }

        return SiteClient.DownloadStream(file, maxMemorySize, maxFileOrChunkByteSizeToUpload, name, retryCount);
    }

    /// <summary>
    /// Starts from the given next link, or from the site's group endpoint when it is null. Each
    /// page's results are appended until Next is null. An exception is logged as a warning and the
    /// groups read so far are returned, so a failure gives a partial or empty list instead of an
    /// error.
    /// </summary>
    public virtual List<OneDriveGroupCollection.Result> GetSiteGroups(string nextQuery = null)
    {
        List<OneDriveGroupCollection.Result> items = new List<OneDriveGroupCollection.Result>();

        try
        {
            Log.Debug(StringTable.xp(1968635102));

            do
            {
                if (null == nextQuery)
                {
                    nextQuery = UrlFormats.GroupUrlFormats.BuildGroupPath(OneDriveConfig.AuthenticateUrl);
                }

                Log.Debug($"{nextQuery}");

                OneDriveGroupCollection.Data data = JsonConvert.DeserializeObject<OneDriveGroupCollection.Data>(SiteClient.ReadText(nextQuery, 0, true));

                Log.Debug($"{data.D.Next}");

                items.AddRange(data.D.Results);

                // A null Next marks the last page; without this break the loop has no exit.
                if (null == data.D.Next)
                    break;

                nextQuery = data.D.Next;

            } while (true);

            Log.Debug(string.Format(StringTable.xp(1968635827), items.Count));
        }
        catch (Exception exc)
        {
            Log.Warn(exc, StringTable.xp(1968635786) + exc.Message);
        }

        return items;
    }

    /// <summary>
    /// Same paging as GetSiteGroups. The first query is built by BuildPairUrl from AuthenticateUrl
    /// and "LoginName". Errors are logged and the users read so far are returned.
    /// </summary>
    public virtual List<OneDriveUserCollection.Result> GetSiteUsers(string nextQuery = null)
    {
        List<OneDriveUserCollection.Result> items = new List<OneDriveUserCollection.Result>();

        try
        {
            Log.Debug(StringTable.xp(1968635696));

            do
            {
                if (null == nextQuery)
                {
                    nextQuery = UrlFormats.QueryUrlFormats.BuildPairUrl(OneDriveConfig.AuthenticateUrl, "LoginName");
                }

                Log.Debug($"{nextQuery}");

                OneDriveUserCollection.Data data = JsonConvert.DeserializeObject<OneDriveUserCollection.Data>(SiteClient.ReadText(nextQuery, 0, true));

                Log.Debug($"{data.D.Next}");

                items.AddRange(data.D.Results);

                if (null == data.D.Next)
                    break;

                nextQuery = data.D.Next;

            } while (true);

            Log.Debug(string.Format(StringTable.xp(1968635636), items.Count));
        }
        catch (Exception exc)
        {
            Log.Warn(exc, StringTable.xp(1968635615) + exc.Message);
        }

        return items;
    }

    /// <summary>
    /// Builds selectors from mResultsFields and the requested metadata fields, then passes them to
    /// GetAllLibraryItems_ with the batch size, MapListItem and statistics. args.ItemPosition is
    /// set to null and RetryCount to 0.
    /// </summary>
    public virtual void ProcessFilesFolders(ProcessOneDriveItemDelegate progressDelegate, HashSet<string> metadataFieldSelect, int batchSizeExport, Guid libraryId, MapListItemDelegate MapListItem, PreProcessDelegate preProcessDelegate, UserStatistics userStatistics, ListItemCollectionPosition itemPosition = null, bool TestRead = false)
    {
        Expression<Func<ListItem, object>>[] metadataFieldSelectors = BuildFieldExpressions(mResultsFields, metadataFieldSelect);

        GetAllLibraryItemsArgs args = new GetAllLibraryItemsArgs(libraryId, OneDriveConfig.AuthenticateUrl);

        args.ListItemExpressions = metadataFieldSelectors;
        args.RetryCount = 0;
        args.BatchSizeExport = batchSizeExport;
        args.MapListItem = MapListItem;
        args.Statistics = userStatistics;
        args.ItemPosition = null;
        args.TestRead = TestRead;

        SharePointClient.GetAllLibraryItems_(args);
    }

    /// <summary>
    /// Uses the positional GetAllLibraryItems_ overload, passing processFilesFolders,
    /// importMonitor, hoursOffSet and limitToTopNItems straight through, with a retry count of 0.
    /// </summary>
    public virtual void ProcessFilesFolders(ProcessOneDriveItemDelegate processFilesFolders, bool hoursOffSet, IImportMonitor importMonitor, UserStatistics statistics, HashSet<string> metadataFieldSelect, Guid libraryId, MapListItemDelegate MapListItem, PreProcessDelegate preProcessDelegate, bool limitToTopNItems = true)
    {
        Expression<Func<ListItem, object>>[] metadataFieldSelectors = BuildFieldExpressions(mResultsFields, metadataFieldSelect);

        SharePointClient.GetAllLibraryItems_(OneDriveConfig.AuthenticateUrl, libraryId, hoursOffSet, metadataFieldSelectors, 0, processFilesFolders, importMonitor, statistics, MapListItem, limitToTopNItems);
    }

    /// <summary>
    /// Asks SharePointClient whether the admin is already a site collection administrator of
    /// AuthenticateUrl. If not, a new OneDriveApi adds the given user id as personal site
    /// administrator through the admin URL. AuthenticateUrl must already be set.
    /// </summary>
    public virtual void Common_CheckUserProfile__(string url)
    {
        bool isSiteCollectionAnAdministator = SharePointClient.IsUserSiteCollectionAdmin(OneDriveConfig.AuthenticateUrl, 0);

        Log.Debug($"{isSiteCollectionAnAdministator}");

        if (!isSiteCollectionAnAdministator)
        {
            Log.Debug(StringTable.xp(1968635488));
            OneDriveApi api = new OneDriveApi(MigrationConfiguration, AdminUser, AdminPassword, true, IsExport, TenantName);
            api.SetPersonalSiteCollectionAdmin_(OneDriveConfig.AuthenticateUrl, url, true, AdminUrl, 0);
            Log.Debug("+mRESTAPI.SetPersonalSiteCollectionAdmin_");
        }
    }

    /// <summary>
    /// Collects CSOM load expressions in four groups: writable fields from fieldInfo, the requested
    /// metadata fields, fixed key fields, and file and folder properties for SharePoint 2010, 2013
    /// and Online. Duplicates are not removed. For example, 3 writable fields and 2 metadata names
    /// on SharePointOnline give 3 + 2 + 7 + 10 = 22 expressions; on SharePoint2013 the same input
    /// gives 27.
    /// </summary>
    protected Expression<Func<ListItem, object>>[] BuildFieldExpressions(
        List<SharePointFieldResourceCollection.Result> fieldInfo,
        HashSet<string> metadataFieldSelect
    )
    {
        List<Expression<Func<ListItem, object>>> args = new List<Expression<Func<ListItem, object>>>();

        #region Select Clause
        if (null != fieldInfo && fieldInfo.Count > 0)
        {
            // A field is dropped when its internal name is in READ_ONLY_PROPS or its ReadOnlyField
            // flag is set; the rest are selected by internal name.
            IEnumerable<string> fields = fieldInfo
                                          .Where(c => !READ_ONLY_PROPS.Contains(c.InternalName) && !c.ReadOnlyField)
                                          .Select(ws => ws.InternalName);

            Log.Debug("Select Fields");

            foreach (string selector in fields)
            {
                // Each lambda captures the foreach variable, which C# creates fresh for each
                // iteration, so every expression keeps its own field name.
                args.Add(item => item[selector]);
            }

            Log.Debug($"Test Selector Count:: {args.Count}");
        }
        #endregion

        #region Selectors
        if (null != metadataFieldSelect && metadataFieldSelect.Count > 0)
        {
            foreach (string selector in metadataFieldSelect)
            {
                args.Add(item => item[selector]);

                Log.Debug($"Selector:: {selector}");
            }
        }
        #endregion

        #region key infos
        // These seven key selectors are added on every call, whatever the platform.
        args.Add(item => item.FileSystemObjectType);
        args.Add(ItemFieldSelector(StringTable.xp(1968678563)));
        args.Add(ItemFieldSelector(StringTable.xp(1968669134)));
        args.Add(ItemFieldSelector(StringTable.xp(1968659493)));
        args.Add(ItemFieldSelector(StringTable.xp(1968659670)));
        args.Add(ItemFieldSelector(StringTable.xp(1968661718)));
        args.Add(item => item.FieldValuesAsText);
        #endregion

        #region sharepoint file info
        // Platforms outside these three, such as SharePoint2016, get no file or folder properties
        // from this method.
        if (MigrationPlatformExport.SharePoint2013 == MigrationConfiguration.MigrationPlatform ||
            MigrationPlatformExport.SharePoint2010 == MigrationConfiguration.MigrationPlatform ||
            MigrationPlatformExport.SharePointOnline == MigrationConfiguration.MigrationPlatform
        )
        {
            args.Add(file => file.Id);
            args.Add(file => file.File.Length);
            args.Add(file => file.File.ServerRelativeUrl);
            args.Add(file => file.File.Title);

            // UniqueId, the extra field and LinkingUrl are requested only for 2013 and 2010, not
            // for Online.
            if (MigrationPlatformExport.SharePoint2013 == MigrationConfiguration.MigrationPlatform ||
                MigrationPlatformExport.SharePoint2010 == MigrationConfiguration.MigrationPlatform
               )
            {
                args.Add(file => file.File.UniqueId);
                args.Add(ItemFieldSelector(StringTable.xp(1968659793)));
                args.Add(file => file.File.LinkingUrl);
            }

            args.Add(file => file.File.Name);
            args.Add(file => file.File.ListItemAllFields.HasUniqueRoleAssignments);
            args.Add(folder => folder.Id);
            args.Add(folder => folder.Folder.ServerRelativeUrl);
            args.Add(folder => folder.Folder.Name);

            if (MigrationPlatformExport.SharePoint2013 == MigrationConfiguration.MigrationPlatform ||
                MigrationPlatformExport.SharePoint2010 == MigrationConfiguration.MigrationPlatform
               )
            {
                args.Add(folder => folder.Folder.UniqueId);
                args.Add(folder => folder.Folder.ParentFolder.UniqueId);
            }

            args.Add(folder => folder.Folder.ListItemAllFields.HasUniqueRoleAssignments);
        }
        #endregion

        return args.ToArray();
    }

    /// <summary>
    /// Reads the profile of SharePointUserId at url. Its PersonalSpace property becomes
    /// OneDriveFolderPath and PersonalUrl becomes AuthenticateUrl. Missing profile properties, or a
    /// PersonalSpace that is missing, empty or "/", throw ImportAbortedException. Every exception
    /// is logged and rethrown.
    /// </summary>
    public virtual void ResolvePersonalUrl(string url)
    {
        try
        {
            Log.Debug($"SharePointOnlineUserId: {url}/{OneDriveConfig.SharePointUserId}");

            PersonProperties properties = new OneDriveApi(MigrationConfiguration, AdminUser, AdminPassword, true, IsExport, TenantName).GetUserProfile(url, 0, OneDriveConfig.SharePointUserId);

            if (null != properties && properties.IsPropertyAvailable("UserProfileProperties"))
            {
                // When no key matches, FirstOrDefault returns a default pair whose Value is null,
                // which the next check treats like an empty path.
                KeyValuePair<string, string> path = properties.UserProfileProperties.FirstOrDefault(p => "PersonalSpace".Equals(p.Key));

                if (string.IsNullOrEmpty(path.Value) || "/".Equals(path.Value))
                {
                    Log.Warn($"User's \"/\" \"Root\"?");

                    throw new ImportAbortedException($"User {OneDriveConfig.UserEmail} might not have a one drive.");
                }

                OneDriveConfig.OneDriveFolderPath = path.Value;
                OneDriveConfig.AuthenticateUrl = properties.PersonalUrl;

                Log.Debug($"configAuthenticateUrl: {OneDriveConfig.AuthenticateUrl}");
                Log.Debug($"configOneDriveFolderPath: {OneDriveConfig.OneDriveFolderPath}");
            }
            else
            {
                Log.Warn($"No User Profile Data for: \"{OneDriveConfig.SharePointUserId}\"");

                throw new ImportAbortedException(string.Format("User {0} may not have a one drive. No User Profile Data found.", InputUrl));
            }
        }
        catch (Exception exc)
        {
            Log.Warn(exc, $"Unexecpted Error {exc.Message}");

            throw;
        }

    }

    /// <summary>
    /// Opens a client context on the given URL, or on AuthenticateUrl when null, and writes server
    /// version, platform and context details to the info log. Errors are logged only.
    /// </summary>
    public virtual void GetSharePointDetail(string showRelativeUrl = null)
    {
        try
        {
            if( null == showRelativeUrl)
            {
                showRelativeUrl = OneDriveConfig.AuthenticateUrl;
            }

            Log.Debug($"{showRelativeUrl}");

            StringBuilder builder = new StringBuilder();

            using (ClientContext context = SharePointClient.GetClientContextWebLogin(showRelativeUrl, 0))
            {
                // A library version that maps to a known platform is logged by platform name;
                // otherwise the raw version is logged.
                MigrationPlatformExport? serverVersion = OneDriveHelper.GetSharePointVersion(context.ServerLibraryVersion);

                if (serverVersion.HasValue)
                    builder.AppendLine($"Server Version: {serverVersion.ToString()}");
                else
                    builder.AppendLine($"Server Version: {context.ServerLibraryVersion}");

                builder.AppendLine($"Selected Platform: {MigrationConfiguration.MigrationPlatform}");
                builder.AppendLine($"ApplicationName: {context.ApplicationName}");
                builder.AppendLine($"AuthenticationMode: {context.AuthenticationMode.ToString()}");
                builder.AppendLine($"ServerLibraryVersion: {context.ServerLibraryVersion.ToString()}");
                builder.AppendLine($"ServerVersion: {context.ServerVersion.ToString()}");
                builder.AppendLine($"TraceCorrelationId: {context.TraceCorrelationId}");
                builder.AppendLine($"Url: {context.Url}");
                builder.AppendLine($"MaxItemsPerThrottledOperation: {context.Site.MaxItemsPerThrottledOperation}");
            }

            Log.Info($"\r\n" + builder.ToString());
        }
        catch (Exception exc)
        {
            Log.Warn(exc, $"Unexpected Error {exc.Message}");
        }
    }

    /// <summary>
    /// Keeps lists that are not hidden, are document libraries and are not catalogs, and whose base
    /// template is in ExcludedBaseTemplates or, as a string, in the configured template list. Each
    /// one becomes an InternalSharePointList appended to SharePointLists. For example, template 101
    /// passes, while 850 passes only if "850" is configured. Errors are rethrown.
    /// </summary>
    public virtual void GetSiteLists()
    {
        try
        {
            Log.Debug($"{OneDriveConfig.AuthenticateUrl}");

            Microsoft.SharePoint.Client.ListCollection lists = SharePointClient.GetSPOListCollection(OneDriveConfig.AuthenticateUrl, 0);

            List<List> items = lists.Where
                                (
                                    l => l.Hidden == false 
                                    && l.BaseType == BaseType.DocumentLibrary 
                                    && l.IsCatalog == false 
                                    && (ExcludedBaseTemplates.Contains(l.BaseTemplate) || MigrationConfiguration.SharePointOnPremiseDocumentLibraryBaseTemplateExport.Contains(l.BaseTemplate.ToString()))
                                )                                    
                                .ToList();

            Log.Debug($"{OneDriveConfig.AuthenticateUrl}-DocumentLibraries: {items.Count} ({string.Join(",", MigrationConfiguration.SharePointOnPremiseDocumentLibraryBaseTemplateExport)})");

            foreach (List item in items)
            {
                Log.Debug($"ListTitle: {item.Title} ({item.Id},{item.ItemCount})");

                InternalSharePointList library = new InternalSharePointList();
                library.BaseType = item.BaseType.ToString();
                library.DefaultViewUrl = item.DefaultViewUrl;
                library.Hidden = item.Hidden;
                library.Id = item.Id;
                library.ItemCount = item.ItemCount;
                library.Title = item.Title;
                library.Hash = item.GetHash();
                library.Created = item.Created;
                library.Modified = item.LastItemModifiedDate;
                library.BaseTemplate = item.BaseTemplate;
                library.EnableVersioning = item.EnableVersioning;
                // The CSOM role assignments are converted by OneDriveHelper into the stored form.
                library.SharePointRoleAssignment = OneDriveHelper.RoleAssignments(item.RoleAssignments.ToList());

                SharePointLists.Add(library);
            }
        }
        catch (Exception exc)
        {
            Log.Warn(exc, $"Unexpected Error {exc.Message}");

            throw;
        }

    }

    /// <summary>
    /// Reads the throttling limit for AuthenticateUrl; errors are logged and rethrown.
    /// </summary>
    public virtual uint MaxItemsPerThrottledOperation()
    {
        try
        {
            return SharePointClient.GetGetMaxItemsPerThrottledOperation(OneDriveConfig.AuthenticateUrl, 0);
        }
        catch (Exception exc)
        {
            Log.Warn(exc, $"Unexpected Error {exc.Message}");

            throw;
        }
    }

    /// <summary>
    /// A URL that IsValidUrl accepts is used as given. Otherwise leading slashes are stripped from
    /// InputUrl and it is appended to the configured URL. A trailing slash is trimmed either way,
    /// so configured "A" and input "/docs/" give "A/docs".
    /// </summary>
    protected string ResolveSiteUrl(string configSharePointTeamSiteUrlExport)
    {
        string url;

        if (OneDriveHelper.IsValidUrl(InputUrl))
        {
            Log.Debug($"+Valid URL: {InputUrl}");

            url = InputUrl;
        }
        else
        {
            Log.Debug($"+INValid URL: {InputUrl}");
            url = configSharePointTeamSiteUrlExport + "/" + InputUrl.TrimStart('/');
        }

        Log.Debug($"{InputUrl}");

        return url.TrimEnd('/');
    }

    /// <summary>
    /// Fills the three caches from GetSiteGroups and GetSiteUsers. Duplicate keys keep their first
    /// value. Because both reads swallow errors, a failed read leaves the maps partly filled
    /// without failing SetUp.
    /// </summary>
    protected void LoadGroupsAndUsers()
    {
        List<OneDriveGroupCollection.Result> groups = GetSiteGroups(null);

        for (int index = 0; index < groups.Count; index++)
        {
            OneDriveGroupCollection.Result group = groups[index];

            if (!GroupLoginNames.ContainsKey(group.Id))
                GroupLoginNames.Add(group.Id, group.LoginName);
        }

        List<OneDriveUserCollection.Result> users = GetSiteUsers(null);

        for (int index = 0; index < users.Count; index++)
        {
            OneDriveUserCollection.Result user = users[index];

            if (!UserEmails.ContainsKey(user.Id) && !string.IsNullOrEmpty(user.Email))
                UserEmails.Add(user.Id, user.Email);

            if (MigrationConfiguration.MigrationPlatform == MigrationPlatformExport.GoogleDrive &&
                !string.IsNullOrEmpty(user.Email) && !string.IsNullOrEmpty(user.LoginName) &&
                !UserEmailsByLogin.ContainsKey(user.LoginName))
            {
                UserEmailsByLogin.Add(user.LoginName, user.Email);
            }
        }
    }

    /// <summary>
    /// Fixed selector set used by ScanLibrary. Unlike BuildFieldExpressions it takes no configured
    /// fields, and it adds CheckOutType and extra named fields depending on the platform.
    /// </summary>
    private Expression<Func<ListItem, object>>[] GetMetadataFieldIncludesAndSelectorsForListExtraction()
    {
        List<Expression<Func<ListItem, object>>> args = new List<Expression<Func<ListItem, object>>>();

        #region key infos
        args.Add(item => item.FileSystemObjectType);
        args.Add(ItemFieldSelector(StringTable.xp(1968678563)));
        args.Add(ItemFieldSelector(StringTable.xp(1968669134)));
        args.Add(ItemFieldSelector(StringTable.xp(1968661718)));
        args.Add(item => item.FieldValuesAsText);
        args.Add(ItemFieldSelector(StringTable.xp(1968668989)));
        #endregion

        #region sharepoint file info
        if (MigrationPlatformExport.SharePoint2013 == MigrationConfiguration.MigrationPlatform ||
            MigrationPlatformExport.SharePoint2010 == MigrationConfiguration.MigrationPlatform ||
            MigrationPlatformExport.SharePointOnline == MigrationConfiguration.MigrationPlatform
        )
        {
            args.Add(file => file.Id);
            args.Add(file => file.File.Length);
            args.Add(file => file.File.ServerRelativeUrl);
            args.Add(file => file.File.Title);

            if (MigrationPlatformExport.SharePoint2013 == MigrationConfiguration.MigrationPlatform ||
                MigrationPlatformExport.SharePoint2010 == MigrationConfiguration.MigrationPlatform)
            {
                args.Add(file => file.File.UniqueId);
            }

            args.Add(file => file.File.CheckOutType);
            args.Add(file => file.File.Name);
            args.Add(file => file.File.ListItemAllFields.HasUniqueRoleAssignments);
            args.Add(folder => folder.Id);
            args.Add(folder => folder.Folder.ServerRelativeUrl);
            args.Add(folder => folder.Folder.Name);

            if (MigrationPlatformExport.SharePoint2013 == MigrationConfiguration.MigrationPlatform ||
                MigrationPlatformExport.SharePoint2010 == MigrationConfiguration.MigrationPlatform)
            {
                args.Add(folder => folder.Folder.UniqueId);
            }

            args.Add(folder => folder.Folder.ListItemAllFields.HasUniqueRoleAssignments);
        }
        #endregion

        // SharePoint2016 gets no file or folder properties from the block above, but gets
        // CheckOutType and five named fields here.
        if (MigrationPlatformExport.SharePoint2016 == MigrationConfiguration.MigrationPlatform)
        {
            args.Add(ItemFieldSelector(StringTable.xp(1968668989)));
            args.Add(ItemFieldSelector(StringTable.xp(1968654426)));
            args.Add(ItemFieldSelector(StringTable.xp(1968655289)));
            args.Add(ItemFieldSelector(StringTable.xp(1968668937)));
            args.Add(ItemFieldSelector(StringTable.xp(1968668953)));
            args.Add(file => file.File.CheckOutType);
        }
        else if (MigrationPlatformExport.SharePointOnline == MigrationConfiguration.MigrationPlatform)
        {
            args.Add(ItemFieldSelector(StringTable.xp(1968668989)));
            args.Add(ItemFieldSelector(StringTable.xp(1968668953)));
            args.Add(ItemFieldSelector(StringTable.xp(1968654426)));
        }

        return args.ToArray();
    }

    /// <summary>
    /// Builds item =&gt; item[fieldName] by hand as an expression tree that calls the string
    /// indexer getter get_Item. The field name is embedded as a constant node instead of being
    /// captured in a closure.
    /// </summary>
    private static Expression<Func<ListItem, object>> ItemFieldSelector(string fieldName)
    {
        ParameterExpression parameter = Expression.Parameter(typeof(ListItem), "item");

        return Expression.Lambda<Func<ListItem, object>>(
            Expression.Call(
                parameter,
                typeof(ListItem).GetMethod("get_Item", new Type[] { typeof(string) }),
                Expression.Constant(fieldName, typeof(string))
            ),
            parameter
        );
    }

    /// <summary>
    /// Rejects a null library, processItem or userContext. It then reads the library's items with
    /// the scan selectors, marked as an environment scan, starting from itemPosition with the given
    /// retry count.
    /// </summary>
    protected void ScanLibrary(int batchSize, InternalSharePointList library, ProcessReportItemDelegate processItem, SharePointScanProcessUserContext userContext, ListItemCollectionPosition itemPosition, int retryCount)
    {
        ThrowIf.Argument.IsNull(library, StringTable.xp(1968633081));
        ThrowIf.Argument.IsNull(processItem, StringTable.xp(1968633054));
        ThrowIf.Argument.IsNull(userContext, StringTable.xp(1968632894));

        Expression<Func<ListItem, object>>[] metadataFieldSelectors = GetMetadataFieldIncludesAndSelectorsForListExtraction();

        GetAllLibraryItemsArgs args = new GetAllLibraryItemsArgs(library.Id, OneDriveConfig.AuthenticateUrl);

        args.ListItemExpressions = metadataFieldSelectors;
        args.BatchSizeExport = batchSize;
        args.Library = library;
        args.ItemPosition = itemPosition;
        args.ProcessItem = processItem;
        args.UserContext = userContext;
        args.RetryCount = retryCount;
        args.IsEnvironmentScan = true;

        SharePointClient.GetAllLibraryItems_(args);
    }

    /// <summary>
    /// Users come from AuthenticateUrl, and those flagged IsSiteAdmin become administrators, while
    /// the title comes from the web at url. PrincipalType is converted by parsing its name into the
    /// CSOM enum, and Enum.Parse throws if that name does not exist there.
    /// </summary>
    protected SharePointSiteDetail GetSiteDetail(string url, int retryCount)
    {
        List<OneDriveUserCollection.Result> siteUsers = GetSiteUsers(null);
        List<SharePointUser> administrators = new List<SharePointUser>();

        if (siteUsers != null)
        {
            siteUsers.Where(u => u.IsSiteAdmin).ToList().ForEach(u =>
            {
                administrators.Add(new SharePointUser
                {
                    Email = u.Email,
                    Id = u.Id,
                    LoginName = u.LoginName,
                    PrincipalType = CSOMEnumMapper.Map((Microsoft.SharePoint.Client.Utilities.PrincipalType)Enum.Parse(typeof(Microsoft.SharePoint.Client.Utilities.PrincipalType), u.PrincipalType.ToString())),
                    Title = u.Title
                });
            });
        }

        Web web = SharePointClient.GetWeb(url, retryCount);

        return new SharePointSiteDetail { CollectionAdministrators = administrators, Title = web.Title };
    }
}

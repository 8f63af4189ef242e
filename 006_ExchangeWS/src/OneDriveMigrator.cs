/*
 * Migrates source documents into a SharePoint or OneDrive document library. InitializeOneDrive
 * resolves the destination site, either by waiting for a personal site or by finding or creating a
 * team site or sub site. It then caches the library id, site users and the items already present,
 * and ensures the extra columns. EnsureLibrary picks or creates the target library, and
 * SetCurrentDriveValues resets every per-library cache. ProcessDocument provisions folders and
 * UploadDocument uploads files. Both report through ItemResultsHelper and enqueue a SiteRecord.
 * Folders must be processed before their files, because a file is uploaded only when its folder is
 * already in pathParents and translateChodPaths.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;
using NLog;
using Newtonsoft.Json;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;

internal sealed class OneDriveMigrator
{
    #region Variables and properties

    /// <summary>
    /// Static, so every instance writes to the same named logger rather than one named after this
    /// class.
    /// </summary>
    private static Logger logger = LogManager.GetLogger("OneDriveImportProvider");

    /// <summary>
    /// Static lock, so truncation is serialized across all instances and not just within one
    /// migrator. GetRelativeUrlPaths and ValidateFolderPath both mutate the shared truncator under
    /// it.
    /// </summary>
    private static object truncatorlocker = new object();

    #region Objects as reference

    private readonly Configuration configuration;
    private readonly UserConfiguration userConfig;
    private readonly UserStatistics statContainer;
    /// <summary>
    /// Replaced by SetCurrentDriveValues for each library. Its MaxPath is derived from the length
    /// of OneDriveFolderPath, so it is only valid for the library that was current when it was set.
    /// </summary>
    private PathTruncator truncator;
    private readonly IDbAccess dbAccessDocument;
    /// <summary>
    /// Named locks used by GetUserId (keyed by user), UploadDocument (keyed by document) and
    /// EnsureFolderPath (keyed by folder path), so concurrent callers don't resolve the same user
    /// or create the same folder twice.
    /// </summary>
    private readonly MutexDriveLockManager locker;

    #endregion

    #region Emails

    /// <summary>
    /// Passed as the last argument to every OneDriveApi, WebTransport and admin service instance
    /// this class builds.
    /// </summary>
    private string ImportMail { get; set; }

    /// <summary>
    /// Besides being handed to the admin service and OneDriveConfig, this value is used as the host
    /// for the profile query when the caller is a global administrator, and it is passed to
    /// SiteExists, CreateSiteCollection and SetSiteCollectionAdmin.
    /// </summary>
    private string AccessToken { get; set; }

    #endregion

    #region Destination site

    /// <summary>
    /// Built in InitializeOneDrive and rebuilt by EnsureTeamSite for personal scopes. Its
    /// AuthenticateUrl and OneDriveFolderPath are filled during site resolution and library
    /// selection, and OneDriveFolderPath prefixes every destination path built here.
    /// </summary>
    private OneDriveConfig credential;

    /// <summary>
    /// Maps an email, title or raw user string to a site user id. CacheSiteUsers fills it in bulk
    /// and GetUserId adds single entries; reads and writes in GetUserId happen under userCacheLock.
    /// </summary>
    private Dictionary<string, int> UserProfileDictionary { get; set; } = new Dictionary<string, int>();

    /// <summary>
    /// Filled only by EnsureGroup with the login names returned by the site. GetUserId consults it
    /// first, so a name present in both dictionaries resolves to the group id.
    /// </summary>
    private Dictionary<string, int> GroupProfileDictionary { get; set; } = new Dictionary<string, int>();

    /// <summary>
    /// Destination items already in the library, keyed by the source id stored on each item (origin
    /// id column, else unique source ref). It drives skipping of existing files, hash-based change
    /// detection and the collision checks in ReserveUniqueFileName.
    /// </summary>
    private readonly Dictionary<string, SharePointItemDetail> documentFiles = new Dictionary<string, SharePointItemDetail>();

    /// <summary>
    /// Admin-side service used for the global admin check, permission checks and personal site
    /// provisioning.
    /// </summary>
    private OneDriveAdminService driveService;

    /// <summary>
    /// Performs list, library, field, folder, upload and metadata operations against the resolved
    /// site.
    /// </summary>
    private OneDriveApi oneDriveApi;

    /// <summary>
    /// REST transport bound to the resolved site URL. It is rebuilt once AuthenticateUrl is known,
    /// so every read issued before that point uses the transport created during site resolution.
    /// </summary>
    private WebTransport webTransport;

    /// <summary>
    /// Users whose EnsureUser request failed once. Later lookups return 0 immediately instead of
    /// repeating a request that already failed.
    /// </summary>
    private readonly HashSet<string> errorEnsureUsers = new HashSet<string>();

    private readonly object userCacheLock = new object();

    /// <summary>
    /// Together with internalFields and viewFields, this is only read in this class: EnsureField
    /// returns early for names in customFields, and EnsureView passes the viewFields membership as
    /// the update flag.
    /// </summary>
    private readonly HashSet<string> customFields = new HashSet<string>();

    private readonly HashSet<string> internalFields = new HashSet<string>();

    private readonly HashSet<string> viewFields = new HashSet<string>();

    /// <summary>
    /// Concurrent, case-insensitive map from a destination folder path to the unique id of the
    /// folder created by ProvisionFolder. EnsureFolderPath checks it under the per-path lock to
    /// avoid a second creation.
    /// </summary>
    private readonly ConcurrentDictionary<string, Guid> pathFolders = new ConcurrentDictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Copied from the admin service once. It decides personal site provisioning, site collection
    /// admin elevation and which host is used for profile queries.
    /// </summary>
    private bool isGlobalAdministrator;

    private bool usesClassicApi;

    /// <summary>
    /// True when a configured script id belongs to the OneDrive script set. In that case bulk site
    /// provisioning is not enqueued here, but waiting for the personal site is still allowed.
    /// </summary>
    private bool hasPowershellScripts;

    /// <summary>
    /// Counts destination items without a source id, and duplicate source ids found while caching
    /// list items.
    /// </summary>
    private int warningCount;

    /// <summary>
    /// Guid.Empty until CacheDocumentLibraryId or SetCurrentDriveValues sets it.
    /// CacheDocumentLibraryId queries the site only while it is still empty.
    /// </summary>
    private Guid documentLibraryId;

    private string documentLibraryName;

    /// <summary>
    /// Set only on the classic API branch of CacheDocumentLibraryId, where it mirrors the folder
    /// path taken from the default view URL.
    /// </summary>
    private string libraryFolderPath;

    /// <summary>
    /// Site user id of the migrating account, found by CacheSiteUsers by matching SharePointUserId
    /// against login names. It stays 0 when no user matches. It is the fallback Author/Editor value
    /// and is passed to every metadata update.
    /// </summary>
    private int userProfileId;

    /// <summary>
    /// Maps a source folder path to its resolved destination path. ResolveFolderPath answers from
    /// it first, which is how files find the folder their parent folder document was mapped to.
    /// </summary>
    private Dictionary<string, string> translateChodPaths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    #endregion

    #region Class members

    /// <summary>
    /// Source documents keyed as GetDocumentKeys describes (id or original location).
    /// SetDocumentsByPath replaces the reference, and SetCurrentDriveValues clears it.
    /// </summary>
    private Dictionary<string, InternalDocument> documents = new Dictionary<string, InternalDocument>();

    /// <summary>
    /// Destination folder path to folder unique id, case-insensitive. UploadDocument uploads a file
    /// only when its target folder is a key here or the path is the root.
    /// </summary>
    private readonly Dictionary<string, Guid> pathParents = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Destination path to item detail, case-insensitive. Lookup values, the parent walk in
    /// ResolveParentFolders and the SiteRecord priority all read item ids from it.
    /// </summary>
    private readonly Dictionary<string, SharePointItemDetail> cachedPathItems = new Dictionary<string, SharePointItemDetail>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Lookup metadata whose target paths were not yet migrated, grouped by the path of the item
    /// that referenced them.
    /// </summary>
    private readonly Dictionary<string, List<SharePointMetaData>> lookupReprocess = new Dictionary<string, List<SharePointMetaData>>();

    /// <summary>
    /// Folder path to the full user list computed for it. GetSharingInfo compares a child's users
    /// against its parent's entry to choose the inheritance mode.
    /// </summary>
    private readonly Dictionary<string, List<RoleHelper.UserRoleEntry>> cachedPermissions = new Dictionary<string, List<RoleHelper.UserRoleEntry>>();

    private readonly Dictionary<string, string> sharingLinks = new Dictionary<string, string>();

    /// <summary>
    /// Folder paths whose metadata UpdateFoldersMetadata already applied. ProvisionFolder's
    /// existing-folder branch skips metadata for them.
    /// </summary>
    private readonly HashSet<string> reProcessStreams = new HashSet<string>();

    /// <summary>
    /// Document ids whose folder metadata was applied. ApplyFolderMetadata returns early for them,
    /// so each folder document is updated once per library.
    /// </summary>
    private readonly HashSet<string> reProcessObjects = new HashSet<string>();

    /// <summary>
    /// Folder paths rejected by ValidateFolderPath for length. UploadDocument reports a distinct
    /// status for files whose target folder is listed here.
    /// </summary>
    private readonly HashSet<string> reProcessFolders = new HashSet<string>();

    /// <summary>
    /// Destination file paths handed out by ReserveUniqueFileName, compared case-insensitively, so
    /// two documents never receive the same truncated path.
    /// </summary>
    private readonly HashSet<string> truncatedPath = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    #endregion

    #region Document libraries

    /// <summary>
    /// Visible, non-catalog document libraries ordered by creation time. It is filled only on the
    /// multi-library branch of InitializeOneDrive. EnsureLibrary removes and re-adds entries as
    /// libraries are re-tagged.
    /// </summary>
    private List<List> documentLibraries;

    /// <summary>
    /// Maps the vti_level root folder property, which holds a source library id, to a library.
    /// CacheLevelDocLibraries only adds missing keys, so a key never moves to another library once
    /// set.
    /// </summary>
    private Dictionary<string, List> documentLibrariesDictionary;

    private char[] pathSeparator = { '/' };

    #endregion

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="OneDriveMigrator" /> class.
    /// </summary>
    /// <param name="config">The configuration.</param>
    /// <param name="userConfig">User migration configuration.</param>
    public OneDriveMigrator(Configuration config, string appId, string appSecret, string email,
        string accessToken, UserConfiguration userConfig, string overrideMicrosoft365host = null)
    {
        this.userConfig = userConfig;
        this.configuration = config;
        // The drive name keys statistics, the document database, the named locks and every result
        // report made by this instance.
        this.driveName = this.userConfig.ImportName;

        this.AccessToken = accessToken;
        this.AppId = appId;
        this.AppSecret = appSecret;
        this.ImportMail = email;

        // Created here so library queries work before InitializeOneDrive builds the site-specific
        // services.
        this.oneDriveApi = new OneDriveApi(
                  this.configuration,
                  this.AppId,
                  this.AppSecret,
                  false,
                  false,
                  this.ImportMail);

        this.locker = new MutexDriveLockManager();

        this.truncator = new PathTruncator();

        // Per-drive statistics container. The status text shown while waiting for sites and
        // creating libraries is written to it.
        this.statContainer = StatisticsManager.GetUserStatistics(this.configuration, this.driveName);
        // Database access for InternalDocument records of this drive, opened without a semaphore.
        // ItemResultsHelper writes every item result through it.
        this.dbAccessDocument = DbAccessFactory.Create(
            this.configuration,
            typeof(InternalDocument),
            this.driveName,
            true,
            useSemaphore: false);
        // Despite its field name, it holds the Microsoft 365 host override. EnsureTeamSite uses it
        // as the site URL for non-MyDrive objects, and ValidateSiteLength skips every length check
        // while it is set.
        this.accessTokenOverride = overrideMicrosoft365host;
    }

    private readonly string accessTokenOverride;

    #endregion

    #region Properties

    private string AppSecret { get; set; }

    private string AppId { get; set; }

    private string driveName;

    #endregion

    #region Methods

    public int GetWarningCount()
    {
        return warningCount;
    }

    private void SetWarningCount(int value)
    {
        warningCount = value;
    }

    public bool UsesClassicApi()
    {
        return usesClassicApi;
    }

    private void SetUsesClassicApi(bool value)
    {
        usesClassicApi = value;
    }

    public bool IsGlobalAdmin()
    {
        return isGlobalAdministrator;
    }

    private void SetGlobalAdmin(bool value)
    {
        isGlobalAdministrator = value;
    }

    /// <summary>
    /// Returns the live list instance. It stays null unless the multi-library branch of
    /// InitializeOneDrive ran.
    /// </summary>
    public List<List> GetLibraries()
    {
        return documentLibraries;
    }

    /// <summary>
    /// Connects to the destination site and caches its libraries, users, items and columns.
    /// </summary>
    /// <param name="useAccessToken">Whether the destination is resolved as a site instead of a personal drive</param>
    public void InitializeOneDrive(bool useAccessToken)
    {
        // Stored first because CacheDocumentLibraryId and the branch below read it. True selects
        // the site (classic) path, false the personal drive path.
        SetUsesClassicApi(useAccessToken);

        this.credential = new OneDriveConfig(
            this.ImportMail, this.driveName, this.AccessToken, useAccessToken, configuration.SharePointHybrid, this.configuration.SharePointMySitesUrl, configuration.SharePointTeamSiteUrl);

        this.driveService = new OneDriveAdminService(
            this.configuration,
            this.AppId,
            this.AppSecret,
            this.ImportMail,
            this.AccessToken,
            false,
            this.credential,
            false);

        // Read once here. Later decisions on provisioning and admin elevation use this cached
        // value.
        SetGlobalAdmin(this.driveService.IsGlobalAdministrator);

        // Any overlap between the configured script ids and the OneDrive script ids counts, even a
        // single id.
        this.hasPowershellScripts = this.configuration.PowershellScriptIds.Intersect(OneDriveConstants.ONEDRIVE_POWERSHELL_SCRIPT_IDS).Any();

        if (!UsesClassicApi())
        {
            logger.Debug(string.Format(StringTable.Get(1968617546), this.hasPowershellScripts, this.configuration.SharePointProvisionOneDriveSite));

            // Bulk provisioning is requested only when it is configured, the caller is a global
            // admin and no script handles provisioning; otherwise EnsurePersonalSite just waits or
            // aborts.
            if (this.configuration.SharePointProvisionOneDriveSite && IsGlobalAdmin() && !this.hasPowershellScripts)
            {
                EnsureSiteEnqueueBulk(this.credential.UserEmail);
            }

            // Fills AuthenticateUrl and OneDriveFolderPath on the credential once the profile
            // reports a OneDrive URL.
            EnsurePersonalSite();
        }
        else
        {
            EnsureTeamSite();
        }

        // Both site resolvers set AuthenticateUrl on success, so a null value here means no
        // destination was found and the import is aborted.
        if (this.credential.AuthenticateUrl != null)
        {
            // Rebuilt against the resolved site. Every REST read below (library id, fields, items,
            // users) goes through this transport.
            this.webTransport = new WebTransport(this.configuration, this.credential.AuthenticateUrl, this.AppId, this.AppSecret, false, false, this.ImportMail);
            this.driveService.CheckSiteCollectionPermissions(this.credential.AuthenticateUrl);

            // Online destinations whose source is not SharePoint use one library chosen by name.
            // On-premise destinations and SharePoint sources load every library and leave the
            // choice to EnsureLibrary.
            if (!this.configuration.IsSharePointOnPremise() && this.configuration.MigrationPlatform != MigrationPlatformExport.SharePoint)
            {
                // MyDrive imports use GivenName as the library name and team drives or Teams use
                // the configured default; an empty name throws. Other object types leave
                // documentLibraryName unset.
                if (this.userConfig.ObjectType == UserType.MyDrive)
                {
                    this.documentLibraryName = this.userConfig.GivenName;
                    if (string.IsNullOrEmpty(this.documentLibraryName))
                    {
                        throw new Exception(StringTable.Get(1968618488));
                    }
                }
                else if (this.userConfig.ObjectType == UserType.TeamDrive || this.userConfig.ObjectType == UserType.Teams)
                {
                    this.documentLibraryName = this.configuration.SharePointDefaultDocumentLibraryName;
                    if (string.IsNullOrEmpty(this.documentLibraryName))
                    {
                        throw new Exception(StringTable.Get(1968618360));
                    }
                }

                // The order matters: the note fields, the item cache and the sharing columns all
                // need documentLibraryId. The item cache must be filled before any upload so
                // existing items are skipped.
                CacheDocumentLibraryId();
                EnsureNoteField(StringTable.Get(1968669767), this.documentLibraryId);
                EnsureNoteField(StringTable.Get(1968669776), this.documentLibraryId);
                EnsureNoteField(StringTable.Get(1968659625), this.documentLibraryId);
                CacheListItems(this.documentLibraryId, null);
                CacheSiteUsers(null);
                EnsureSharingColumns();
                // Reserves room for the library folder path plus a separator. Example: a
                // 40-character OneDriveFolderPath gives a MaxPath of 389 - 40 - 1 = 348.
                this.truncator.MaxPath = 389 - this.credential.OneDriveFolderPath.Length - 1;
            }
            else
            {
                // Ordered oldest first, so when several libraries carry the same vti_level value,
                // CacheLevelDocLibraries maps it to the oldest one.
                this.documentLibraries = this.oneDriveApi.GetLists(this.credential.AuthenticateUrl, 0)
                    .Where(i => i.Hidden == false && i.BaseType == BaseType.DocumentLibrary && i.IsCatalog == false)
                    .OrderBy(o => o.Created)
                    .ToList();

                // Rebuilt here and then kept for the life of the instance; EnsureLibrary only adds
                // keys to it.
                this.documentLibrariesDictionary = new Dictionary<string, List>();
                this.CacheLevelDocLibraries();
                CacheSiteUsers(null);

                // In personal-drive mode the library is resolved immediately. In site mode the id
                // is set later by EnsureLibrary through SetCurrentDriveValues.
                if (!useAccessToken)
                {
                    CacheDocumentLibraryId();
                    EnsureSharingColumns();
                    EnsureNoteField(StringTable.Get(1968669767), this.documentLibraryId);
                    EnsureNoteField(StringTable.Get(1968669776), this.documentLibraryId);
                    EnsureNoteField(StringTable.Get(1968659625), this.documentLibraryId);
                }
            }
        }
        else
        {
            logger.Warn(StringTable.Get(1968618160));
            throw new ImportAbortedException(StringTable.Get(1968618160));
        }

        logger.Debug(string.Format(StringTable.Get(1968618112), this.credential));
    }

    /// <summary>
    /// Enqueues to create a personal site for the specified user
    /// </summary>
    /// <param name="userEmail">User email</param>
    private void EnsureSiteEnqueueBulk(string userEmail)
    {
        // Without an education license, creation is requested only when the profile's OneDriveUrl
        // property is missing or empty. With one, creation is always enqueued. Errors are logged
        // and rethrown so InitializeOneDrive stops.
        try
        {
            if (!this.configuration.SharePointEducationLicense)
            {
                var results = this.driveService.GetOneDriveSiteDetails(userEmail).UserProfileProperties.Results.FirstOrDefault(i => "OneDriveUrl".Equals(i.Key));

                if (results == null || string.IsNullOrEmpty(results?.Value))
                {
                    statContainer.Status = StringTable.Get(1968608983);
                    this.driveService.CreatePersonalSiteEnqueueBulk(userEmail);
                }
            }
            else
            {
                statContainer.Status = StringTable.Get(1968608983);
                this.driveService.CreatePersonalSiteEnqueueBulk(userEmail);
            }
        }
        catch (Exception ex)
        {
            logger.Error(ex, $"[OneDriveImportProvider.EnsureUserSiteEnqueueBulk] - {ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Gets the personal file path.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>The personal file path</returns>
    private string GetPersonalFilePath(SharePointFileModels.FileSystemEntry item)
    {
        // Type 0 is a file and any other value is treated as a folder.
        string fileRef = item.FileSystemObjectType == 0 ? item.File.ServerRelativeUrl : item.Folder.ServerRelativeUrl;

        // Assumes the server-relative URL starts with OneDriveFolderPath. Example: folder path
        // "/personal/u/Documents" and URL "/personal/u/Documents/A/b.txt" give "/A/b.txt". The
        // library root itself yields "" because "/" is trimmed.
        fileRef = fileRef.Remove(0, this.credential.OneDriveFolderPath.Length);
        fileRef =
            fileRef.StartsWith("/")
                ? fileRef
                : "/" + fileRef;
        return fileRef.TrimEnd(this.pathSeparator);
    }

    #endregion

    #region Site Migration

    /// <summary>
    /// Waits for the personal site of the user and gets its host and folder.
    /// </summary>
    private void EnsurePersonalSite()
    {
        try
        {
            logger.Debug(StringTable.Get(1968610149));

            // A global admin queries through the access token host, while other callers go through
            // the user's own personal host.
            string personalHost = IsGlobalAdmin() ? this.AccessToken : this.credential.MySharePointHost;

            var transport = new WebTransport(this.configuration, personalHost, this.AppId, this.AppSecret, false, false, this.ImportMail);
            // Profile lookup URL for the user's SharePoint id on the chosen host. Each poll below
            // re-reads it.
            var profileUrl = UrlFormats.QueryUrlFormats.BuildEncodedUrl(personalHost, this.credential.SharePointUserId);
            bool profileFound = false;
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            this.statContainer.UpdateStatus(StringTable.Get(1968610116), MigrationState.Running);

            // Polls until the configured timeout (in milliseconds). Each not-ready round waits 30
            // seconds, so a 600000 ms timeout allows about 20 rounds.
            while (stopwatch.Elapsed < TimeSpan.FromMilliseconds(this.configuration.SharePointProvisionSitesTimeoutCheck))
            {
                logger.Debug(StringTable.Get(1968609954) + profileUrl);
                var profile = JsonConvert.DeserializeObject<OneDriveUserProfile.Data>(transport.ReadText(profileUrl, 0, true));

                // No profile properties means the user is unknown and the import aborts at once.
                // Properties with zero results abort as well.
                if (profile.Details.UserProfileProperties != null)
                {
                    profileFound = true;

                    if (profile.Details.UserProfileProperties.Results.Count > 0)
                    {
                        var oneDriveUrl = profile.Details.UserProfileProperties.Results.FirstOrDefault(i => "OneDriveUrl".Equals(i.Key));

                        // A missing or empty OneDriveUrl, or one equal to a fixed table string,
                        // means the personal site isn't ready. A non-admin fails at once, and an
                        // admin waits only when provisioning or scripts are enabled.
                        if (oneDriveUrl == null || string.IsNullOrEmpty(oneDriveUrl.Value) || StringTable.Get(1968610034).Equals(oneDriveUrl.Value))
                        {
                            if (!IsGlobalAdmin())
                            {
                                throw new Exception(string.Format(StringTable.Get(1968610029), this.AppId));
                            }

                            logger.Warn(StringTable.Get(1968609872));

                            if (!this.configuration.SharePointProvisionOneDriveSite && !this.hasPowershellScripts)
                            {
                                throw new ImportAbortedException(StringTable.Get(1968608697));
                            }

                            if (oneDriveUrl != null && StringTable.Get(1968610034).Equals(oneDriveUrl.Value))
                            {
                                logger.Debug(StringTable.Get(1968608641));
                                this.statContainer.UpdateStatus(StringTable.Get(1968608727), MigrationState.Running);
                            }
                            else
                            {
                                logger.Debug(StringTable.Get(1968608575));
                                this.statContainer.UpdateStatus(StringTable.Get(1968608629), MigrationState.Running);
                            }

                            // Blocks the calling thread for 30 seconds before the next poll, the
                            // same effect as a sleep.
                            Thread.CurrentThread.Join(30000);
                            continue;
                        }

                        // The folder path is the OneDriveUrl plus a fixed library segment, and the
                        // site URL comes from PersonalUrl; both are needed by every later request.
                        this.credential.OneDriveFolderPath = oneDriveUrl.Value + StringTable.Get(1968693200);
                        this.credential.AuthenticateUrl = profile.Details.PersonalUrl;
                        logger.Debug(StringTable.Get(1968608607) + this.credential.AuthenticateUrl);
                        logger.Debug(StringTable.Get(1968608435) + this.credential.OneDriveFolderPath);
                        break;
                    }

                    logger.Warn(StringTable.Get(1968608409));
                    throw new ImportAbortedException(StringTable.Get(1968608477));
                }
                else
                {
                    logger.Warn(StringTable.Get(1968608303));
                    throw new ImportAbortedException(string.Format(StringTable.Get(1968609211), this.credential.UserEmail));
                }
            }

            // Reached after the loop ends. A found profile that never yielded a URL aborts here.
            // With a zero timeout the loop never runs, nothing throws, and InitializeOneDrive's
            // null check on AuthenticateUrl decides instead.
            if (string.IsNullOrEmpty(this.credential.AuthenticateUrl) & profileFound)
            {
                throw new ImportAbortedException(string.Format(StringTable.Get(1968609262), this.AppId));
            }
        }
        catch (Exception ex)
        {
            logger.Warn(ex, StringTable.Get(1968608923) + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Resolves the destination site, creating the site or sub site when allowed.
    /// </summary>
    private void EnsureTeamSite()
    {
        // Derives the site name, scope, sub-site flag and URLs from the drive name, family name
        // and object type.
        var site = new SiteLocation2(this.driveName, this.userConfig.FamilyName, this.userConfig.ObjectType);

        // For MyDrive the site scope picks the base URL: Personal waits for the user's personal
        // site, TeamSite uses the configured team site URL, and any other scope uses
        // SharePointHost.
        if (this.userConfig.ObjectType == UserType.MyDrive)
        {
            if (this.configuration.SharePointTeamSiteUrl.Length == 0)
            {
                logger.Warn(StringTable.Get(1968615761));
                throw new ArgumentException(StringTable.Get(1968615594), StringTable.Get(1968615648));
            }

            if (site.Type == SiteLocation.SiteScope.Personal)
            {
                // The credential is rebuilt in site mode before EnsurePersonalSite, so the
                // personal site URL it finds lands on this new instance.
                this.credential = new OneDriveConfig(this.ImportMail, site.UserImportName, this.AccessToken, true, this.configuration.SharePointHybrid, this.configuration.SharePointMySitesUrl, this.configuration.SharePointTeamSiteUrl);
                EnsurePersonalSite();
                site.ComputeSiteUrls(this.credential.AuthenticateUrl);
            }
            else if (site.Type == SiteLocation.SiteScope.TeamSite)
            {
                site.ComputeSiteUrls(this.configuration.SharePointTeamSiteUrl);
            }
            else
            {
                site.ComputeSiteUrls(this.credential.SharePointHost);
            }

            logger.Debug(string.Format(StringTable.Get(1968615620), site));
        }
        else
        {
            // Teams and team drives take the URL from the host override unchanged, with no URL
            // computation.
            site.SiteUrl = this.accessTokenOverride;
        }

        // A global admin that is not yet site collection admin makes the app admin first, so the
        // creation branches below are allowed.
        bool isSiteAdmin = OneDriveHelper.IsSiteCollectionAdministrator(this.configuration, this.credential.SharePointHost, this.AppId, this.AppSecret, false, this.ImportMail);

        if (!isSiteAdmin && IsGlobalAdmin())
        {
            this.oneDriveApi.SetSiteCollectionAdmin(this.credential.SharePointHost, this.AppId, true, this.AccessToken, 0);
            isSiteAdmin = true;
        }

        // Sub sites can only be created once the parent site answers, so the parent's HTTP status
        // is polled until the timeout.
        if (site.SubSite)
        {
            ValidateSiteLength(site);

            if (site.Type == SiteLocation.SiteScope.Personal)
            {
                this.webTransport = new WebTransport(this.configuration, this.credential.AuthenticateUrl, this.AppId, this.AppSecret, false, false, this.ImportMail);
            }
            else
            {
                this.webTransport = new WebTransport(this.configuration, this.credential.SharePointHost, this.AppId, this.AppSecret, false, false, this.ImportMail);
            }

            bool subSiteCreated = false;
            bool siteExists = false;
            bool parentFound = false;
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // Loop exit: break once the sub site exists, an exception on a disallowed state, or
            // the timeout.
            while (stopwatch.Elapsed < TimeSpan.FromMilliseconds(this.configuration.SharePointProvisionSitesTimeoutCheck))
            {
                var status = this.webTransport.GetStatusCode(site.ParentSiteUrl, 0);
                logger.Debug(StringTable.Get(1968615485), status, stopwatch.ElapsedMilliseconds, TimeSpan.FromMilliseconds(this.configuration.SharePointProvisionSitesTimeoutCheck));

                // A missing parent is treated as not yet provisioned and is polled again after the
                // wait.
                if (status == HttpStatusCode.NotFound)
                {
                    this.statContainer.Status = StringTable.Get(1968615541);
                    logger.Debug(StringTable.Get(1968615517) + site.ParentSiteUrl);
                }
                else if (status == HttpStatusCode.NotFound || status == HttpStatusCode.Unauthorized || status == HttpStatusCode.Forbidden)
                {
                    this.statContainer.Status = StringTable.Get(1968616357);
                    logger.Debug(StringTable.Get(1968616328) + site.ParentSiteUrl);
                }
                else if (status == HttpStatusCode.OK)
                {
                    parentFound = true;

                    if (!siteExists)
                    {
                        this.statContainer.Status = StringTable.Get(1968616414);
                        logger.Debug(StringTable.Get(1968616251));
                        siteExists = this.oneDriveApi.SubSiteExists(site.ParentSiteUrl, site.SiteUrl, 0);
                    }

                    // Creation is attempted at most once per call because of subSiteCreated. The
                    // next round re-queries existence, since siteExists is re-checked while it is
                    // false.
                    if ((!siteExists && !subSiteCreated && this.configuration.SharePointProvisionOneDriveSite) & isSiteAdmin)
                    {
                        this.statContainer.Status = StringTable.Get(1968616192);
                        logger.Debug(StringTable.Get(1968616315) + site.SiteUrl);
                        this.oneDriveApi.CreateSubSite(site.ParentSiteUrl, site, 0);
                        logger.Debug(StringTable.Get(1968616286) + site.SiteUrl);
                        this.statContainer.Status = StringTable.Get(1968616097);
                        subSiteCreated = true;
                    }
                    else if (!siteExists)
                    {
                        if (!this.configuration.SharePointProvisionOneDriveSite)
                        {
                            if (!isSiteAdmin)
                            {
                                throw new Exception(string.Format(StringTable.Get(1968616180), site.SiteUrl, this.AppId));
                            }

                            throw new Exception(string.Format(StringTable.Get(1968616040), site.SiteUrl));
                        }

                        if (!isSiteAdmin)
                        {
                            throw new Exception(string.Format(StringTable.Get(1968614897), this.AppId, this.credential.SharePointHost));
                        }
                    }

                    // Only an existing sub site ends the loop. A site that was just created still
                    // waits one round before it is found.
                    if (siteExists)
                    {
                        break;
                    }
                }
                else
                {
                    throw new Exception(StringTable.Get(1968614658) + status);
                }

                // Waits 30 seconds between status polls, including after a creation.
                Thread.CurrentThread.Join(30000);
            }

            // Distinguishes a parent that never answered OK from a parent that answered but whose
            // sub site never appeared.
            if (!siteExists && !parentFound)
            {
                throw new Exception(StringTable.Get(1968614763));
            }

            if (!siteExists)
            {
                throw new Exception(StringTable.Get(1968614571));
            }
        }
        else
        {
            // Root site collection path. A global admin checks existence and may create the
            // collection; other callers can only probe the URL.
            ValidateSiteLength(site);

            if (IsGlobalAdmin())
            {
                var api = new OneDriveApi(this.configuration, this.AppId, this.AppSecret, false, false, this.ImportMail);
                bool exists = api.SiteExists(site.SiteUrl, this.AccessToken, 0);

                // Creation happens only when provisioning is enabled; a missing site without it
                // throws.
                if (!exists && this.configuration.SharePointProvisionOneDriveSite)
                {
                    var stopwatch = new Stopwatch();
                    stopwatch.Start();
                    logger.Debug(StringTable.Get(1968614647) + site.SiteUrl);
                    this.statContainer.UpdateStatus(StringTable.Get(1968614635), MigrationState.Running);
                    api.CreateSiteCollection(this.AccessToken, site.SiteUrl, site.Name, this.AppId, 0);
                    logger.Debug(string.Format(StringTable.Get(1968614607), 0, 1), site.SiteUrl, stopwatch.Elapsed);
                }
                else if (!exists)
                {
                    throw new Exception(site.SiteUrl + StringTable.Get(1968614417));
                }
            }
            else
            {
                // A non-admin cannot create sites, so 404 and 403 abort the import. Any other
                // status is accepted and the URL is used as is.
                this.webTransport = new WebTransport(this.configuration, this.credential.SharePointHost, this.AppId, this.AppSecret, false, false, this.ImportMail);
                var status = this.webTransport.GetStatusCode(site.SiteUrl, 0);

                if (status == HttpStatusCode.NotFound)
                {
                    throw new ImportAbortedException(StringTable.Get(1968615328));
                }

                if (status == HttpStatusCode.Forbidden)
                {
                    throw new ImportAbortedException(StringTable.Get(1968615300));
                }
            }
        }

        // Every successful path ends here. InitializeOneDrive relies on AuthenticateUrl being set
        // to tell success from failure.
        this.credential.AuthenticateUrl = site.SiteUrl;
    }

    /// <summary>
    /// Checks that the site url does not exceed the allowed length
    /// </summary>
    /// <param name="site">Site location</param>
    private void ValidateSiteLength(SiteLocation2 site)
    {
        // With a host override set, the site URL is taken as given and no length limit is checked.
        if (string.IsNullOrEmpty(this.accessTokenOverride))
        {
            // The limits 136 (site collection) and 255 (sub site) are only passed to the messages.
            // The decision itself comes from IsValidTeamSiteLength.
            if (!site.IsValidTeamSiteLength && !site.SubSite)
            {
                logger.Warn(StringTable.Get(1968615391), 136, site.ValidTeamSiteLength);
                throw new ImportAbortedException(string.Format(StringTable.Get(1968615264), 136, site.SiteUrl.Length, site.ValidTeamSiteLength));
            }

            if (!site.IsValidTeamSiteLength && site.SubSite)
            {
                logger.Warn(StringTable.Get(1968615161), 255, site.ValidTeamSiteLength);
                throw new ImportAbortedException(string.Format(StringTable.Get(1968614922), 255, site.SiteUrl.Length, site.ValidTeamSiteLength));
            }
        }
    }

    #endregion

    #region Cache

    /// <summary>
    /// Gets the document user identifier.
    /// </summary>
    /// <param name="users">The users.</param>
    /// <param name="principalType">Type of the principal.</param>
    /// <returns>Return the user id</returns>
    private int GetUserId(string users, string principalType)
    {
        // Two locks are taken: the named drive lock keyed by the user string, then the in-process
        // userCacheLock. The dictionary checks and the add stay atomic for the same user.
        int userId = 0;

        using (this.locker.AquireLock(new InternalDocument(this.configuration, this.driveName), null,
                                      this.configuration.MigrationPlatform, users))
        lock (this.userCacheLock)
        {
            // A name cached as both group and user resolves to the group id.
            if (this.UserProfileDictionary.ContainsKey(users) || this.GroupProfileDictionary.ContainsKey(users))
            {
                var ret = this.GroupProfileDictionary.ContainsKey(users)
                              ? this.GroupProfileDictionary[users]
                              : this.UserProfileDictionary[users];
                logger.Debug(
                    $"[GetUserId] - '{users}' found in '{this.credential.AuthenticateUrl}' is '{ret}'");
                return ret;
            }

            logger.Debug(StringTable.Get(1968607679) + users + StringTable.Get(1968607619) + this.credential.AuthenticateUrl + StringTable.Get(1968684826));

            // Only positive ids are cached. Failures leave no dictionary entry, but EnsureUser's
            // error set stops repeated requests.
            userId = this.EnsureUser(users, this.credential.AuthenticateUrl, principalType);

            if (userId > 0)
            {
                logger.Debug(
                    $"[GetUserId] - '{users}' found in '{this.credential.AuthenticateUrl}' is '{userId}'");
                this.UserProfileDictionary.Add(users, userId);
                return userId;
            }

            logger.Warn(StringTable.Get(1968607538) + users + StringTable.Get(1968684826));
        }

        return 0;
    }

    /// <summary>
    /// Ensures the user in the destination site.
    /// </summary>
    /// <param name="user">The user.</param>
    /// <param name="siteUrl">The site url.</param>
    /// <param name="principalType">Type of the principal.</param>
    /// <returns>The user id, or 0 when the user could not be ensured</returns>
    private int EnsureUser(string user, string siteUrl, string principalType)
    {
        int userId;

        // A user that failed once returns 0 without a new request, for the life of this instance.
        if (!this.errorEnsureUsers.Contains(user))
        {
            siteUrl = UrlFormats.ItemUrlFormats.BuildItemPath(siteUrl);
            var logonInfo = new ShareModels.LogonUserInfo();

            // For one fixed scope the user string is sent as the logon name unchanged. Otherwise
            // it is converted to a SharePoint Online claims login first.
            if (principalType == StringTable.Get(1968639262))
            {
                logonInfo.LogonName = user;
            }
            else
            {
                logonInfo.LogonName = OneDriveHelper.SharePointOnlineUserId(user);
            }

            try
            {
                // Null properties are left out of the JSON body, and the site user id is read from
                // the response envelope.
                var body = JsonConvert.SerializeObject(logonInfo, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                userId = JsonConvert.DeserializeObject<UserJsonModels.UserEnvelope>(this.webTransport.SendBody(siteUrl, body, WebTransport.UpdateMode.None, 0)).Data.Id;
            }
            catch (Exception ex)
            {
                logger.Warn(ex, StringTable.Get(1968612012) + user + StringTable.Get(1968611976));
                // Remembered so later calls skip the request. The caller receives 0 and treats the
                // user as unresolved.
                this.errorEnsureUsers.Add(user);
                userId = 0;
            }
        }
        else
        {
            logger.Warn(StringTable.Get(1968612033) + user + StringTable.Get(1968611899));
            return 0;
        }

        return userId;
    }

    /// <summary>
    /// Caches the document libraries by their level key.
    /// </summary>
    private void CacheLevelDocLibraries()
    {
        // Rescans every library each call and only adds missing keys. After a library is
        // re-tagged, a key already mapped keeps its earlier library.
        foreach (List docLib in this.documentLibraries)
        {
            var haveValue = docLib.RootFolder.Properties.FieldValues.Any(i => i.Key.Equals("vti_level"));
            var vtiLevel = string.Empty;

            if (haveValue)
            {
                vtiLevel = docLib.RootFolder.Properties[("vti_level")].ToString();
            }

            if (!string.IsNullOrEmpty(vtiLevel))
            {
                // The first library seen for a level wins. Because the list is ordered oldest
                // first on load, that is the oldest library with that tag.
                if (!this.documentLibrariesDictionary.ContainsKey(vtiLevel))
                {
                    this.documentLibrariesDictionary.Add(vtiLevel, docLib);
                }
            }
        }
    }

    /// <summary>
    /// Caches the users of the destination site.
    /// </summary>
    /// <param name="url">Next page url, or null to start</param>
    private void CacheSiteUsers(string url)
    {
        // Pages through site users with the Next link until it is null. Errors are only logged, so
        // initialization continues with whatever was cached.
        try
        {
            logger.Debug(StringTable.Get(1968607514));

            while (true)
            {
                if (url == null)
                {
                    url = UrlFormats.QueryUrlFormats.BuildPairUrl(this.credential.AuthenticateUrl, string.Empty);
                }

                logger.Debug(StringTable.Get(1968607608) + url);
                var users = JsonConvert.DeserializeObject<OneDriveUserCollection.Data>(this.webTransport.ReadText(url, 0, true));
                logger.Debug(StringTable.Get(1968607564) + users.D.Next);

                // Principal types 1 and 4 are users and security groups in the SharePoint
                // PrincipalType enumeration. Distribution lists and SharePoint groups are ignored.
                foreach (var user in users.D.Results.Where(i => i.PrincipalType == 1 || i.PrincipalType == 4))
                {
                    if (!string.IsNullOrEmpty(this.credential.SharePointUserId) && this.credential.SharePointUserId.Equals(user.LoginName, StringComparison.OrdinalIgnoreCase))
                    {
                        this.userProfileId = user.Id;
                    }

                    // Keyed by email, with the title as fallback only when the email is already
                    // present. A null email makes ContainsKey throw, which ends caching through
                    // the outer catch.
                    if (!this.UserProfileDictionary.ContainsKey(user.Email))
                    {
                        this.UserProfileDictionary.Add(user.Email, user.Id);
                    }
                    else if (!this.UserProfileDictionary.ContainsKey(user.Title))
                    {
                        this.UserProfileDictionary.Add(user.Title, user.Id);
                    }
                }

                if (users.D.Next == null)
                {
                    break;
                }

                url = users.D.Next;
            }

            logger.Debug(string.Format(StringTable.Get(1968607381), this.UserProfileDictionary.Count));
        }
        catch (Exception ex)
        {
            logger.Warn(ex, StringTable.Get(1968607479) + ex.Message);
        }
    }

    /// <summary>
    /// Caches the items already present in the destination document library.
    /// </summary>
    /// <param name="listId">Document library id</param>
    /// <param name="url">Next page url, or null to start</param>
    private void CacheListItems(Guid listId, string url)
    {
        // Pages through the library items. Each item with a source id is registered through
        // CacheItem; items without one are only counted as warnings.
        try
        {
            logger.Debug(StringTable.Get(1968608253));

            while (true)
            {
                if (url == null)
                {
                    // The first page URL is built from the site and list id; later pages follow
                    // the Next link returned by the service.
                    url = UrlFormats.ObjectUrlFormats.BuildGuidFieldList(this.credential.AuthenticateUrl, listId);
                }

                logger.Debug(StringTable.Get(1968608218) + url);
                var items = JsonConvert.DeserializeObject<SharePointFileModels.ResponseEnvelope>(this.webTransport.ReadText(url, 0, true));
                logger.Debug(string.Format(StringTable.Get(1968608021), items.Data.Results.Count, items.Data.Next));

                foreach (var item in items.Data.Results)
                {
                    var serverRelativeUrl = string.Empty;

                    try
                    {
                        if (item != null)
                        {
                            var path = GetPersonalFilePath(item);
                            var itemId = GetItemId(item);
                            var size = GetFileSize(item);
                            var uniqueId = GetFolderUniqueId(item);
                            serverRelativeUrl = GetServerRelativeUrl(item);

                            // The origin id column takes precedence over the unique source ref.
                            // Items with neither are not linked to any source document.
                            if (!string.IsNullOrEmpty(item.ZenroVoOriginId))
                            {
                                CacheItem(serverRelativeUrl, item.ZenroVoOriginId, path, itemId, size, item.FileHash, item.FileSystemObjectType, uniqueId);
                            }
                            else if (!string.IsNullOrEmpty(item.UniqueSourceRef))
                            {
                                CacheItem(serverRelativeUrl, item.UniqueSourceRef, path, itemId, size, item.FileHash, item.FileSystemObjectType, uniqueId);
                            }
                            else
                            {
                                SetWarningCount(GetWarningCount() + 1);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure on a single item, including a duplicate path thrown by
                        // CacheItem, aborts the import; a partial cache would make later skip
                        // decisions unreliable.
                        logger.Warn(ex, StringTable.Get(1968608100) + serverRelativeUrl + StringTable.Get(1968663923) + ex.Message);
                        throw new ImportAbortedException(StringTable.Get(1968608075));
                    }
                }

                if (items.Data.Next == null)
                {
                    break;
                }

                url = items.Data.Next;
            }
        }
        catch (ImportAbortedException)
        {
            // Abort exceptions pass through unchanged, so the per-item failure above is not
            // swallowed by the general handler.
            throw;
        }
        catch (Exception ex)
        {
            logger.Warn(ex, StringTable.Get(1968607897) + ex.Message);

            // A failure whose message contains a fixed table string ends caching quietly with what
            // was read. Any other failure aborts.
            if (ex.Message != null && !ex.Message.Contains(StringTable.Get(1968607962)))
            {
                throw new ImportAbortedException(StringTable.Get(1968607768));
            }
        }
    }

    /// <summary>
    /// Any non-zero object type is read as a folder.
    /// </summary>
    private static string GetServerRelativeUrl(SharePointFileModels.FileSystemEntry item)
    {
        if (item.FileSystemObjectType != 0)
        {
            return item.Folder.ServerRelativeUrl;
        }

        return item.File.ServerRelativeUrl;
    }

    /// <summary>
    /// Only type 1 (folder) carries a unique id. Files and other types return null, which CacheItem
    /// cannot parse as a Guid.
    /// </summary>
    private static string GetFolderUniqueId(SharePointFileModels.FileSystemEntry item)
    {
        if (item.FileSystemObjectType != 1)
        {
            return null;
        }

        return item.Folder.UniqueId;
    }

    /// <summary>
    /// Folders report size 0. File sizes come from the file's length.
    /// </summary>
    private static long GetFileSize(SharePointFileModels.FileSystemEntry item)
    {
        if (item.FileSystemObjectType != 0)
        {
            return 0;
        }

        return item.File.Length;
    }

    /// <summary>
    /// List item ids come from the folder's or the file's list item fields, depending on the object
    /// type.
    /// </summary>
    private static int GetItemId(SharePointFileModels.FileSystemEntry item)
    {
        if (item.FileSystemObjectType != 0)
        {
            return item.Folder.ListItemAllFields.Id;
        }

        return item.File.ListItemAllFields.Id;
    }

    /// <summary>
    /// Caches a destination item, keeping the oldest item when the source is found twice
    /// </summary>
    private void CacheItem(string serverRelativeUrl, string key, string path, int itemId, long size, string hash, int objectType, string uniqueId)
    {
        // Depth is computed from the full server-relative URL and stored only in the item detail.
        int depth = PathHelper.GetFolderDepth(serverRelativeUrl);

        // First sighting of a source id. A repeat means two destination items came from the same
        // source document.
        if (!this.documentFiles.ContainsKey(key))
        {
            this.documentFiles.Add(key, CreateItemDetail(key, path, itemId, size, depth, hash));
        }
        else
        {
            bool keepExisting = true;
            var existing = this.documentFiles[key];

            // The lower list item id wins. Example: existing id 12 and new id 7 replace the entry
            // and drop the old path caches; existing 12 and new 20 keep the entry and return after
            // the warning.
            if (itemId < existing.ItemId)
            {
                keepExisting = false;
                this.documentFiles[key] = CreateItemDetail(key, path, itemId, size, depth, hash);

                // The losing item's path entries are removed so the winner can register its own
                // paths below without tripping the duplicate-path checks.
                if (objectType == 1 && this.pathParents.ContainsKey(existing.DestinationPath))
                {
                    this.pathParents.Remove(existing.DestinationPath);
                }

                if (this.cachedPathItems.ContainsKey(existing.DestinationPath))
                {
                    this.cachedPathItems.Remove(existing.DestinationPath);
                }
            }

            logger.Warn(StringTable.Get(1968607854), existing.DestinationPath, existing.Depth, existing.ItemId, path, depth, itemId, key, keepExisting ? StringTable.Get(1968606484) : StringTable.Get(1968606501));
            SetWarningCount(GetWarningCount() + 1);

            if (keepExisting)
            {
                return;
            }
        }

        // Folders register their path and unique id in pathParents. An id that fails to parse
        // leaves the folder unregistered, so files under it are not uploaded.
        if (objectType == 1)
        {
            if (!this.pathParents.ContainsKey(path))
            {
                Guid folderId;
                if (Guid.TryParse(uniqueId, out folderId))
                {
                    this.pathParents.Add(path, folderId);
                }
            }
            else
            {
                logger.Debug(StringTable.Get(1968606490), path, this.pathParents[path], uniqueId);
                // Two source documents mapped to the same folder path is treated as an
                // inconsistent cache. CacheListItems turns this into an import abort.
                throw new Exception(StringTable.Get(1968606552) + path);
            }
        }

        // Every cached path must be unique. A second item at the same path throws, and
        // CacheListItems aborts.
        if (!this.cachedPathItems.ContainsKey(path))
        {
            this.cachedPathItems.Add(path, new SharePointItemDetail { ItemId = itemId, DestinationPath = path, DocumentId = key });
            return;
        }

        logger.Debug(StringTable.Get(1968606399), path, this.cachedPathItems[path].ToString(), new SharePointItemDetail { ItemId = itemId, DestinationPath = path, DocumentId = key }.ToString());
        throw new Exception(StringTable.Get(1968606455) + path);
    }

    private static SharePointItemDetail CreateItemDetail(string key, string path, int itemId, long size, int depth, string hash)
    {
        return new SharePointItemDetail { ItemId = itemId, Hash = hash, DestinationPath = path, Size = size, DocumentId = key, Depth = depth };
    }

    #endregion

    #region Migration

    /// <summary>
    /// Resolves or creates the destination document library.
    /// </summary>
    /// <param name="document">The drive.</param>
    public void EnsureLibrary(SharePointDocumentLibrary document)
    {
        logger.Debug($"MigrateDocumentLibrary: {document.Name}, {document.Id}");

        // Null is rejected here. document.Id must also parse as a Guid, otherwise the next check
        // throws.
        if (document == null)
        {
            throw new ArgumentNullException(nameof(document));
        }

        var libraryId = Guid.NewGuid();

        if (!Guid.TryParse(document.Id, out libraryId))
        {
            throw new Exception(StringTable.Get(1968618041));
        }

        // Get the target document library
        var library = GetTargetDocumentLibrary();

        // Resolution order: the GivenName library for single-path MyDrive, then id match,
        // vti_level tag, default library template, untagged title match, tagged title match (new
        // suffixed library), Teams channel title, and finally creation. Each adopted library is
        // re-tagged with vti_level set to the source id.
        if (library == null)
        {
            // A destination library whose own id equals the source id is used as is, without
            // re-tagging.
            if (documentLibraries.Any(i => i.Id.ToString() == document.Id))
            {
                logger.Debug($"MigrateDocumentLibrary: {document.Name}, {document.Id} found in internal collection");
                library = documentLibraries.FirstOrDefault(i => i.Id.ToString() == document.Id);
            }
            else if (documentLibrariesDictionary.ContainsKey(document.Id))
            {
                // Found through its vti_level tag. The library is re-tagged only when its title
                // differs from the source name.
                logger.Debug($"MigrateDocumentLibrary: {document.Name}, {document.Id} found in internal Dictionary");

                library = documentLibrariesDictionary[document.Id];

                if (library == null)
                {
                    throw new ArgumentNullException(nameof(library));
                }

                // Re-tagging replaces the list entry with the returned library and rescans levels,
                // so the cached title and properties stay current.
                if (!library.Title.Equals(document.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    logger.Debug($"MigrateDocumentLibrary: Titles are diferent in local cache '{library.Title}' vs '{document.Name}' - '{document.Id}'");

                    documentLibraries.Remove(library);

                    library = oneDriveApi.EnsureDocumentLibraryByName(
                        this.credential.AuthenticateUrl,
                        document, library.Id, 0,
                        new Dictionary<string, string> { ["vti_level"] = document.Id });

                    documentLibraries.Add(library);
                    this.CacheLevelDocLibraries();
                }
            }
            else if (documentLibraries.Any(i => i.BaseTemplate == 700 && document.IsDefault))
            {
                // Used only when the source library is the default one and some library has
                // template 700. The oldest such library is adopted and tagged with the source id.
                library = documentLibraries.OrderBy(o => o.Created).FirstOrDefault(i => i.BaseTemplate == 700);

                if (library == null)
                {
                    throw new ArgumentNullException(nameof(library));
                }

                logger.Debug(StringTable.Get(1968616790), library.Title, document.Name, document.Id);

                documentLibraries.Remove(library);

                library = oneDriveApi.EnsureDocumentLibraryByName(
                    this.credential.AuthenticateUrl,
                    document, library.Id, 0,
                    new Dictionary<string, string> { ["vti_level"] = document.Id });

                documentLibraries.Add(library);
                this.CacheLevelDocLibraries();
            }
            else if (documentLibraries.Any(i => i.Title.Equals(document.Name, StringComparison.InvariantCultureIgnoreCase)
                                                && !i.RootFolder.Properties.FieldValues.Any(k => k.Key.Equals("vti_level"))))
            {
                // Adopts the oldest library with the same title that carries no tag yet, so an
                // untagged existing library is reused instead of creating a copy.
                logger.Debug($"MigrateDocumentLibrary: {document.Name}, {document.Id} found in Title collection, using it");

                library = documentLibraries.OrderBy(o => o.Created).FirstOrDefault(i => i.Title.Equals(document.Name, StringComparison.InvariantCultureIgnoreCase));

                if (library == null)
                {
                    throw new ArgumentNullException(nameof(library));
                }

                documentLibraries.Remove(library);

                library = oneDriveApi.EnsureDocumentLibraryByName(
                    this.credential.AuthenticateUrl,
                    document, library.Id, 0,
                    new Dictionary<string, string> { ["vti_level"] = document.Id });

                documentLibraries.Add(library);
                this.CacheLevelDocLibraries();
            }
            else if (documentLibraries.Any(i => i.Title.Equals(document.Name, StringComparison.InvariantCultureIgnoreCase)
                                                && i.RootFolder.Properties.FieldValues.Any(k => k.Key.Equals("vti_level"))))
            {
                // A same-titled library already carries a tag for another source, so a new library
                // is created with a suffixed name.
                logger.Debug($"MigrateDocumentLibrary: {document.Name}, {document.Id} not found in internal collection, looking for tag 'vti_level' with an empty value");

                // One underscore per existing same-titled library. Example: two libraries titled
                // "Docs" give the name "Docs__".
                var count = documentLibraries.Where(i => i.Title.Equals(document.Name, StringComparison.InvariantCultureIgnoreCase)).Count();

                if (count >= 1)
                {
                    logger.Debug(StringTable.Get(1968617360), count, document.Name, document.Id);

                    var suffix = string.Empty;
                    for (int i = 0; i < count; i++)
                    {
                        suffix += "_";
                    }

                    // Keeps the original name and id so the created library is tagged with the
                    // source id, not with the suffixed name.
                    var original = new SharePointDocumentLibrary { Id = document.Id, Name = document.Name };
                    document.Name = document.Name + suffix;
                    logger.Debug(StringTable.Get(1968617453), document.Name, original.Name, original.Id);

                    library = ProvisionDocumentLibrary(document, original);
                }
            }
            else if (this.userConfig.ObjectType == UserType.Teams && this.userConfig.ProcessChannels)
            {
                // Channel libraries are looked up by title first and created only when no library
                // with that title exists.
                library = oneDriveApi.GetListByTitle(this.credential.AuthenticateUrl, document.Name, 0);

                if (library == null)
                {
                    library = ProvisionDocumentLibrary(document, null);
                }
            }
            else
            {
                // No existing library matched, so a new one is created and tagged.
                library = ProvisionDocumentLibrary(document, null);
            }
        }
        else
        {
            // The target library from GetTargetDocumentLibrary is always re-tagged with the source
            // id, whatever its current tag.
            logger.Debug(StringTable.Get(1968617249), document.Name, library.Title, document.Id, library.Id);

            documentLibraries.Remove(library);

            library = oneDriveApi.EnsureDocumentLibraryByName(
                this.credential.AuthenticateUrl,
                document, library.Id, 0,
                new Dictionary<string, string> { ["vti_level"] = document.Id });

            documentLibraries.Add(library);
            this.CacheLevelDocLibraries();
        }

        // Office 365 group libraries only reset the per-library state. Columns and the item cache
        // are set up only for other libraries.
        if (!document.IsOffice365Group)
        {
            SetCurrentDriveValues(library);
            EnsureSharingColumns();
            EnsureNoteField(StringTable.Get(1968669767), library.Id);
            EnsureNoteField(StringTable.Get(1968669776), library.Id);
            EnsureNoteField(StringTable.Get(1968659625), library.Id);
            CacheListItems(library.Id, null);
            return;
        }

        SetCurrentDriveValues(library);
    }

    /// <summary>
    /// Creates a new document library and tags it with the source library id
    /// </summary>
    /// <param name="library">Library to create</param>
    /// <param name="original">Source library when the created one was renamed</param>
    /// <returns>The created library</returns>
    private List ProvisionDocumentLibrary(SharePointDocumentLibrary library, SharePointDocumentLibrary original)
    {
        // The status is switched while the library is created and restored afterwards, but only
        // when creation returns a library.
        logger.Debug(StringTable.Get(1968617120), library.Name, library.Id);

        var previousStatus = this.statContainer.Status;
        this.statContainer.UpdateStatus(StringTable.Get(1968617215) + library.Name + StringTable.Get(1968680542), MigrationState.Running);

        // Created under library.Name, which EnsureLibrary may have suffixed with underscores.
        var created = oneDriveApi.CreateDocumentLibrary(this.credential.AuthenticateUrl, library.Name, 0);

        if (created == null)
        {
            throw new Exception(StringTable.Get(1968617177));
        }

        this.statContainer.UpdateStatus(previousStatus, MigrationState.Running);
        logger.Debug(StringTable.Get(1968617000), created.Title, created.Id, library.Name, library.Id);

        // With a renamed library the tag must carry the original source id, so the original
        // descriptor replaces the renamed one.
        if (original != null)
        {
            library = original;
        }

        // Tags the new library with vti_level set to the source library id, so later runs find it
        // through documentLibrariesDictionary.
        created = oneDriveApi.EnsureDocumentLibraryByName(
            this.credential.AuthenticateUrl,
            library, created.Id, 0,
            new Dictionary<string, string> { ["vti_level"] = library.Id });

        if (created == null)
        {
            throw new ArgumentNullException(StringTable.Get(1968617055));
        }

        // Added to the list and the level map is rescanned, so later calls in the same run find
        // the library too.
        documentLibraries.Add(created);
        this.CacheLevelDocLibraries();
        return created;
    }

    private Microsoft.SharePoint.Client.List GetTargetDocumentLibrary()
    {
        Microsoft.SharePoint.Client.List library = null;

        // Applies only to MyDrive with exactly one semicolon-separated documents path. Example:
        // "A;B" has two entries, so this returns null and EnsureLibrary's other strategies apply.
        if (this.userConfig.DocumentsPath.Split(
                        new[] { ';' },
                        StringSplitOptions.RemoveEmptyEntries).Count() == 1
                        && this.userConfig.ObjectType == UserType.MyDrive)
        {
            // Get DocLib associated with the user
            library = this.documentLibraries.FirstOrDefault(i => this.IsDefaultMyDriveDoclib(i));

            if (library == null)
            {
                // Single-path MyDrive requires a library titled like GivenName (case-insensitive);
                // without one the whole library resolution fails.
                throw new Exception($"Could not find a document library that matches the provided Given name '{this.userConfig.GivenName}'");
            }
        }

        return library;
    }

    private void SetCurrentDriveValues(List drive)
    {
        // Every path, id and permission cache belongs to one library, so all of them are cleared
        // before switching. Because Clear is called on the stored instance, a dictionary handed to
        // SetDocumentsByPath is emptied too.
        this.documents.Clear();
        this.pathFolders.Clear();
        this.pathParents.Clear();
        this.cachedPathItems.Clear();
        this.lookupReprocess.Clear();
        this.cachedPermissions.Clear();
        this.sharingLinks.Clear();

        this.reProcessStreams.Clear();
        this.reProcessObjects.Clear();
        this.reProcessFolders.Clear();
        this.truncatedPath.Clear();
        this.translateChodPaths.Clear();
        this.documentFiles.Clear();

        logger.Debug($"[SetCurrentDriveValues] - Document Library - Using '{drive.Id}' as the destination Document Library");

        this.documentLibraryId = drive.Id;
        // The folder path is derived from the default view URL and title. Every later target path
        // and length check is based on it.
        this.credential.OneDriveFolderPath = OneDriveHelper.GetPathFromView(drive.DefaultViewUrl, drive.Title);

        logger.Debug(string.Format(StringTable.Get(1968615694), drive.Id));

        // We need to recalculate the char truncation
        this.truncator = new PathTruncator();

        // Example: a 30-character folder path gives MaxPath 389 - 30 - 1 = 358.
        this.truncator.MaxPath = 389 - this.credential.OneDriveFolderPath.Length - 1;
    }

    private bool IsDefaultMyDriveDoclib(List d)
    {
        // Case-insensitive title match against GivenName.
        return this.userConfig.GivenName.Equals(d.Title, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Migrates the document.
    /// </summary>
    /// <param name="document">Internal document</param>
    /// <param name="uploadedDocumentList">Uploaded documents</param>
    /// <param name="streamGetter">Stream to download the file</param>
    /// <param name="driveFileHashGet">Refreshes the source file hash.</param>
    public void UploadDocument(
        InternalDocument document, List<UploadedDocument> uploadedDocumentList,
        DisposableStreamGetter streamGetter, GetRefreshedSourceFileHash driveFileHashGet)
    {
        // Set only for email content, which is held in memory. The finally block disposes it only
        // in that case.
        Stream documentStream = null;
        bool disposeStream = false;

        try
        {
            // The per-document lock is held for the whole resolve, upload and report sequence.
            using (this.locker.AquireLock(document, null, this.configuration.MigrationPlatform, null))
            {
                var folderPath = string.Empty;

                // Google Drive files may sit in several parents, so one destination folder has to
                // be chosen.
                if (this.configuration.MigrationPlatform == MigrationPlatformExport.Google && document.StreamType == DocumentLocationType.GoogleDrive)
                {
                    // With no parents the id falls back to "/", which is not expected to be a
                    // document key, so the else branch uses the document's own folder names.
                    var parentId = document.ParentFolders != null && document.ParentFolders.Count > 0 ? document.ParentFolders.First() : "/";

                    // Parents equal to a fixed table string are dropped before the lookup.
                    if (document.ParentFolders != null && document.ParentFolders.Count > 1)
                    {
                        var parentPaths = new Dictionary<string, string>();
                        var parents = document.ParentFolders.Where(i => StringTable.Get(1968640262) != i).ToList();
                        var missingParents = new List<string>(parents.Count);

                        foreach (var parent in parents)
                        {
                            if (this.documents.ContainsKey(parent))
                            {
                                parentPaths[parent] = GetFolderPath(this.documents[parent]);
                            }
                            else
                            {
                                missingParents.Add(parent);
                                logger.Warn(StringTable.Get(1968613775) + parent);
                            }
                        }

                        // All parents unknown is an error, because no destination folder can be
                        // chosen.
                        if (missingParents.Count == parents.Count)
                        {
                            throw new Exception(StringTable.Get(1968613842) + string.Join(StringTable.Get(1968695491), missingParents));
                        }

                        // The deepest known parent wins. Example: parents at "/X" (2 parts) and
                        // "/X/Y/Z" (4 parts) select "/X/Y/Z". The document is rewritten to that
                        // single parent.
                        var deepestParent = parentPaths.OrderByDescending(i => i.Value.Split('/').Count()).First();
                        folderPath = deepestParent.Value;
                        parentId = deepestParent.Key;
                        document.FolderNames = new List<string> { folderPath };
                        document.ParentFolders = new List<string> { parentId };
                        logger.Debug(StringTable.Get(1968613670), parentId, folderPath);
                    }
                    else if (!string.IsNullOrEmpty(parentId) && this.documents.ContainsKey(parentId))
                    {
                        // A single known parent supplies the folder path, which replaces the
                        // document's folder names.
                        folderPath = GetFolderPath(this.documents[parentId]);
                        logger.Debug(StringTable.Get(1968613739), parentId, folderPath);
                        document.FolderNames = new List<string> { folderPath };
                    }
                    else
                    {
                        // Unknown parent, so the path comes from the document's own folder names.
                        folderPath = GetFolderPath(document);
                    }
                }
                else
                {
                    folderPath = GetFolderPath(document);
                }

                bool isChanged = false;
                // For files this only succeeds for root, email streams or a path already in
                // translateChodPaths. Other files get null and fail below until their folder
                // document has been processed.
                folderPath = ResolveFolderPath(document, folderPath, ref isChanged, null, null, null);

                // An unresolved folder path means the file's folder has not been mapped yet.
                if (string.IsNullOrEmpty(folderPath))
                {
                    throw new Exception(StringTable.Get(1968613520));
                }

                string fileName;
                string localFolderPath;
                string truncatedFolderPath;

                // Produces the final file name (resolved, truncated and reserved), the folder path
                // without the root slash, and the truncated folder.
                this.GetRelativeUrlPaths(document, folderPath, out fileName, out localFolderPath, out truncatedFolderPath);

                SharePointItemDetail parentItem;

                // Change detection runs first. A changed file has its old item deleted and skips
                // the already-migrated branch, so it is uploaded again.
                if (!HandleForceRemigration(document) && OneDriveExtensions.TryGetSharepointItem(this.documentFiles, document, out parentItem))
                {
                    ItemResultsHelper.ProcessResults(
                            this.configuration,
                            this.dbAccessDocument,
                            this.statContainer,
                            new[] { new BatchResult(document.Id, (int)HttpStatusCode.Created,
                            StringTable.Get(1968613629), string.Format(StringTable.Get(1968613574), document.OriginalLocation), document.Hash) },
                            MessageType.SHAREPOINT_MIGRATE_ITEM,
                            new ImportMessageBase[] { new ImportMessageBase(document.Id, 0) },
                            this.driveName,
                            false,
                            false);
                }
                else if (!OneDriveValidation.ValidFileSize(this.configuration, document))
                {
                    // Size is checked before the extension, so an oversized file with a blocked
                    // extension is reported as a size skip.
                    this.ProcessFileSkip(document);
                }
                else if (!OneDriveValidation.ValidExtension(document.FileName, this.configuration))
                {
                    ItemResultsHelper.ProcessResults(
                            this.configuration,
                            this.dbAccessDocument,
                            this.statContainer,
                            new[] { new BatchResult(document.Id, (int)HttpStatusCode.InternalServerError,
                            StringTable.Get(1968613431), string.Format(StringTable.Get(1968613396), StringUtil.GetExtensionSafe(document.FileName), document.OriginalLocation), null) },
                            MessageType.SHAREPOINT_MIGRATE_ITEM,
                            new ImportMessageBase[] { new ImportMessageBase(document.Id, 0) },
                            this.driveName,
                            false,
                            false);
                }
                else
                {
                    // The truncated folder is used only when truncation is configured, and the
                    // same choice is made in EnsureDocumentFolders.
                    var targetFolder = this.configuration.SharePointTruncateFolder ? truncatedFolderPath : localFolderPath;

                    // Email content has no separately migrated folder documents, so its folders
                    // are ensured here and its bytes uploaded from memory.
                    if (document.StreamType == DocumentLocationType.EmailMessage || document.StreamType == DocumentLocationType.EmailAttachment)
                    {
                        EnsureDocumentFolders(document, folderPath, localFolderPath, truncatedFolderPath);
                        documentStream = new MemoryStream(document.FileBytes);
                        disposeStream = true;
                    }

                    // Uploads need a known destination folder. Files whose folder was never
                    // provisioned are reported as failures instead of being uploaded to a wrong
                    // path.
                    if (this.pathParents.ContainsKey(targetFolder) || folderPath.Equals("/"))
                    {
                        try
                        {
                            UploadDocumentContent(document, documentStream, uploadedDocumentList, folderPath, fileName, targetFolder, streamGetter, driveFileHashGet);
                        }
                        catch (Exception ex)
                        {
                            // Only hashed-stream errors are retried, and only when a hash
                            // refresher was supplied. Other errors go to the outer handler.
                            if (driveFileHashGet == null || !WebRequestHelper.IsHashedStreamException(ex))
                            {
                                throw;
                            }

                            // One retry after refreshing the source hash and size. A second
                            // failure is logged and reported by the outer catch.
                            try
                            {
                                logger.Debug(StringTable.Get(1968613389) + document.Id);
                                var refreshedHash = driveFileHashGet(document.OriginalLocation);
                                document.SourceContentHash = refreshedHash.Hash;
                                document.FileSize = refreshedHash.FileSize;
                                logger.Debug(string.Format(StringTable.Get(1968613485), document.Id, refreshedHash.Hash, refreshedHash.FileSize));
                                UploadDocumentContent(document, documentStream, uploadedDocumentList, folderPath, fileName, targetFolder, streamGetter, driveFileHashGet);
                            }
                            catch (Exception retryEx)
                            {
                                logger.Warn(retryEx, StringTable.Get(1968614307) + document.Title + StringTable.Get(1968614387) + document.Id + StringTable.Get(1968614372) + retryEx.Message);
                                throw;
                            }
                        }
                    }
                    else
                    {
                        // The target folder is missing from pathParents. A folder rejected earlier
                        // for length gets its own status text.
                        logger.Warn(StringTable.Get(1968614382), targetFolder, document.Id, folderPath, truncatedFolderPath);

                        var status = StringTable.Get(1968614248);

                        if (this.reProcessFolders.Contains(targetFolder))
                        {
                            status = StringTable.Get(1968614071);
                        }

                        ItemResultsHelper.ProcessResults(
                            this.configuration,
                            this.dbAccessDocument,
                            this.statContainer,
                            new[] { new BatchResult(document.Id, (int)HttpStatusCode.InternalServerError, status, null, null) },
                            MessageType.SHAREPOINT_MIGRATE_ITEM,
                            new ImportMessageBase[] { new ImportMessageBase(document.Id, 0) },
                            this.driveName,
                            false,
                            false);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Every failure is reported as a failed item and never propagates, so the caller can
            // go on with the next document.
            logger.Warn(ex, StringTable.Get(1968614132) + ex.Message);

            ItemResultsHelper.ProcessResults(
                this.configuration,
                this.dbAccessDocument,
                this.statContainer,
                new[] { new BatchResult(document.Id, (int)HttpStatusCode.InternalServerError, ex.Message, null, null) },
                MessageType.SHAREPOINT_MIGRATE_ITEM,
                this.driveName);
        }
        finally
        {
            // Only the in-memory email stream is owned here. Streams from streamGetter are
            // disposed in UploadDocumentContent.
            if (disposeStream && documentStream != null)
            {
                documentStream.Dispose();
            }
        }
    }

    /// <summary>
    /// Reports a document that exceeds the allowed file size
    /// </summary>
    /// <param name="document">Internal document</param>
    private void ProcessFileSkip(InternalDocument document)
    {
        // A zero-byte file gets a different status from an oversized one.
        var status = StringTable.Get(1968614081);

        if (document.FileSize == 0)
        {
            status = StringTable.Get(1968613945);
        }

        ItemResultsHelper.ProcessResults(
            this.configuration,
            this.dbAccessDocument,
            this.statContainer,
            new[] { new BatchResult(document.Id, (int)HttpStatusCode.InternalServerError, status, string.Format(StringTable.Get(1968614001), document.FileSize, document.OriginalLocation), null) },
            MessageType.SHAREPOINT_MIGRATE_ITEM,
            new ImportMessageBase[] { new ImportMessageBase(document.Id, 0) },
            this.driveName,
            false,
            false);
    }

    private string BuildTargetPath(string folder, string fileName)
    {
        // Example: OneDriveFolderPath "/sites/x/Docs", folder "/A" and file "b.txt" give
        // "/sites/x/Docs/A/b.txt". An empty folder gives "/sites/x/Docs/b.txt".
        if (!folder.EndsWith("/"))
        {
            folder += "/";
        }

        return this.credential.OneDriveFolderPath + folder + fileName;
    }

    /// <summary>
    /// Uploads the document content and its metadata
    /// </summary>
    private void UploadDocumentContent(
        InternalDocument document,
        Stream stream,
        List<UploadedDocument> uploadedDocumentList,
        string folderPath,
        string fileName,
        string targetFolder,
        DisposableStreamGetter streamGetter,
        GetRefreshedSourceFileHash driveFileHashGet)
    {
        // The server path uses the possibly truncated folder and reserved file name.
        var targetPath = BuildTargetPath(targetFolder, fileName);
        Microsoft.SharePoint.Client.File uploadedFile = null;

        // The supplied stream is the in-memory email content. Otherwise a source stream is opened
        // and disposed here; file system sources request length 0, while others pass FileSize. The
        // fixed 10485760 value is passed to every upload.
        if (stream != null)
        {
            uploadedFile = this.oneDriveApi.UploadFile(this.credential.AuthenticateUrl, document, stream, null, targetPath, Guid.NewGuid(), 0, 10485760);
        }
        else
        {
            using (var sourceStream = streamGetter())
            using (var contentStream = sourceStream.Stream(document, 0, document.StreamType == DocumentLocationType.FileSystem ? 0 : document.FileSize))
            {
                uploadedFile = this.oneDriveApi.UploadFile(this.credential.AuthenticateUrl, document, contentStream, sourceStream, targetPath, Guid.NewGuid(), 0, 10485760);
            }
        }

        // The cache key uses the untruncated folder path and original file name. Example: folder
        // "/A" and "b.txt" give "/A/b.txt"; root gives "/b.txt".
        var documentPath = folderPath.Length == 0 || folderPath == "/"
            ? "/" + document.FileName
            : folderPath + "/" + document.FileName;

        // The first upload at a path registers its item id. Later uploads at the same key keep
        // that first id.
        if (!this.cachedPathItems.ContainsKey(documentPath))
        {
            this.cachedPathItems.Add(documentPath, new SharePointItemDetail { ItemId = uploadedFile.ListItemAllFields.Id });
        }

        // Metadata errors are swallowed inside, so the file is still reported as OK below.
        ApplyFileMetadata(document, folderPath, uploadedFile, documentPath);

        // The linking URL is preferred when the service returns one; otherwise the base site URL
        // plus the decoded server path is recorded.
        var fileUrl = OneDriveHelper.GetBaseUrl(this.credential.AuthenticateUrl) + uploadedFile.ServerRelativePath.DecodedUrl;

        if (!string.IsNullOrEmpty(uploadedFile.LinkingUrl))
        {
            fileUrl = uploadedFile.LinkingUrl;
        }

        ItemResultsHelper.TrackDocumentsIds(this.configuration, this.driveName, document.Title, document.OriginalUriLocation, fileUrl, string.Empty, string.Empty, uploadedFile.UniqueId.ToString(), document.OriginalLocation);

        ItemResultsHelper.ProcessResults(
            this.configuration,
            this.dbAccessDocument,
            this.statContainer,
            new[] { new BatchResult(document.Id, (int)HttpStatusCode.OK, StringTable.Get(1968678563), null, null) { Hash = document.Hash } },
            MessageType.SHAREPOINT_MIGRATE_ITEM,
            new ImportMessageBase[] { new ImportMessageBase(document.Id, document.FileSize) },
            this.driveName,
            false,
            false);

        // Only files are listed. IsExist reflects whether documentFiles held an item for this
        // document before the run.
        if (!document.IsFolder && uploadedDocumentList != null)
        {
            SharePointItemDetail existing;
            uploadedDocumentList.Add(new UploadedDocument
            {
                DocumentUri = this.credential.MySharePointDomain + uploadedFile.ServerRelativePath.DecodedUrl,
                FileName = document.Title,
                IsExist = OneDriveExtensions.TryGetSharepointItem(this.documentFiles, document, out existing)
            });
        }

        // Carries the site, drive, transport, document id, ACL list, library id and list item id
        // into the API queue.
        var record = new SiteRecord();
        record.SetTitle(this.credential.AuthenticateUrl);
        record.SetDescription(this.driveName);
        record.SetFolder(this.webTransport);
        record.SetPath(document.Id);
        record.SetPermissions(document.AclList);
        record.SetIdentifier(this.documentLibraryId);
        // Reads the id cached above for documentPath, which is always present at this point.
        record.SetPriority(this.cachedPathItems[documentPath].ItemId);
        this.oneDriveApi.EnqueueSiteRecord(record);
    }

    /// <summary>
    /// Sets the metadata and sharing of an uploaded file
    /// </summary>
    private void ApplyFileMetadata(InternalDocument document, string folderPath, Microsoft.SharePoint.Client.File file, string documentPath)
    {
        try
        {
            List<SharePointMetaData> metaData;

            // An empty but non-null metadata list falls back to the default Author/Editor values;
            // null stays null and SetMetaData returns it unchanged.
            if (document.SharePointMeta != null && document.SharePointMeta.Count == 0)
            {
                metaData = this.GetDefaultMetaData(document);
            }
            else
            {
                metaData = document.SharePointMeta;
            }

            // Resolves user and lookup values in place; lookups that are not yet migrated are
            // queued for reprocessing.
            var resolvedMetaData = SetMetaData(metaData, documentPath);
            bool requiresSharing = RequiresSharing(document);
            RoleHelper.SharingInfo sharingInfo = null;

            // Sharing info is built only when RequiresSharing says the source type carries
            // sharing. For files the folder path acts as the parent path.
            if (requiresSharing)
            {
                sharingInfo = GetSharingInfo(document, folderPath, false);
            }

            this.oneDriveApi.UpdateFileMetadata(this.credential.AuthenticateUrl, file.ServerRelativePath.DecodedUrl, document, sharingInfo, this.userProfileId, resolvedMetaData, requiresSharing, 0);
        }
        catch (Exception ex)
        {
            logger.Warn(ex, StringTable.Get(1968613995) + ex.Message);
        }
    }

    /// <summary>
    /// Gets the file name and the folder paths for the document.
    /// </summary>
    private void GetRelativeUrlPaths(InternalDocument document, string folderPath, out string fileName, out string localFolderPath, out string truncatedFolderPath)
    {
        // The file name is resolved under the drive lock, with the folder path as context.
        fileName = OneDriveValidation.ResolveFileName(document.FileName, this.configuration, folderPath, this.locker, this.driveName);

        // The root becomes "", so concatenating "/" + fileName yields "/name".
        localFolderPath = folderPath.Equals("/")
            ? string.Empty
            : folderPath;

        var relativeUrl = string.Empty;
        truncatedFolderPath = string.Empty;

        // The shared truncator is mutated, so the whole truncate, reserve and length check runs
        // under the static lock.
        if (this.configuration.SharePointTruncateFolder)
        {
            lock (truncatorlocker)
            {
                // Recomputed on every call with a limit of 400, unlike the 389 used when a library
                // is selected. Example: a 13-character folder path gives 386.
                this.truncator.MaxPath = 400 - this.credential.OneDriveFolderPath.Length - 1;

                // Truncates the folder and file together, then splits them again, so both parts
                // may come back shortened.
                var truncatedpath = this.truncator.Truncate(localFolderPath + "/" + fileName, false, null);

                PathHelper.GetPathParts(truncatedpath, out truncatedFolderPath, out fileName);

                // Reserves a name that no other document holds at the truncated path; the name may
                // gain underscores.
                fileName = this.ReserveUniqueFileName(truncatedpath, document.Id);

                relativeUrl = this.credential.OneDriveFolderPath.TrimStart(this.pathSeparator) + truncatedFolderPath + "/" + fileName;

                // Items already in the destination skip the length limit. New items longer than
                // 400 characters (without the leading slash) throw and are reported as failed.
                if (!this.ExistsDocument(document) && relativeUrl.Length > 400)
                {
                    logger.Warn(StringTable.Get(1968612771), relativeUrl, relativeUrl.Length, 400);
                    throw new Exception(string.Format(StringTable.Get(1968612824), relativeUrl.Length));
                }
            }
        }
        else
        {
            // Without truncation the untruncated path is only checked against the same
            // 400-character limit.
            relativeUrl = this.credential.OneDriveFolderPath.TrimStart(this.pathSeparator) + localFolderPath + "/" + fileName;

            if (!this.ExistsDocument(document) && relativeUrl.Length > 400)
            {
                logger.Warn(StringTable.Get(1968612650), relativeUrl, relativeUrl.Length, 400);
                throw new Exception(string.Format(StringTable.Get(1968612714), relativeUrl.Length, 400));
            }
        }
    }

    /// <summary>
    /// Reserves a file name that does not conflict with other migrated items
    /// </summary>
    /// <param name="path">Destination path of the file</param>
    /// <param name="documentId">Document id</param>
    /// <returns>The file name to use</returns>
    public string ReserveUniqueFileName(string path, string documentId)
    {
        string folderPath;
        string filename;

        // The folder part is kept fixed, and only the base name changes in the loop.
        PathHelper.GetPathParts(path, out folderPath, out filename);

        var fileNameWithoutExtension = StringExtensions.GetFileNameWithoutExtensionSafe(filename);
        var extension = StringUtil.GetExtensionSafe(filename);

        // Each round checks the candidate path against existing destination items and earlier
        // reservations, and appends "_" to the base name on conflict. Example: "/A/r.txt" held by
        // another document becomes "/A/r_.txt", then "/A/r__.txt".
        while (true)
        {
            // Linear scan of documentFiles for an item at exactly this destination path
            // (case-insensitive).
            var item = this.documentFiles
                           .FirstOrDefault(i => path.Equals(i.Value.DestinationPath, StringComparison.OrdinalIgnoreCase))
                           .Value;

            // Free path, with neither an existing item nor a reservation.
            if (item == null && !this.truncatedPath.Contains(path))
            {
                filename = fileNameWithoutExtension + extension;
                break;
            }

            // The existing item belongs to this same document, so re-using its path keeps the
            // upload in place.
            if ((item == null || documentId.Equals(item.DocumentId, StringComparison.OrdinalIgnoreCase)) && !this.truncatedPath.Contains(path))
            {
                break;
            }

            fileNameWithoutExtension += "_";
            path = folderPath + "/" + fileNameWithoutExtension + extension;
        }

        // Every call reserves its path, so a second call for the same path, even by the same
        // document, gets a suffixed name.
        this.truncatedPath.Add(path);
        return filename;
    }

    public void SetDocumentsByPath(Dictionary<string, InternalDocument> documentsByPath)
    {
        // Stores the caller's dictionary by reference. Call this after EnsureLibrary, since
        // SetCurrentDriveValues clears the stored dictionary.
        this.documents = documentsByPath;
    }

    /// <summary>
    /// Resolves the destination folder path of the document
    /// </summary>
    private string ResolveFolderPath(InternalDocument document, string folderPath, ref bool isChanged, Dictionary<string, InternalDocument> folders, List<string> pendingFolders, List<string> cachedFolders)
    {
        // Empty and "/" both mean the library root and return at once.
        if (string.IsNullOrEmpty(folderPath))
        {
            return "/";
        }

        if (!string.IsNullOrEmpty(folderPath) && folderPath.Equals("/"))
        {
            return folderPath;
        }

        string resolvedPath;

        // A path resolved earlier (usually by its folder document) is reused, which is how files
        // follow renamed or truncated parents.
        if (this.translateChodPaths.ContainsKey(folderPath))
        {
            resolvedPath = this.translateChodPaths[folderPath];
            logger.Debug(StringTable.Get(1968612517), document.Id, document.IsFolder, folderPath, resolvedPath, resolvedPath);
            return resolvedPath;
        }

        // Folder documents are resolved here; files only pass through for email streams.
        if (document.IsFolder)
        {
            SharePointItemDetail item;

            // A folder already in the destination keeps its existing destination path, even if the
            // source path differs.
            if (OneDriveExtensions.TryGetSharepointItem(this.documentFiles, document, out item))
            {
                resolvedPath = item.DestinationPath;

                if (!resolvedPath.Equals(folderPath, StringComparison.OrdinalIgnoreCase))
                {
                    logger.Debug(StringTable.Get(1968612517), document.Id, document.IsFolder, folderPath, resolvedPath, resolvedPath);
                }

                // Caching the translation lets files under this folder resolve directly on the
                // first check above.
                if (!this.translateChodPaths.ContainsKey(folderPath))
                {
                    this.translateChodPaths.Add(folderPath, resolvedPath);
                }

                // The parent walk still runs, to collect the ancestor folders whose metadata
                // ProcessDocument updates.
                ResolveParentFolders(document, resolvedPath, ref isChanged, folders, pendingFolders, cachedFolders);
                return resolvedPath;
            }

            // A new folder: its destination path is built by walking up the source parents.
            return ResolveParentFolders(document, folderPath, ref isChanged, folders, pendingFolders, cachedFolders);
        }

        // Email content keeps its folder path, since its folders are created on demand by
        // EnsureDocumentFolders.
        if (document.StreamType == DocumentLocationType.EmailMessage || document.StreamType == DocumentLocationType.EmailAttachment)
        {
            return folderPath;
        }

        // Any other file outside the translation cache is unresolved; UploadDocument treats null
        // as an error.
        return null;
    }

    /// <summary>
    /// Walks up the parents of the folder and collects the folders to be provisioned
    /// </summary>
    private string ResolveParentFolders(InternalDocument document, string folderPath, ref bool isChanged, Dictionary<string, InternalDocument> folders, List<string> pendingFolders, List<string> cachedFolders)
    {
        // Walks up the source parents until a folder that already exists in the destination is
        // found, collecting the missing ones in pendingFolders. It then appends their titles to
        // that folder's destination path. folders and pendingFolders must not be null here.
        logger.Debug(StringTable.Get(1968612545) + document.Id + StringTable.Get(1968612370) + folderPath);

        InternalDocument current = document;
        var resolvedPath = string.Empty;
        string currentKey;
        string currentId;

        // Keys depend on the stream type (see GetDocumentKeys); other stream types throw here.
        GetDocumentKeys(current, out currentKey, out currentId);

        do
        {
            SharePointItemDetail item;

            // A destination match supplies the base path. The loop below then records that path
            // and its cached ancestors in folders.
            if (OneDriveExtensions.TryGetSharepointItem(this.documentFiles, document, out item))
            {
                var path = item.DestinationPath;
                resolvedPath = path;
                current = this.documents[currentKey];

                if (!folders.ContainsKey(path))
                {
                    folders.Add(path, current);
                    cachedFolders.Add(path);
                    logger.Debug(StringTable.Get(1968612360) + path + StringTable.Get(1968655061) + current.Id);
                }

                // Climbs destination parents through cachedPathItems, adding each parent path with
                // its source document (or null). It stops at the first uncached path or one
                // already collected.
                while (true)
                {
                    var index = path.LastIndexOf('/');
                    var parentPath = path.Substring(0, index);
                    logger.Debug(StringTable.Get(1968612460) + parentPath);

                    // Paths not created by this migration, or not cached, end the climb.
                    if (!this.cachedPathItems.ContainsKey(parentPath))
                    {
                        break;
                    }

                    // The cached document id may carry a drive tag, which is removed for these
                    // stream types so it matches keys in documents.
                    var parentId = this.cachedPathItems[parentPath].DocumentId;

                    if (document.StreamType == DocumentLocationType.SharePoint
                        || document.StreamType == DocumentLocationType.GoogleDrive
                        || document.StreamType == DocumentLocationType.SharePointOnPremise
                        || document.StreamType == DocumentLocationType.Box
                        || document.StreamType == DocumentLocationType.Dropbox)
                    {
                        parentId = OneDriveExtensions.RemoveUserTagFromDocId(parentId, this.driveName);
                    }

                    // Parents with a source document are checked for changes and recorded. Unknown
                    // parents are recorded with null and skipped by the metadata code.
                    if (this.documents.ContainsKey(parentId))
                    {
                        var parentDocument = this.documents[parentId];
                        HandleForceRemigration(parentDocument);

                        if (folders.ContainsKey(parentPath))
                        {
                            break;
                        }

                        folders.Add(parentPath, parentDocument);
                        logger.Debug(StringTable.Get(1968612360) + parentPath + StringTable.Get(1968655061) + parentDocument.Id);
                    }
                    else
                    {
                        if (folders.ContainsKey(parentPath))
                        {
                            break;
                        }

                        folders.Add(parentPath, null);
                        logger.Debug(StringTable.Get(1968612360) + parentPath + StringTable.Get(1968612418));
                    }

                    path = parentPath;
                }

                // A destination match means the path was built from existing folders, so it is
                // flagged as changed before BuildFolderPath appends any pending titles.
                isChanged = true;
                BuildFolderPath(folderPath, folders, pendingFolders, ref resolvedPath, ref isChanged);
                return resolvedPath;
            }

            // Pending keys are inserted at the front, so after the walk the top-most missing
            // folder comes first and titles append from the top down.
            if (!StringTable.Get(1968640262).Equals(currentKey))
            {
                pendingFolders.Insert(0, currentKey);
            }

            // A key without a source document ends the walk. The pending folders collected so far
            // are appended to an empty base.
            if (!this.documents.ContainsKey(currentKey))
            {
                break;
            }

            var parent = this.documents[currentKey];
            // The first folder name and first parent id decide the next step up. A parent equal to
            // a fixed table string stops the walk.
            var folderName = CollectionHelper.GetFirst(parent.FolderNames);
            var parentFolder = CollectionHelper.GetFirst(parent.ParentFolders);

            // FindDocumentByPath looks up the parent folder document. For Google it looks up by
            // the parent id instead of the path.
            if (!string.IsNullOrEmpty(folderName) && !StringTable.Get(1968640262).Equals(parentFolder))
            {
                parent = FindDocumentByPath(folderName, parentFolder);

                if (parent == null)
                {
                    throw new Exception(StringTable.Get(1968613286) + folderName);
                }

                HandleForceRemigration(parent);
                GetDocumentKeys(parent, out currentKey, out currentId);
            }
            else
            {
                // No parent to follow, so the do-while ends.
                currentKey = null;
            }
        }
        while (currentKey != null);

        // Nothing in the destination matched, so the path is built only from the pending titles,
        // starting at "".
        BuildFolderPath(folderPath, folders, pendingFolders, ref resolvedPath, ref isChanged);
        return resolvedPath;
    }

    private void GetDocumentKeys(InternalDocument document, out string key, out string documentId)
    {
        // File system documents use their id as key. The cloud and SharePoint types key by
        // original location and keep the id separately.
        switch (document.StreamType)
        {
            case DocumentLocationType.FileSystem:
                key = document.Id;
                documentId = key;
                return;
            case DocumentLocationType.GoogleDrive:
            case DocumentLocationType.SharePoint:
            case DocumentLocationType.Dropbox:
            case DocumentLocationType.Box:
            case DocumentLocationType.SharePointOnPremise:
                key = document.OriginalLocation;
                documentId = document.Id;
                return;
            // Other stream types, email included, are rejected, so the parent walk only supports
            // the listed sources.
            default:
                throw new ArgumentException(StringTable.Get(1968613260));
        }
    }

    /// <summary>
    /// Appends the pending folders to the resolved path and caches the translation
    /// </summary>
    private void BuildFolderPath(string folderPath, Dictionary<string, InternalDocument> folders, List<string> pendingFolders, ref string resolvedPath, ref bool isChanged)
    {
        // Appends each pending folder's title to the resolved base. Example: base "/A" and pending
        // titles "B" then "C" give "/A/B" and "/A/B/C", and resolvedPath ends as "/A/B/C".
        var candidatePath = string.Empty;
        var currentPath = resolvedPath;
        var validPath = string.Empty;

        foreach (var key in pendingFolders)
        {
            var folder = this.documents[key];
            // The candidate is built from the raw title, then cleaned by ValidPath for the folders
            // key.
            candidatePath = currentPath + "/" + folder.Title;
            validPath = OneDriveValidation.ValidPath(candidatePath);

            // A cleaned path already collected is skipped, and currentPath does not advance for
            // it.
            if (!folders.ContainsKey(validPath))
            {
                logger.Debug(StringTable.Get(1968613344) + validPath);
                folders.Add(validPath, folder);
                currentPath = candidatePath;
            }
        }

        // With no pending folders the base stays as resolved.
        if (!string.IsNullOrEmpty(validPath))
        {
            resolvedPath = validPath;
        }

        // The first translation of a source path wins and later ones are not stored.
        if (!this.translateChodPaths.ContainsKey(folderPath))
        {
            this.translateChodPaths.Add(folderPath, resolvedPath);
        }

        // An unchanged path clears isChanged, even when the walk set it.
        if (folderPath.Equals(resolvedPath))
        {
            isChanged = false;
        }

        logger.Debug(StringTable.Get(1968613342), folderPath, resolvedPath, isChanged);
    }

    /// <summary>
    /// Migrates a folder document and the folders above it.
    /// </summary>
    /// <param name="document">Folder document</param>
    public void ProcessDocument(InternalDocument document)
    {
        try
        {
            // Runs first: GetChangedItem may set ForceRemigration on the document, which the
            // branches below depend on.
            bool forceRemigration = HandleForceRemigration(document);
            // The folder's own path includes its title (see GetFolderPath).
            var folderPath = GetFolderPath(document);
            var originalPath = folderPath;
            bool isChanged = false;

            var folders = new Dictionary<string, InternalDocument>(StringComparer.OrdinalIgnoreCase);
            var pendingFolders = new List<string>();
            var cachedFolders = new List<string>();

            // Fills folders with the destination paths to create or update, and cachedFolders with
            // those found already in the destination.
            folderPath = ResolveFolderPath(document, originalPath, ref isChanged, folders, pendingFolders, cachedFolders);

            // The longest existing destination folder is passed to the truncator as a hint for the
            // target path.
            var longestCachedFolder = cachedFolders.OrderByDescending(i => i.Length).FirstOrDefault();
            var targetPath = ValidateFolderPath(document, folderPath, longestCachedFolder);

            var renamedFolders = new Dictionary<string, string>();

            // Each collected path is validated, longest first. A path too long even after
            // truncation throws and ends processing of this document.
            foreach (var folder in folders.OrderByDescending(i => i.Key.Length))
            {
                var key = folder.Key;
                var validatedPath = ValidateFolderPath(document, folder.Key, null);

                if (!key.Equals(validatedPath))
                {
                    renamedFolders.Add(folder.Key, validatedPath);
                }
            }

            // Keys whose truncated form differs are replaced, so provisioning uses the truncated
            // destination paths.
            foreach (var renamed in renamedFolders)
            {
                if (folders.ContainsKey(renamed.Key))
                {
                    var folderDocument = folders[renamed.Key];
                    folders.Remove(renamed.Key);
                    folders.Add(renamed.Value, folderDocument);
                }
            }

            // Root folders and folders already in the destination only get their metadata
            // refreshed and are reported as already migrated.
            if (!forceRemigration && (folderPath == "/" || ExistsDocument(document)))
            {
                UpdateFoldersMetadata(folders);

                ItemResultsHelper.ProcessResults(
                    this.configuration,
                    this.dbAccessDocument,
                    this.statContainer,
                    new[] { new BatchResult(document.Id, (int)HttpStatusCode.Created, StringTable.Get(1968613236), string.Format(StringTable.Get(1968613215), document.OriginalLocation), null) },
                    MessageType.SHAREPOINT_MIGRATE_ITEM,
                    new ImportMessageBase[] { new ImportMessageBase(document.Id, 0) },
                    this.driveName,
                    false,
                    false);
            }
            else
            {
                // Provisioned shortest path first, so each parent exists before its children.
                // skipLookup is true because folders already hold the source documents.
                if (!forceRemigration)
                {
                    foreach (var folder in folders.OrderBy(i => i.Key.Length))
                    {
                        ProvisionFolder(folder.Key, folder.Key, folder.Value, true);
                    }
                }
                else
                {
                    // Forced folders are not re-created; only their metadata and sharing are
                    // re-applied.
                    foreach (var folder in folders.OrderBy(i => i.Key.Length))
                    {
                        if (document.ForceRemigration)
                        {
                            ApplyFolderMetadata(folder.Key, folder.Value);
                        }
                    }
                }

                ItemResultsHelper.ProcessResults(
                    this.configuration,
                    this.dbAccessDocument,
                    this.statContainer,
                    new[] { new BatchResult(document.Id, (int)HttpStatusCode.OK, forceRemigration ? StringTable.Get(1968613031) : StringTable.Get(1968613194), null, null) },
                    MessageType.SHAREPOINT_MIGRATE_ITEM,
                    new ImportMessageBase[] { new ImportMessageBase(document.Id, 0) },
                    this.driveName,
                    false,
                    false);
            }

            // Queued with the item id of the target path, like uploaded files.
            var record = new SiteRecord();
            record.SetTitle(this.credential.AuthenticateUrl);
            record.SetDescription(this.driveName);
            record.SetFolder(this.webTransport);
            record.SetPath(document.Id);
            record.SetPermissions(document.AclList);
            record.SetIdentifier(this.documentLibraryId);
            // Requires targetPath to be a key of cachedPathItems. Otherwise KeyNotFoundException
            // lands in the catch below and the folder is reported as failed.
            record.SetPriority(this.cachedPathItems[targetPath].ItemId);
            this.oneDriveApi.EnqueueSiteRecord(record);
        }
        catch (Exception ex)
        {
            // Failures are reported per document and never rethrown, so the caller continues with
            // the next folder.
            logger.Warn(ex, StringTable.Get(1968613020), document.Title, document.Id, ex.Message);

            ItemResultsHelper.ProcessResults(
                this.configuration,
                this.dbAccessDocument,
                this.statContainer,
                new[] { new BatchResult(document.Id, (int)HttpStatusCode.InternalServerError, ex.Message, null, null) },
                MessageType.SHAREPOINT_MIGRATE_ITEM,
                this.driveName);
        }
    }

    /// <summary>
    /// Truncates the folder path when configured and checks its length
    /// </summary>
    private string ValidateFolderPath(InternalDocument document, string folderPath, string cachedFolder)
    {
        // Returns the truncated path when truncation is configured, otherwise the input. Over-long
        // paths are recorded in reProcessFolders and abort this document.
        var path = folderPath;
        var truncatedpath = string.Empty;
        string relativeUrl;

        if (this.configuration.SharePointTruncateFolder)
        {
            lock (truncatorlocker)
            {
                // The folder flag and the cached folder hint let the truncator keep existing
                // destination folders intact.
                truncatedpath = this.truncator.Truncate(path, true, cachedFolder);
                relativeUrl = this.credential.OneDriveFolderPath.TrimStart(this.pathSeparator) + truncatedpath;

                // Folders already in the destination are exempt from the 400-character limit.
                if (!this.ExistsDocument(document) && relativeUrl.Length > 400)
                {
                    logger.Warn(StringTable.Get(1968613103), relativeUrl, relativeUrl.Length, 400, path);
                    reProcessFolders.Add(truncatedpath);
                    throw new ImportAbortedException(string.Format(StringTable.Get(1968612990), relativeUrl.Length));
                }
            }
        }
        else
        {
            relativeUrl = this.credential.OneDriveFolderPath.TrimStart(this.pathSeparator) + path;

            if (!this.ExistsDocument(document) && relativeUrl.Length > 400)
            {
                logger.Warn(StringTable.Get(1968611767), relativeUrl, relativeUrl.Length, 400, path);
                reProcessFolders.Add(path);
                throw new ImportAbortedException(string.Format(StringTable.Get(1968611823), this.driveName, relativeUrl.Length, 400));
            }
        }

        // Without truncation the input path is returned unchanged.
        if (!this.configuration.SharePointTruncateFolder)
        {
            return path;
        }

        return truncatedpath;
    }

    /// <summary>
    /// Builds the sharing information of the document compared to its parent folder
    /// </summary>
    private RoleHelper.SharingInfo GetSharingInfo(InternalDocument document, string folderPath, bool isFolder)
    {
        // A null document yields null, and the caller's update then carries no sharing.
        if (document == null)
        {
            logger.Debug(StringTable.Get(1968611617) + folderPath);
            return null;
        }

        var sharingInfo = new RoleHelper.SharingInfo();
        // The app's own site user id is stored on the sharing info.
        sharingInfo.SetCount(GetUserId(this.AppId, StringTable.Get(1968664841)));

        // The migrating account is stamped as owner with the current UTC time.
        var owner = new RoleHelper.LoginStamp
        {
            DateTime = DateTime.UtcNow,
            LoginName = this.credential.UserEmail
        };

        sharingInfo.SetOwner(owner);

        var users = new List<RoleHelper.UserRoleEntry>();

        // Builds the user list from the ACL, skipping sharing links, invalid principals,
        // unresolved users, the migrating account and roles that map to None.
        foreach (AclItem acl in document.AclList)
        {
            // Sharing-link permissions are skipped and never become user entries.
            if (acl.IsSharingLinkPermission)
            {
                continue;
            }

            try
            {
                var user = acl.User;
                DomainReplacer.ReplaceDomainAddreses(ref user, DomainReplacementType.DestinationEmail, this.configuration, null);
                logger.Debug(StringTable.Get(1968611702) + acl.User + StringTable.Get(1968653435) + user);

                // Domains are replaced before validation, so the check applies to the destination
                // address.
                if (SkipAclItem(acl, user))
                {
                    continue;
                }

                // The ACL scope doubles as the principal type when the user is ensured on the
                // site.
                var userId = GetUserId(user, acl.Scope);

                if (userId > 0)
                {
                    var role = RoleHelper.ParseRole(acl.Role);

                    if (this.credential.UserEmail.Equals(user))
                    {
                        logger.Debug(StringTable.Get(1968611668), document.Id, document.Title, this.credential.UserEmail, user, acl.Scope, role);
                    }
                    else if (role != RoleHelper.RoleLevel.None)
                    {
                        // The login name is converted to the SharePoint Online claims form for the
                        // entry.
                        var loginName = OneDriveHelper.SharePointOnlineUserId(user);
                        var entry = new RoleHelper.UserRoleEntry();
                        entry.SetUserValue(new FieldUserValue { LookupId = userId });
                        entry.SetRole(role);
                        entry.SetLoginName(loginName);
                        users.Add(entry);
                        logger.Debug(StringTable.Get(1968611568), acl.Scope, user, role, document.Id);
                    }
                    else
                    {
                        logger.Debug(StringTable.Get(1968611522), acl.Scope, user, role, document.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, StringTable.Get(1968611341) + ex.Message);
            }
        }

        var addedUsers = new List<RoleHelper.UserRoleEntry>();
        var commonUsers = new List<RoleHelper.UserRoleEntry>();
        var parentUsers = new List<RoleHelper.UserRoleEntry>();

        // Non-email documents are compared against the users cached for their parent path to
        // choose an inheritance mode.
        if (document.StreamType != DocumentLocationType.EmailMessage)
        {
            // Folders compare against their parent folder. Files compare against their own folder
            // path.
            var parentPath = isFolder ? GetParentFolderPath(folderPath) : folderPath;
            var currentUsers = new List<RoleHelper.UserRoleEntry>(users);
            var permissionSets = new Dictionary<string, List<RoleHelper.UserRoleEntry>>();

            // With a cached parent: same users as parent means keep inheriting; parent plus extras
            // means copy parent and add extras; anything else breaks inheritance. Example: parent
            // {a,b} and child {a,b,c} give CopyParent with [c]; child {a} gives UniquePermissions
            // with [a].
            if (this.cachedPermissions.ContainsKey(parentPath))
            {
                parentUsers = this.cachedPermissions[parentPath];
                addedUsers = users.Except(parentUsers, new RoleHelper.UserRoleEntry.UserRoleComparer()).ToList();
                commonUsers = users.Intersect(parentUsers, new RoleHelper.UserRoleEntry.UserRoleComparer()).ToList();
                permissionSets.Add(StringTable.Get(1968611399), parentUsers);
                permissionSets.Add(StringTable.Get(1968612273), addedUsers);
                permissionSets.Add(StringTable.Get(1968612259), commonUsers);
                permissionSets.Add(StringTable.Get(1968612253), users);

                // An empty child list with a non-empty parent breaks inheritance and removes all
                // users.
                if (users.Count > 0)
                {
                    // Identical sets: inheritance is kept and no users are sent.
                    if (commonUsers.Count == parentUsers.Count && addedUsers.Count == 0)
                    {
                        sharingInfo.SetInheritance(RoleHelper.SharingInfo.InheritanceMode.False);
                        users = addedUsers;
                    }
                    else if (commonUsers.Count == parentUsers.Count && addedUsers.Count > 0)
                    {
                        // The parent's users are copied and only the extra users are added.
                        sharingInfo.SetInheritance(RoleHelper.SharingInfo.InheritanceMode.CopyParent);
                        users = addedUsers;
                    }
                    else if (addedUsers.Count >= 0 && parentUsers.Count > 0)
                    {
                        // Breaks inheritance and keeps the added and common users, dropping users
                        // only the parent had.
                        sharingInfo.SetInheritance(RoleHelper.SharingInfo.InheritanceMode.UniquePermissions);
                        users = addedUsers.Concat(commonUsers).ToList();
                    }
                }
                else if (parentUsers.Count == 0)
                {
                    // Neither side has users, so inheritance is kept.
                    sharingInfo.SetInheritance(RoleHelper.SharingInfo.InheritanceMode.False);
                    users = addedUsers;
                }
                else
                {
                    // Users stays empty, so the item ends with unique, empty permissions.
                    sharingInfo.SetInheritance(RoleHelper.SharingInfo.InheritanceMode.UniquePermissions);
                }
            }
            else if (users.Count > 0)
            {
                // No cached parent: any users at all mean unique permissions. With no users the
                // inheritance mode is left at its default.
                sharingInfo.SetInheritance(RoleHelper.SharingInfo.InheritanceMode.UniquePermissions);
            }

            LogSharingInfo(parentPath, folderPath, sharingInfo.GetInheritance(), document, permissionSets);
            sharingInfo.SetUsers(new List<RoleHelper.UserRoleEntry>(users));

            // The full user list, before the reduction above, is cached for this path the first
            // time it is seen, so children compare against the complete set.
            if (!string.IsNullOrEmpty(folderPath) && !this.cachedPermissions.ContainsKey(folderPath))
            {
                this.cachedPermissions.Add(folderPath, currentUsers);
            }
        }
        else
        {
            // Email items always get unique permissions with every resolved user.
            sharingInfo.SetInheritance(RoleHelper.SharingInfo.InheritanceMode.UniquePermissions);
            sharingInfo.SetUsers(new List<RoleHelper.UserRoleEntry>(users));
        }

        // Parent users are recorded as granted; ApplyRevokedPermissions excludes them from
        // revocation.
        sharingInfo.SetGrantedUsers(parentUsers);
        logger.Debug(StringTable.Get(1968612232) + folderPath + StringTable.Get(1968690437) + sharingInfo.ToString());

        // Revocation is computed only for forced folder remigration.
        if (document.ForceRemigration & isFolder)
        {
            ApplyRevokedPermissions(document, isFolder, sharingInfo);
        }

        return sharingInfo;
    }

    /// <summary>
    /// Compares the current sharing of the destination item with the new one and sets the revoked users
    /// </summary>
    private void ApplyRevokedPermissions(InternalDocument document, bool isFolder, RoleHelper.SharingInfo sharingInfo)
    {
        // Revoked users are those the destination item currently has that appear neither in the
        // new user list nor among the granted parent users. Errors are only logged, and the
        // sharing info is returned unchanged.
        try
        {
            var revokedUsers = new List<RoleHelper.UserRoleEntry>();
            SharePointItemDetail item;

            // Items not in the destination cache have nothing to revoke.
            if (OneDriveExtensions.TryGetSharepointItem(this.documentFiles, document, out item))
            {
                var itemId = item.ItemId;
                var currentSharing = this.oneDriveApi.GetItemSharingInfo(this.credential.AuthenticateUrl, this.documentLibraryId, itemId, 0, isFolder);

                // Example: current {a,b,c}, new {a} and granted {b} give revoked {c}.
                revokedUsers = currentSharing.GetUsers()
                    .Except(sharingInfo.GetUsers(), new RoleHelper.UserRoleEntry.UserRoleComparer()).ToList()
                    .Except(sharingInfo.GetGrantedUsers(), new RoleHelper.UserRoleEntry.UserRoleComparer()).ToList();

                sharingInfo.SetIsShared(currentSharing.GetIsShared());
                sharingInfo.SetRevokedUsers(revokedUsers);

                logger.Debug(
                    StringTable.Get(1968612348),
                    StringTable.Get(1968612301),
                    sharingInfo.GetRevokedUsers().Count(),
                    string.Join(StringTable.Get(1968660027), sharingInfo.GetRevokedUsers().Select(i => i.GetLoginName() + StringTable.Get(1968637089) + i.GetRole())));

                // When only revocations remain, inheritance is broken so that the removals take
                // effect.
                if (sharingInfo.GetGrantedUsers().Count == 0 && sharingInfo.GetUsers().Count == 0 && sharingInfo.GetRevokedUsers().Count > 0)
                {
                    sharingInfo.SetInheritance(RoleHelper.SharingInfo.InheritanceMode.UniquePermissions);
                }
            }
        }
        catch (Exception ex)
        {
            logger.Warn(ex, StringTable.Get(1968612154) + ex.Message);
        }
    }

    /// <summary>
    /// Debug output only: the parent path, the item, each permission set with its members and
    /// roles, and the chosen inheritance.
    /// </summary>
    private void LogSharingInfo(string parentPath, string folderPath, RoleHelper.SharingInfo.InheritanceMode inheritance, InternalDocument document, Dictionary<string, List<RoleHelper.UserRoleEntry>> permissionSets)
    {
        logger.Debug(StringTable.Get(1968612219) + parentPath);
        logger.Debug(StringTable.Get(1968612176), folderPath + StringTable.Get(1968691965) + document.FileName);

        foreach (var permissionSet in permissionSets)
        {
            logger.Debug(
                StringTable.Get(1968612348),
                permissionSet.Key,
                permissionSet.Value.Count,
                string.Join(StringTable.Get(1968660027), permissionSet.Value.Select(i => i.GetLoginName() + StringTable.Get(1968637089) + i.GetRole())));
        }

        logger.Debug(string.Format(StringTable.Get(1968612161), inheritance));
    }

    /// <summary>
    /// Gets the parent folder path of the given path
    /// </summary>
    /// <param name="path">Folder path</param>
    /// <returns>Parent folder path starting with a slash</returns>
    public static string GetParentFolderPath(string path)
    {
        // Examples: "/A/B" gives "/A"; "/A" gives "" and then "/"; "A" has no slash, stays "A" and
        // becomes "/A"; "" gives "/".
        var parentPath = string.Empty;
        var index = path.LastIndexOf('/');

        if (index != -1)
        {
            parentPath = path.Substring(0, index);
        }
        else
        {
            parentPath = path;
        }

        if (!parentPath.StartsWith("/"))
        {
            return "/" + parentPath;
        }

        return parentPath;
    }

    private bool SkipAclItem(AclItem acl, string user)
    {
        // For one fixed scope the user must be a valid email address, otherwise the entry is
        // skipped.
        if (StringTable.Get(1968664841).Equals(acl.Scope) && !StringUtil.IsValidEmail(user))
        {
            logger.Warn(string.Format(StringTable.Get(1968611950), acl, user));
            return true;
        }

        // For another fixed scope, entries that parse as NT accounts are skipped.
        if (StringTable.Get(1968639262).Equals(acl.Scope) && StringUtil.IsValidNTAccount(user))
        {
            logger.Warn(string.Format(StringTable.Get(1968610688), acl, user));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Ensures each folder of the given path
    /// </summary>
    private void EnsureFolderPath(string path, string sourcePath, InternalDocument document, bool skipLookup)
    {
        // Creates each prefix of the destination path in order, pairing it with the matching
        // prefix of the source path.
        var segments = path.Split(this.pathSeparator, StringSplitOptions.RemoveEmptyEntries);
        var currentPath = string.Empty;
        var depth = 0;

        foreach (var segment in segments)
        {
            depth++;
            currentPath = currentPath + "/" + segment;
            // Example: sourcePath "/X/Y/Z" splits into ["", "X", "Y", "Z"]; depth 1 keeps indices
            // 0–1 giving "/X", and depth 2 gives "/X/Y".
            var sourceFolder = string.Join("/", sourcePath.Split('/').Where((s, index) => index <= depth));

            logger.Debug(StringTable.Get(1968610616) + currentPath);

            // Locks on the destination prefix, so concurrent callers don't create the same folder
            // twice.
            using (this.locker.AquireLock(new InternalDocument(this.configuration, this.driveName), null, this.configuration.MigrationPlatform, currentPath))
            {
                // Folders created earlier in this library are skipped.
                if (!this.pathFolders.ContainsKey(currentPath))
                {
                    ProvisionFolder(currentPath, sourceFolder, document, skipLookup);
                }
            }
        }
    }

    /// <summary>
    /// Creates the folder in the destination library and applies its metadata
    /// </summary>
    private void ProvisionFolder(string path, string sourcePath, InternalDocument document, bool skipLookup)
    {
        // Creates one destination folder, registers it in the path caches and applies its
        // metadata. Every failure is turned into an ImportAbortedException.
        try
        {
            // Without skipLookup the source folder document is looked up by path; only email
            // documents may proceed without one.
            if (!skipLookup)
            {
                var sourceDocument = FindDocumentByPath(sourcePath, document.Id);

                if (sourceDocument != null)
                {
                    document = sourceDocument;
                    logger.Debug(StringTable.Get(1968610585), path, document.Id, sourcePath);
                }
                else
                {
                    logger.Debug(StringTable.Get(1968610641), path, document.Id, sourcePath, document.StreamType);

                    // Non-email documents must have a matching source folder, otherwise folder
                    // creation aborts.
                    if (document.StreamType != DocumentLocationType.EmailMessage)
                    {
                        throw new Exception(string.Format(StringTable.Get(1968610444), this.driveName, sourcePath, document.Id));
                    }
                }
            }

            // Creates only when the path is new in this library and the document has no
            // destination item yet.
            if (document != null && !this.pathFolders.ContainsKey(path) && !ExistsDocument(document))
            {
                logger.Debug(StringTable.Get(1968610525) + path + StringTable.Get(1968610356) + document.Id);

                // The path is appended to the library folder path, so it must start with "/" to
                // form a valid URL.
                var folder = this.oneDriveApi.EnsureFolder(this.credential.AuthenticateUrl, this.credential.OneDriveFolderPath + path, 0);
                logger.Debug(StringTable.Get(1968610361), path, folder.UniqueId, document.Id, folder.ServerRelativeUrl);

                // Registered in three places: pathFolders stops recreation, cachedPathItems
                // supplies item ids for lookups and SiteRecords, and pathParents lets files under
                // it upload.
                this.pathFolders.TryAdd(path, folder.UniqueId);

                if (!this.cachedPathItems.ContainsKey(path))
                {
                    this.cachedPathItems.Add(path, new SharePointItemDetail { ItemId = folder.ListItemAllFields.Id, DestinationPath = path, DocumentId = document.Id });
                }

                // pathParents keys must start with "/", matching the keys used by UploadDocument
                // and CacheItem.
                if (!path.StartsWith("/"))
                {
                    path = "/" + path;
                }

                if (!this.pathParents.ContainsKey(path))
                {
                    this.pathParents.Add(path, folder.UniqueId);
                }

                ApplyFolderMetadata(path, document);

                ItemResultsHelper.TrackDocumentsIds(this.configuration, this.driveName, document.Title, document.OriginalUriLocation, OneDriveHelper.GetBaseUrl(this.credential.AuthenticateUrl) + folder.ServerRelativePath.DecodedUrl, string.Empty, string.Empty, folder.UniqueId.ToString(), document.OriginalLocation);
            }
            else if (document != null && document.ForceRemigration)
            {
                // Already existing but forced: metadata and sharing are re-applied.
                ApplyFolderMetadata(path, document);
            }
            else
            {
                // Existing folder: metadata is applied unless UpdateFoldersMetadata already did
                // it, and the skip is logged as a warning.
                if (document != null && !this.reProcessStreams.Contains(path))
                {
                    ApplyFolderMetadata(path, document);
                }

                if (document != null)
                {
                    logger.Warn(StringTable.Get(1968610401) + path + StringTable.Get(1968610356) + document.Id);
                }
                else
                {
                    logger.Warn(StringTable.Get(1968611256) + path);
                }
            }
        }
        catch (Exception ex)
        {
            // The exception message records whether this was a forced remigration.
            if (document != null)
            {
                logger.Warn(ex, StringTable.Get(1968611304), document.ForceRemigration ? StringTable.Get(1968611098) : StringTable.Get(1968611093), sourcePath, path, document.Id, ex.Message);
                throw new ImportAbortedException(string.Format(StringTable.Get(1968611087), path, document.ForceRemigration ? StringTable.Get(1968611098) : StringTable.Get(1968611093)));
            }

            logger.Warn(ex, StringTable.Get(1968611177), sourcePath, path, ex.Message);
            throw new ImportAbortedException(string.Format(StringTable.Get(1968610984), path));
        }
    }

    /// <summary>
    /// Applies the metadata and sharing of a folder
    /// </summary>
    private void ApplyFolderMetadata(string path, InternalDocument document)
    {
        try
        {
            // Null documents come from ancestors without a source document and are skipped.
            if (document == null)
            {
                logger.Debug(StringTable.Get(1968611617) + path);
                return;
            }

            // Each document gets its folder metadata once per library.
            if (this.reProcessObjects.Contains(document.Id))
            {
                return;
            }

            // A non-folder document, such as an email whose folders are being created, gets a
            // plain update with no metadata or sharing.
            if (document != null && !document.IsFolder && path != "/" && !string.IsNullOrEmpty(path))
            {
                this.oneDriveApi.UpdateFolderMetadata(this.credential.AuthenticateUrl, this.credential.OneDriveFolderPath + path, document, null, this.userProfileId, null, false, false, 0);
                return;
            }

            // Sharing is computed before the metadata, and the computation also caches this
            // folder's users for its children.
            bool requiresSharing = RequiresSharing(document);
            RoleHelper.SharingInfo sharingInfo = null;

            if (requiresSharing)
            {
                sharingInfo = GetSharingInfo(document, path, true);
            }

            List<SharePointMetaData> metaData;

            // An empty (not null) metadata list falls back to the default Author/Editor values.
            if (document.SharePointMeta != null && document.SharePointMeta.Count == 0)
            {
                metaData = this.GetDefaultMetaData(document);
            }
            else
            {
                metaData = document.SharePointMeta;
            }

            var resolvedMetaData = SetMetaData(metaData, path);

            // The root folder is never updated and never marked as processed.
            if (path != "/" && !string.IsNullOrEmpty(path))
            {
                var documentId = document != null ? document.Id : StringTable.Get(1968611061);
                logger.Debug(StringTable.Get(1968611041) + path + StringTable.Get(1968611032) + documentId);

                this.oneDriveApi.UpdateFolderMetadata(this.credential.AuthenticateUrl, this.credential.OneDriveFolderPath + path, document, sharingInfo, this.userProfileId, resolvedMetaData, false, requiresSharing, 0);
                // Marked only after a successful update, so a failed update can be retried later.
                this.reProcessObjects.Add(document.Id);

                logger.Debug(StringTable.Get(1968611022) + path + StringTable.Get(1968611032) + documentId);
            }
        }
        catch (ImportAbortedException ex)
        {
            // Only abort exceptions are caught here; other errors reach ProvisionFolder, which
            // turns them into aborts.
            logger.Warn(ex, StringTable.Get(1968610852) + path + StringTable.Get(1968663923) + ex.Message);
        }
    }

    /// <summary>
    /// Finds the source document that matches the given folder path
    /// </summary>
    private InternalDocument FindDocumentByPath(string path, string documentId)
    {
        // For Google the second argument is a document key and is looked up directly; a missing
        // key throws.
        if (this.configuration.MigrationPlatform == MigrationPlatformExport.Google)
        {
            return this.documents[documentId];
        }

        // Otherwise the path is compared against each document's first sorted folder name joined
        // with its title, case-insensitively, in a linear scan.
        path = path.StartsWith("/") ? path : "/" + path;

        var match = this.documents.FirstOrDefault(
            i => BuildDocumentPath(i.Value.FolderNames, string.IsNullOrEmpty(i.Value.Title) ? string.Empty : i.Value.Title)
                     .Equals(path, StringComparison.OrdinalIgnoreCase));

        // A default pair (null key) means no document matched.
        if (match.Key == null)
        {
            return null;
        }

        if (this.documents.ContainsKey(match.Key))
        {
            return this.documents[match.Key];
        }

        return null;
    }

    private void UpdateFoldersMetadata(Dictionary<string, InternalDocument> folders)
    {
        // Shortest path first, so parents are updated before children. Paths updated here are
        // remembered, so ProvisionFolder won't update them again.
        foreach (var folder in folders.OrderBy(i => i.Key.Length))
        {
            if (folder.Value != null && !this.reProcessStreams.Contains(folder.Key))
            {
                ApplyFolderMetadata(folder.Key, folder.Value);
                this.reProcessStreams.Add(folder.Key);
            }
        }
    }

    private void EnsureDocumentFolders(InternalDocument document, string folderPath, string localFolderPath, string truncatedFolderPath)
    {
        try
        {
            logger.Debug(StringTable.Get(1968609768), folderPath, localFolderPath, truncatedFolderPath);
            // Uses the same truncation choice as UploadDocument. skipLookup is true because email
            // content has no folder documents.
            var targetFolder = this.configuration.SharePointTruncateFolder ? truncatedFolderPath : localFolderPath;
            EnsureFolderPath(targetFolder, folderPath, document, true);
        }
        catch (Exception ex)
        {
            logger.Error(ex, StringTable.Get(1968609649) + ex.Message);
            throw new ImportAbortedException(string.Format(StringTable.Get(1968609471), ex.Message));
        }
    }

    /// <summary>
    /// Resolves the id of the destination document library
    /// </summary>
    private void CacheDocumentLibraryId()
    {
        // Runs only while no library id is set, so once an id is known the site is not queried
        // again.
        try
        {
            if (this.documentLibraryId == Guid.Empty)
            {
                logger.Debug(StringTable.Get(1968609504));

                var url = string.Empty;

                // Personal drives are looked up by a fixed library segment; site mode looks the
                // list up by documentLibraryName.
                if (!UsesClassicApi())
                {
                    url = UrlFormats.ObjectUrlFormats.BuildStringPath(this.credential.AuthenticateUrl, StringTable.Get(1968693200));
                }
                else
                {
                    url = UrlFormats.ObjectUrlFormats.BuildStringQuery(this.credential.AuthenticateUrl, this.documentLibraryName);
                }

                logger.Debug(StringTable.Get(1968609486) + url);
                var json = this.webTransport.ReadText(url, 0, true);

                if (!UsesClassicApi())
                {
                    var envelope = JsonConvert.DeserializeObject<SharePointModels.DataEnvelope>(json);

                    if (envelope.Data != null && envelope.Data.Results != null && envelope.Data.Results.Count > 0)
                    {
                        // Takes the id of the first result whose entity type name equals the same
                        // fixed segment used in the query.
                        this.documentLibraryId = new Guid(envelope.Data.Results
                            .Select(i => new Pair<string, string>(i.Id, i.EntityTypeName))
                            .FirstOrDefault(i => i.Second() == StringTable.Get(1968693200))
                            .First());
                    }
                    else
                    {
                        throw new Exception(StringTable.Get(1968609287));
                    }
                }
                else
                {
                    // The classic response also supplies the folder path, taken from the default
                    // view URL up to a fixed marker string.
                    var response = JsonConvert.DeserializeObject<ListModels.ResponseEnvelope>(json);

                    if (response.D != null && response.D.DefaultViewUrl != null)
                    {
                        this.documentLibraryId = new Guid(response.D.Id);
                        // A default view URL without the marker cannot yield a folder path, so the
                        // lookup fails.
                        var index = response.D.DefaultViewUrl.IndexOf(StringTable.Get(1968609391));

                        if (index != -1)
                        {
                            this.credential.OneDriveFolderPath = response.D.DefaultViewUrl.Substring(0, index);
                            this.libraryFolderPath = this.credential.OneDriveFolderPath;
                        }
                        else
                        {
                            throw new Exception(StringTable.Get(1968609346));
                        }
                    }
                    else
                    {
                        throw new Exception(StringTable.Get(1968610208));
                    }
                }

                logger.Debug(string.Format(StringTable.Get(1968610290), this.documentLibraryId, this.libraryFolderPath));
            }
        }
        catch (Exception ex)
        {
            // Logged and rethrown, so InitializeOneDrive fails without a library id.
            logger.Warn(ex, StringTable.Get(1968610107) + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// True when documentFiles holds a destination item for this document.
    /// </summary>
    private bool ExistsDocument(InternalDocument document)
    {
        SharePointItemDetail item;
        return OneDriveExtensions.TryGetSharepointItem(this.documentFiles, document, out item);
    }

    /// <summary>
    /// Removes the destination item of a changed document so it is migrated again
    /// </summary>
    /// <returns>Whether the document has to be migrated again</returns>
    private bool HandleForceRemigration(InternalDocument document)
    {
        // Outside delta migration nothing is ever forced and this returns false.
        if (this.configuration.DocumentsEnableDeltaDriveMigration)
        {
            // May set document.ForceRemigration when the destination hash differs from the source
            // hash.
            var changedItem = GetChangedItem(document);

            // Changed files have their destination item deleted, so the upload creates a fresh
            // one.
            if (!document.IsFolder && document.ForceRemigration)
            {
                try
                {
                    // Deletion succeeded, so the caller must upload again.
                    if (changedItem != null)
                    {
                        logger.Debug(StringTable.Get(1968606447) + document.OriginalLocation + StringTable.Get(1968672843) + document.Id);
                        this.oneDriveApi.DeleteListItem(this.credential.AuthenticateUrl, this.documentLibraryId, changedItem.ItemId, 0);
                        return true;
                    }

                    // No destination item or a failed deletion falls through to false, and the
                    // caller then treats the document as not forced.
                    logger.Debug(StringTable.Get(1968606244) + document.Id + StringTable.Get(1968684826));
                }
                catch (Exception ex)
                {
                    logger.Warn(StringTable.Get(1968606222) + document.Id + StringTable.Get(1968678652) + ex.Message);
                }
            }
            else
            {
                // Folders and unchanged files return the flag as set; folders are re-applied, not
                // deleted.
                return document.ForceRemigration;
            }
        }

        return false;
    }

    private SharePointItemDetail GetChangedItem(InternalDocument document)
    {
        try
        {
            SharePointItemDetail item;
            string hash;

            // Documents not in the destination have no hash to compare.
            if (!OneDriveExtensions.TryGetSharepointItem(this.documentFiles, document, out item))
            {
                hash = null;
            }
            else
            {
                hash = item?.Hash;
            }

            // Only a non-empty destination hash that differs counts as a change. Example:
            // destination "x1" and source "x2" force remigration; an empty destination hash never
            // does.
            if (!document.Hash.Equals(hash) && !string.IsNullOrEmpty(hash))
            {
                logger.Debug(StringTable.Get(1968607136), document.Id, document.Title, document.IsFolder ? StringTable.Get(1968607199) : StringTable.Get(1968607188));
                document.ForceRemigration = true;
                return item;
            }
        }
        catch (Exception ex)
        {
            // Errors are logged at debug level and treated as unchanged.
            logger.Debug(StringTable.Get(1968607180) + document.Id + StringTable.Get(1968678652) + ex.Message);
        }

        logger.Debug(StringTable.Get(1968606995) + document.Id);
        return null;
    }

    #endregion

    #region Metadata Processors

    /// <summary>
    /// Creates the group in the destination site when it does not exist
    /// </summary>
    /// <param name="group">Source group</param>
    public void EnsureGroup(OneDriveGroupCollection.Result group)
    {
        try
        {
            // The check uses the source login name, while the entry added below uses the login
            // name returned by the site.
            if (!this.GroupProfileDictionary.ContainsKey(group.LoginName))
            {
                logger.Debug(StringTable.Get(1968607068) + group.LoginName);

                // Only the group settings are copied into a new group body; null properties are
                // left out.
                var body = JsonConvert.SerializeObject(
                    new OneDriveGroupCollection.Result
                    {
                        Metadata = new OneDriveGroupCollection.Metadata { Type = StringTable.Get(1968606911) },
                        AllowMembersEditMembership = group.AllowMembersEditMembership,
                        AllowRequestToJoinLeave = group.AllowRequestToJoinLeave,
                        AutoAcceptRequestToJoinLeave = group.AutoAcceptRequestToJoinLeave,
                        Description = group.Description,
                        Title = group.Title,
                        OnlyAllowMembersViewMembership = group.OnlyAllowMembersViewMembership,
                        RequestToJoinLeaveEmailSetting = group.RequestToJoinLeaveEmailSetting
                    },
                    Formatting.None,
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                var url = UrlFormats.GroupUrlFormats.BuildGroupPath(this.credential.AuthenticateUrl);
                var response = JsonConvert.DeserializeObject<JsonModels.DataWrapper>(this.webTransport.SendBody(url, body, WebTransport.UpdateMode.None, 0));
                // The new group's id becomes resolvable through GetUserId under the returned login
                // name.
                this.GroupProfileDictionary.Add(response.Data.LoginName, response.Data.Id);
                logger.Debug(StringTable.Get(1968606894) + group.LoginName);
            }
            else
            {
                logger.Debug(StringTable.Get(1968606856) + group.LoginName + StringTable.Get(1968606946));
            }
        }
        catch (Exception ex)
        {
            logger.Warn(ex, StringTable.Get(1968606936) + group.LoginName + StringTable.Get(1968663923) + ex.Message);
        }
    }

    /// <summary>
    /// Creates the source field in the destination document library
    /// </summary>
    /// <param name="field">Source field</param>
    /// <param name="sourceListId">Source list id</param>
    public void EnsureField(SharePointFieldResourceCollection.Result field, Guid sourceListId)
    {
        try
        {
            // Names in customFields are skipped entirely, with only a debug log.
            if (this.customFields.Contains(field.StaticName, StringComparer.Ordinal))
            {
                logger.Debug(StringTable.Get(1968606782), this.internalFields.Contains(field.StaticName, StringComparer.Ordinal) ? StringTable.Get(1968606837) : StringTable.Get(1968606721), field.Title, field.StaticName, field.InternalName);
                return;
            }

            // Fields unknown to both sets are created from their schema, rewritten to point at the
            // destination list.
            if (!this.customFields.Contains(field.StaticName, StringComparer.Ordinal) && !this.internalFields.Contains(field.StaticName, StringComparer.Ordinal))
            {
                field.SchemaXml = UpdateSchemaXml(field.Title, field.SchemaXml, field.Formula, field.FieldTypeKind, sourceListId);
                logger.Debug(StringTable.Get(1968606822), field.Title, field.StaticName, field.InternalName);
                this.oneDriveApi.CreateField(this.credential.AuthenticateUrl, field.Title, this.documentLibraryId, field.SchemaXml, false, 0);
                logger.Debug(StringTable.Get(1968606799), field.Title, field.StaticName, field.InternalName);
            }
            else if (!this.customFields.Contains(field.StaticName, StringComparer.Ordinal) && this.internalFields.Contains(field.StaticName, StringComparer.Ordinal))
            {
                // Known internal fields are attached to the list as existing fields rather than
                // created.
                this.oneDriveApi.AddExistingField(this.credential.AuthenticateUrl, this.documentLibraryId, field.StaticName, Guid.Empty, 0);
                logger.Debug(StringTable.Get(1968605591), field.Title, field.StaticName, field.InternalName);
            }
        }
        catch (Exception ex)
        {
            logger.Warn(ex, StringTable.Get(1968605694), field.Title, field.StaticName, ex.Message);
        }
    }

    /// <summary>
    /// Points the field schema to the destination list
    /// </summary>
    private string UpdateSchemaXml(string title, string schemaXml, string formula, int fieldTypeKind, Guid sourceListId)
    {
        try
        {
            // Malformed XML is caught below and the original schema is returned unchanged.
            var document = XDocument.Parse(schemaXml);
            var root = document.Root;

            logger.Debug(string.Format(StringTable.Get(1968605503), title, (Microsoft.SharePoint.Client.FieldType)fieldTypeKind));

            // A list attribute that points at the source list (wrapped in fixed prefix and suffix
            // strings) is redirected to the destination library. Other targets are left as they
            // are.
            if (root.Attribute(StringTable.Get(1968605466)) != null)
            {
                var listAttribute = root.Attribute(StringTable.Get(1968605466));

                if (listAttribute != null)
                {
                    if (listAttribute.Value == StringTable.Get(1968605449) + sourceListId + StringTable.Get(1968605553))
                    {
                        logger.Debug(string.Format(StringTable.Get(1968605561), listAttribute.Value, this.documentLibraryId));
                        listAttribute.Value = StringTable.Get(1968605449) + this.documentLibraryId + StringTable.Get(1968605553);
                    }
                    else
                    {
                        logger.Debug(StringTable.Get(1968605507) + listAttribute.Value);
                    }
                }
            }

            // Same redirection for a second attribute that refers to the source list.
            if (root.Attribute(StringTable.Get(1968660791)) != null)
            {
                var sourceAttribute = root.Attribute(StringTable.Get(1968660791));

                if (sourceAttribute != null)
                {
                    if (sourceAttribute.Value == StringTable.Get(1968605449) + sourceListId + StringTable.Get(1968605553))
                    {
                        logger.Debug(string.Format(StringTable.Get(1968605337), sourceAttribute.Value, this.documentLibraryId));
                        sourceAttribute.Value = StringTable.Get(1968605449) + this.documentLibraryId + StringTable.Get(1968605553);
                    }
                    else
                    {
                        logger.Debug(StringTable.Get(1968605408) + sourceAttribute.Value);
                    }
                }
            }

            // One attribute is always removed before the field is created.
            if (root.Attribute(StringTable.Get(1968605244)) != null)
            {
                root.Attribute(StringTable.Get(1968605244)).Remove();
            }

            // A supplied formula replaces the formula element, when that element exists.
            if (formula != null && root.Element(StringTable.Get(1968605229)) != null)
            {
                var formulaElement = root.Element(StringTable.Get(1968605229));

                if (formulaElement != null)
                {
                    logger.Debug(StringTable.Get(1968605203) + formulaElement.Value + StringTable.Get(1968674254) + formula);
                    formulaElement.Value = formula;
                }
            }

            return document.ToString();
        }
        catch (System.Xml.XmlException ex)
        {
            logger.Warn(ex, StringTable.Get(1968605297) + ex.Message);
        }

        // Reached only after an XML parse error.
        return schemaXml;
    }

    /// <summary>
    /// Creates or updates the view in the destination document library
    /// </summary>
    /// <param name="view">Source view</param>
    public void EnsureView(SharePointViewCollection.Result view)
    {
        try
        {
            // The title's presence in viewFields is passed as the flag that chooses between update
            // and create.
            this.oneDriveApi.CreateOrUpdateView(view, this.credential.AuthenticateUrl, this.documentLibraryId, this.viewFields.Contains(view.Title), 0);
        }
        catch (Exception ex)
        {
            logger.Warn(ex, StringTable.Get(1968604544) + ex.Message);
        }
    }

    /// <summary>
    /// Resolves user and lookup values of the metadata
    /// </summary>
    /// <param name="metadata">Current Document Metadata</param>
    /// <param name="basePath">Current Document base path</param>
    /// <returns>A list containing the Meta data</returns>
    private List<SharePointMetaData> SetMetaData(List<SharePointMetaData> metadata, string basePath)
    {
        // Mutates the entries in place and returns the same list. Any error is logged and the
        // partly processed list is returned.
        try
        {
            for (int index = 0; index < metadata.Count; index++)
            {
                var item = metadata[index];

                // User fields: each entry's user is domain-replaced and resolved to a site user
                // id, and unresolved users are dropped.
                if (item.FieldType == typeof(FieldUserValue) || item.FieldType == typeof(FieldUserValue[]))
                {
                    logger.Debug(StringTable.Get(1968604402) + basePath);

                    var userValues = new List<FieldUserValue>();

                    foreach (AclItem acl in item.UserGroupValues)
                    {
                        if (!string.IsNullOrEmpty(acl.User))
                        {
                            var user = acl.User;
                            DomainReplacer.ReplaceDomainAddreses(ref user, DomainReplacementType.DestinationEmail, this.configuration, null);
                            // The ACL role, not its scope, is passed as the principal type here.
                            var userId = GetUserId(user, acl.Role);

                            if (userId > 0)
                            {
                                userValues.Add(new FieldUserValue { LookupId = userId });
                            }
                            else
                            {
                                logger.Debug(StringTable.Get(1968604356) + user + StringTable.Get(1968604193) + item.FieldStaticName);
                            }
                        }
                    }

                    // Author and Editor with no source values fall back to the migrating account's
                    // site user id.
                    if (("Author".Equals(item.FieldStaticName) || "Editor".Equals(item.FieldStaticName)) && item.UserGroupValues.Count == 0)
                    {
                        userValues.Add(new FieldUserValue { LookupId = this.userProfileId });
                    }

                    metadata[index].FieldData = userValues;
                }
                else if (item.FieldType == typeof(FieldLookupValue) || item.FieldType == typeof(FieldLookupValue[]))
                {
                    // Lookup values are destination paths, resolved to item ids through
                    // cachedPathItems.
                    logger.Debug(StringTable.Get(1968604191) + basePath);

                    var lookupValues = new List<FieldLookupValue>();
                    var missingValues = new List<string>();

                    // Example: values "/A/x.docx" and "/B/y.docx" with only the first cached give
                    // FieldData [id of x], and "/B/y.docx" is queued.
                    foreach (var value in item.LookUpValues)
                    {
                        if (!this.cachedPathItems.ContainsKey(value))
                        {
                            missingValues.Add(value);
                        }
                        else
                        {
                            lookupValues.Add(new FieldLookupValue { LookupId = this.cachedPathItems[value].ItemId });
                        }
                    }

                    // Unresolved values are queued under basePath, so a later pass can fill them
                    // once their targets are migrated.
                    if (missingValues.Count > 0)
                    {
                        if (this.lookupReprocess.ContainsKey(basePath))
                        {
                            var fieldlookupCollection = this.lookupReprocess[basePath];
                            fieldlookupCollection.Add(
                                new SharePointMetaData
                                {
                                    LookUpValues = missingValues.ToList(),
                                    FieldStaticName = item.FieldStaticName,
                                    FieldType = item.FieldType
                                });

                            this.lookupReprocess[basePath] = fieldlookupCollection;
                        }
                        else
                        {
                            var fieldlookupCollection = new List<SharePointMetaData>();
                            var lookupMetaData = new SharePointMetaData();
                            lookupMetaData.LookUpValues = missingValues;
                            lookupMetaData.FieldType = item.FieldType;
                            lookupMetaData.FieldStaticName = item.FieldStaticName;
                            fieldlookupCollection.Add(lookupMetaData);
                            this.lookupReprocess.Add(basePath, fieldlookupCollection);
                        }
                    }

                    // No resolved value clears the field data instead of sending an empty list.
                    if (lookupValues.Count > 0)
                    {
                        metadata[index].FieldData = lookupValues;
                    }
                    else
                    {
                        metadata[index].FieldData = null;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.Warn(ex, StringTable.Get(1968604261) + ex.Message);
        }

        return metadata;
    }

    /// <summary>
    /// Default Metadata for each document
    /// </summary>
    /// <param name="document">Internal Document</param>
    /// <returns>A list containing the metadata</returns>
    private List<SharePointMetaData> GetDefaultMetaData(InternalDocument document)
    {
        var defaultMetaData = new List<SharePointMetaData>();

        try
        {
            var author = new SharePointMetaData();
            author.FieldType = typeof(FieldUserValue);
            author.FieldStaticName = "Author";

            // The owner's domain is replaced before resolution, so Author points at the
            // destination account.
            var ownerEmail = document.OwnerEmail;
            DomainReplacer.ReplaceDomainAddreses(ref ownerEmail, DomainReplacementType.DestinationEmail, this.configuration, null);

            // Resolving here also caches the owner for later sharing lookups.
            var ownerId = GetUserId(ownerEmail, StringTable.Get(1968664841));
            var ownerAcl = new AclItem();
            ownerAcl.Scope = StringTable.Get(1968664841);

            // Author is the owner when resolvable, else the migrating account if its email is
            // valid. Otherwise the ACL has no user, and SetMetaData skips it and falls back to
            // userProfileId.
            if (ownerId > 0)
            {
                logger.Debug(StringTable.Get(1968610827) + document.OwnerEmail + StringTable.Get(1968674254) + ownerEmail);
                ownerAcl.User = ownerEmail;
            }
            else if (!string.IsNullOrEmpty(this.credential.UserEmail) && StringUtil.IsValidEmail(this.credential.UserEmail))
            {
                logger.Debug(StringTable.Get(1968610922) + document.OwnerEmail + StringTable.Get(1968674254) + ownerEmail + StringTable.Get(1968609726));
                ownerAcl.User = this.credential.UserEmail;
            }

            author.UserGroupValues.Add(ownerAcl);
            defaultMetaData.Add(author);

            // Editor is always the migrating account.
            var editor = new SharePointMetaData();
            editor.FieldType = typeof(FieldUserValue);
            editor.FieldStaticName = "Editor";

            var editorAcl = new AclItem();
            editorAcl.Scope = StringTable.Get(1968664841);
            editorAcl.User = this.credential.UserEmail;
            editor.UserGroupValues.Add(editorAcl);
            defaultMetaData.Add(editor);
        }
        catch (Exception ex)
        {
            logger.Warn(ex, StringTable.Get(1968609687) + ex.Message);
        }

        return defaultMetaData;
    }

    /// <summary>
    /// Ensures a note field in the given list
    /// </summary>
    /// <param name="name">Field title</param>
    /// <param name="listId">List id</param>
    /// <returns>The field id</returns>
    private Guid EnsureNoteField(string name, Guid listId)
    {
        try
        {
            logger.Debug(StringTable.Get(1968605104) + name + StringTable.Get(1968605097));

            // Looks the field up by title on the list first, so an existing note field is reused.
            var url = UrlFormats.ObjectUrlFormats.RoleUrlFormats.BuildRoleByOwner(this.credential.AuthenticateUrl, name, listId);
            logger.Debug(StringTable.Get(1968605080) + name + StringTable.Get(1968605174) + url);

            var fields = JsonConvert.DeserializeObject<SharePointFieldResourceCollection.Data>(this.webTransport.ReadText(url, 0, true));
            // The first match wins when several fields share the title.
            var field = fields != null && fields.D.Results != null ? CollectionHelper.GetFirst(fields.D.Results) : null;

            if (field != null)
            {
                logger.Debug(name + StringTable.Get(1968605141) + field.Id);
                return new Guid(field.Id);
            }

            // FieldTypeKind 3 is Note, a multi-line text field, in the SharePoint FieldType
            // enumeration.
            logger.Debug(StringTable.Get(1968604987) + name);

            var body = JsonConvert.SerializeObject(
                new FieldResponses.FieldDefinition
                {
                    Metadata = new FieldResponses.EntryMetadata { MetadataType = StringTable.Get(1968604945) },
                    Title = name,
                    FieldTypeKind = 3
                },
                Formatting.None,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            var createUrl = UrlFormats.ObjectUrlFormats.RoleUrlFormats.BuildRoleByName(this.credential.AuthenticateUrl, listId, string.Empty);
            var created = JsonConvert.DeserializeObject<FieldResponses.ResultData>(this.webTransport.SendBody(createUrl, body, WebTransport.UpdateMode.None, 0));

            logger.Debug(name + StringTable.Get(1968604928) + created.FieldDefinition.Id);
            return new Guid(created.FieldDefinition.Id);
        }
        catch (Exception ex)
        {
            // Rethrown, so the library setup in InitializeOneDrive or EnsureLibrary fails.
            logger.Warn(ex, StringTable.Get(1968605033) + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Ensures the sharing columns in the destination document library
    /// </summary>
    private void EnsureSharingColumns()
    {
        // Three columns identified by fixed GUIDs, each paired with a name and a schema string.
        var columns = new List<ExtendedPropertyDescriptor>();

        var sharedWithUsers = new ExtendedPropertyDescriptor();
        sharedWithUsers.SetGuid(OneDriveConstants.ONEDRIVE_SHARED_WITH_USERS_ID);
        sharedWithUsers.SetName(StringTable.Get(1968659935));
        sharedWithUsers.SetMapiType(StringTable.Get(1968604835));
        columns.Add(sharedWithUsers);

        var sharedWithDetails = new ExtendedPropertyDescriptor();
        sharedWithDetails.SetGuid(OneDriveConstants.ONEDRIVE_SHARED_WITH_DETAILS_ID);
        sharedWithDetails.SetName(StringTable.Get(1968659943));
        sharedWithDetails.SetMapiType(StringTable.Get(1968603617));
        columns.Add(sharedWithDetails);

        var sharingHintHash = new ExtendedPropertyDescriptor();
        sharingHintHash.SetGuid(OneDriveConstants.ONEDRIVE_SHARING_HINT_HASH_ID);
        sharingHintHash.SetName(StringTable.Get(1968603173));
        sharingHintHash.SetMapiType(StringTable.Get(1968603155));
        columns.Add(sharingHintHash);

        logger.Debug(string.Format(StringTable.Get(1968603986), this.credential.AuthenticateUrl, this.documentLibraryId));

        // First pass: checks each column with an empty scope argument and creates it from its
        // schema when missing. Each column fails independently, with only a warning.
        foreach (var column in columns)
        {
            try
            {
                logger.Debug(string.Format(StringTable.Get(1968603808), column.GetName(), this.documentLibraryId));

                if (!this.oneDriveApi.FieldExists(this.credential.AuthenticateUrl, this.documentLibraryId, string.Empty, column.GetGuid(), 0))
                {
                    logger.Debug(StringTable.Get(1968603776), column.GetName(), this.credential.AuthenticateUrl, this.documentLibraryId);
                    this.oneDriveApi.CreateFieldFromXml(this.credential.AuthenticateUrl, column.GetMapiType(), false, 0, this.documentLibraryId);
                }
                else
                {
                    logger.Debug(StringTable.Get(1968603875) + column.GetName() + StringTable.Get(1968603856) + this.credential.AuthenticateUrl + StringTable.Get(1968603842));
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, StringTable.Get(1968603699) + column.GetName() + StringTable.Get(1968663923) + ex.Message);
            }
        }

        logger.Debug(StringTable.Get(1968603653));

        // Second pass: checks each column with a null scope argument and adds it to the library as
        // an existing field when missing.
        foreach (var column in columns)
        {
            try
            {
                logger.Debug(StringTable.Get(1968603758) + column.GetName());

                if (!this.oneDriveApi.FieldExists(this.credential.AuthenticateUrl, this.documentLibraryId, null, column.GetGuid(), 0))
                {
                    logger.Debug(StringTable.Get(1968635315) + column.GetName() + StringTable.Get(1968635311) + this.credential.AuthenticateUrl);
                    this.oneDriveApi.AddExistingField(this.credential.AuthenticateUrl, this.documentLibraryId, null, column.GetGuid(), 0);
                }
                else
                {
                    logger.Debug(StringTable.Get(1968603875) + column.GetName() + StringTable.Get(1968635277) + this.credential.AuthenticateUrl + StringTable.Get(1968603842));
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, StringTable.Get(1968635368) + column.GetName() + StringTable.Get(1968663923) + ex.Message);
            }
        }
    }

    #endregion

    #region Utils

    private string BuildDocumentPath(List<string> folderNames, string title)
    {
        var path = string.Empty;

        // Uses the alphabetically first folder name. Example: folder names ["/Z", "/A"] and title
        // "C" give "/A/C"; no folder names give "/C".
        if (folderNames.Count > 0)
        {
            path = string.Join("/", new[] { folderNames.OrderBy(i => i).FirstOrDefault(), title });
        }
        else
        {
            path = "/" + title;
        }

        path = path.StartsWith("/") ? path : "/" + path;
        return path;
    }

    private bool RequiresSharing(InternalDocument document)
    {
        // Sharing applies to each source type only when its sharing type is not None. GoogleDrive
        // always counts as enabled.
        bool sharingEnabled =
            document.StreamType == DocumentLocationType.SharePoint && this.configuration.SharePointDocumentSharingType != DocumentEmailSharingType.None
            || document.StreamType == DocumentLocationType.FileSystem && this.configuration.DocumentFileSystemSharingType != DocumentEmailSharingType.None
            || document.StreamType == DocumentLocationType.Box && this.configuration.BoxDocumentSharingType != DocumentEmailSharingType.None
            || document.StreamType == DocumentLocationType.Dropbox && this.configuration.DropboxDocumentSharingType != DocumentEmailSharingType.None
            || document.StreamType == DocumentLocationType.SharePointOnPremise && this.configuration.SharePointOnPremiseDocumentSharingType != DocumentEmailSharingType.None
            || document.StreamType == DocumentLocationType.GoogleDrive;

        // Email messages add their own switch on top of the source-type rule.
        bool emailSharingEnabled = sharingEnabled
            || document.StreamType == DocumentLocationType.EmailMessage && this.configuration.DocumentEmailSharingType != DocumentEmailSharingType.None;

        // Folders with an ACL and enabled source sharing need sharing.
        if ((document.IsFolder && document.AclList != null) & sharingEnabled)
        {
            return true;
        }

        // Any document with an ACL needs sharing when either switch is on. Example: a file system
        // file with an ACL and its sharing type None returns false.
        if (document.AclList != null & emailSharingEnabled)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets the folder path of the document from its folder names
    /// </summary>
    private string GetFolderPath(InternalDocument document)
    {
        var folderPath = string.Empty;

        if (document.IsFolder)
        {
            // A folder whose single null folder name sits at the root maps to the library root,
            // unless top-level folders are kept.
            if (document.FolderNames.OrderBy(i => i).Where(i => i == null).Count() == 1 && !this.configuration.DocumentsTopLevelFolder)
            {
                folderPath = string.Empty;
            }
            else if (document.FolderNames.OrderBy(i => i).Where(i => i == string.Empty).Count() == 1)
            {
                // A single empty folder name places the folder directly under the root under its
                // own title.
                folderPath = document.Title;
            }
            else
            {
                // Otherwise the first non-empty folder name (sorted) is joined with the title.
                // Example: ["/Z", "/A"] and "New" give "/A/New".
                folderPath = string.Join("/", new[] { document.FolderNames.OrderBy(i => i).FirstOrDefault(i => !string.IsNullOrEmpty(i)), document.Title });
            }
        }
        else
        {
            // Files use only their first non-empty folder name. No names give "", which becomes
            // "/".
            folderPath = string.Join("/", new[] { document.FolderNames.OrderBy(i => i).FirstOrDefault(i => !string.IsNullOrEmpty(i)) });
        }

        // Every returned path starts with "/". ResolveFolderPath relies on this to detect the
        // root.
        if (!folderPath.StartsWith("/"))
        {
            folderPath = "/" + folderPath;
        }

        return folderPath;
    }

    #endregion
}

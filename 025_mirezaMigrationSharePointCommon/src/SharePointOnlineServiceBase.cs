/*
 * Prepares a SharePoint Online migration target and gives derived services shared helpers for
 * uploading and for detecting duplicates. Initialise first resolves the destination site. For a
 * user, it polls for the OneDrive URL and queues site creation if needed. For a team site or
 * subsite, it checks the site and creates it when configuration allows. The resolved URL goes into
 * _oneDriveConfig.AuthenticateUrl, and the document library, list id, path limits, path manager,
 * migration API configuration and ACL items are then filled in from it. ProcessAttachment,
 * EnsureFolderExists and DocumentLibraryItems read those fields, so Initialise must complete
 * first. DocumentLibraryItems pages through the library's existing items into the import cache,
 * and ProcessAttachment uploads bytes and reports each outcome through ProcessResult.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Interfaces;
using Microsoft.Graph.Models.ODataErrors;
using Newtonsoft.Json;
using NLog;
using ListItem = mireza.Migration.SharePoint.Common.ListItemsRootObject.ListItem;

namespace mireza.Migration.SharePoint.Common;

public abstract class SharePointOnlineServiceBase
{
    /// <summary>
    /// Serialises folder creation in EnsureFolderExists, keyed on each cumulative folder path, so
    /// that concurrent uploads do not create the same folder twice.
    /// </summary>
    protected readonly GlobalLockManager LockManager = new();
    protected readonly IConfigurationResolver ConfigurationResolver;
    protected readonly IDbAccess DocumentLoader;
    protected readonly IGraphServiceReader GraphServiceReader;
    protected readonly ISharePointAdminService SharePointAdminService;
    protected readonly IOneDriveCsom OneDriveCsom;
    protected readonly IOneDriveRest OneDriveRest;
    protected readonly UserConfiguration UserConfiguration;
    protected readonly IUserStatistics UserStatistics;
    /// <summary>
    /// Set by InitialiseAsync from the chosen document library and stays Guid.Empty until then; it
    /// keys every cache lookup and write in this class.
    /// </summary>
    protected Guid _documentListUniqueId;

    protected Dictionary<string, InternalDocument> _folderMap = new();
    protected readonly HashSet<string> ProcessedFoldersIds = new();
    protected IOneDriveConfig _oneDriveConfig;
    protected List<AclItem> _listAclItems = new();
    protected ISharePointLibraryManager _sharePointLibraryManager;
    protected ISharePointPathManager _sharePointPathManager = null!;
    protected string _teamSiteDocumentLibraryTitle;
    protected PathTruncator _truncatePath = null!;
    protected readonly string UnifiedGroupMicrosoftTeamSharePointUrl;
    protected IMigrationApiConfiguration _migrationApiConfiguration;
    /// <summary>
    /// Highest list item id seen by DocumentLibraryItems; it only ever increases, so it ends as the
    /// maximum id across all pages.
    /// </summary>
    protected int _currentListItemId;

    /// <summary>
    /// Seven dependencies are required and checked for null. graphServiceReader, userStatistics and
    /// unifiedGroupMicrosoftTeamUrl may be null; graphServiceReader is used only by
    /// GetSharePointSite on the sites path.
    /// </summary>
    protected SharePointOnlineServiceBase(UserConfiguration userConfiguration, ISharePointAdminService sharePointAdminService,
        IOneDriveConfig oneDriveConfig, IOneDriveCsom oneDriveCsom, IOneDriveRest oneDriveRest, IConfigurationResolver configurationResolver,
        IDbAccess documentLoader, IUserStatistics userStatistics, IGraphServiceReader graphServiceReader = null, string unifiedGroupMicrosoftTeamUrl = null)
    {
        ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
        ThrowIf.Argument.IsNull(sharePointAdminService, nameof(sharePointAdminService));
        ThrowIf.Argument.IsNull(oneDriveConfig, nameof(oneDriveConfig));
        ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));
        ThrowIf.Argument.IsNull(oneDriveRest, nameof(oneDriveRest));
        ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));
        ThrowIf.Argument.IsNull(documentLoader, nameof(documentLoader));

        OneDriveCsom = oneDriveCsom;
        OneDriveRest = oneDriveRest;
        ConfigurationResolver = configurationResolver;
        GraphServiceReader = graphServiceReader;
        DocumentLoader = documentLoader;
        UserStatistics = userStatistics;
        _oneDriveConfig = oneDriveConfig;
        SharePointAdminService = sharePointAdminService;
        UserConfiguration = userConfiguration;
        // MaxPath of the truncator is assigned later in InitialiseAsync, once the library's
        // server-relative URL is known.
        _truncatePath = new PathTruncator(ConfigurationResolver.Configuration, UserConfiguration.ImportName);
        UnifiedGroupMicrosoftTeamSharePointUrl = unifiedGroupMicrosoftTeamUrl;
        // The library manager has no site data until InitialiseAsync calls its Initialise with the
        // resolved URL; SiteLists and GetListUniqueId depend on that call.
        _sharePointLibraryManager = new SharePointLibraryManager(ConfigurationResolver.Configuration, userStatistics, userConfiguration, oneDriveCsom);
    }

    private static readonly global::NLog.Logger Log = LogManager.GetLogger("SharePointOnlineService");

    /// <summary>
    /// Only meaningful after Initialise has run; before that it returns Guid.Empty.
    /// </summary>
    public Guid DocumentListUniqueId => _documentListUniqueId;

    /// <summary>
    /// Forwards to the library manager, so it is empty or unloaded until Initialise has run.
    /// </summary>
    public Dictionary<Guid, InternalSharePointList> SiteLists => _sharePointLibraryManager.SiteLists;

    /// <summary>
    /// Wraps one document outcome into a single-item batch for ItemResultsHelper. For example,
    /// ProcessAttachment passes code 201 with size 0 when the attachment was already present, and
    /// 200 with the real file size after an upload. A null extraDetail is stored as an empty
    /// string.
    /// </summary>
    protected void ProcessResult(string documentId, string message, long size, int code, string hash,
        FailedItemRetry failedItemRetry, string extraDetail = null)
    {
        ItemResultsHelper.ProcessResults(ConfigurationResolver.Configuration, DocumentLoader, UserStatistics,
            new List<BatchResult>
            {
                new(documentId, code, message)
                {
                    Hash = hash,
                    ExtraDetail = extraDetail ?? string.Empty,
                    FailedItem = failedItemRetry
                }
            }, MessageType.Document, new List<IImportMessage> { new ImportMessageBase(documentId, size) },
            UserConfiguration.ImportName);
    }

    /// <summary>
    /// Runs synchronously on the calling thread and can block for up to the configured provisioning
    /// timeout, because the polling loops wait 30 seconds between checks.
    /// </summary>
    protected void Initialise(bool isSitesMigration)
    {
        InitialiseAsync(isSitesMigration);
    }

    /// <summary>
    ///     If necessary, create new Team Site or Sub Site.
    /// </summary>
    private void CreateTeamSiteSubSite()
    {
        // Describes the target site from the import name, family name and object type; its
        // SiteUrl, ParentSiteUrl and SubSite values drive every branch below.
        var sharePointTeamSiteImport = new SharePointTeamSiteImport(UserConfiguration.ImportName, UserConfiguration.FamilyName, UserConfiguration.ObjectType);
        bool siteExist, subSiteProvisioning;
        Stopwatch stopWatchSiteProvisioning;
        // Only TeamSite imports require SharePointUrl to be configured. Other types, such as
        // groups and channels, take their URL from UnifiedGroupMicrosoftTeamSharePointUrl in the
        // else branch.
        if (UserConfiguration.ObjectType == UserType.TeamSite)
        {
            ///
            /// Parse the Configuration SharePointTeamSite and validate
            ///
            if (ConfigurationResolver.SharePointUrl.Length == 0)
            {
                Log.Warn("Missing Configuration SharePointUrl");
                throw new SharePointImporterException("Missing Configuration SharePointUrl");
            }

            ///
            /// Parse the Configuration SharePointTeamSite and validate
            /// 
            if (sharePointTeamSiteImport.Type == SharePointTeamSiteBase.TeamTypes.Tenant)
                sharePointTeamSiteImport.ValidateTeamSite(ConfigurationResolver.SharePointUrl);
            else
                sharePointTeamSiteImport.ValidateTeamSite(ConfigurationResolver.SharePointUrl);

            Log.Debug("sharePointTeamSiteImport: {@sharePointTeamSiteImport}", sharePointTeamSiteImport);
        }
        else
        {
            // An absolute group URL is used unchanged. Otherwise it is appended to SharePointUrl,
            // so a value of "/sites/x" becomes SharePointUrl + "/sites/x".
            sharePointTeamSiteImport.SiteUrl = Uri.TryCreate(UnifiedGroupMicrosoftTeamSharePointUrl, UriKind.Absolute, out _) ?
                UnifiedGroupMicrosoftTeamSharePointUrl :
                ConfigurationResolver.SharePointUrl + UnifiedGroupMicrosoftTeamSharePointUrl;
        }

        // Subsites need their parent site to exist first, so this branch polls instead of doing a
        // single check.
        if (sharePointTeamSiteImport.SubSite)
        {
            ValidateMaxPath(sharePointTeamSiteImport);

            var reCreateSubSite = false;
            siteExist = false;
            subSiteProvisioning = false;
            stopWatchSiteProvisioning = new Stopwatch();
            stopWatchSiteProvisioning.Start();
            // Each pass ends with a 30-second wait, so the number of passes is roughly the timeout
            // divided by 30000 ms. For example, a timeout of 300000 allows about 10 passes.
            while (stopWatchSiteProvisioning.Elapsed <
                   TimeSpan.FromMilliseconds(ConfigurationResolver.Configuration.SharePointProvisionSitesTimeoutCheck))
            {
                UserStatistics?.UpdateStatus("Site check existing", MigrationState.InProgress);

                // Once the parent has been found, it is not looked up again on later passes.
                if (!subSiteProvisioning)
                {
                    // Check the parent team site exists
                    subSiteProvisioning = GetSharePointSite(sharePointTeamSiteImport.ParentSiteUrl) != null;
                }

                Log.Debug("Subsite check, subSiteProvisioning State: {subSiteProvisioning}, {time}, {Max}", subSiteProvisioning,
                    stopWatchSiteProvisioning.ElapsedMilliseconds,
                    TimeSpan.FromMilliseconds(ConfigurationResolver.Configuration.SharePointProvisionSitesTimeoutCheck)
                );

                // Anticipate for if already created before or data collector - sub site may be first or quicker also, just ignore the error
                if (subSiteProvisioning)
                {
                    UserStatistics?.UpdateStatus("Site creating SubTeamSite", MigrationState.InProgress);
                    Log.Debug("Start check subsite url");
                    siteExist = GetSharePointSite(sharePointTeamSiteImport.SiteUrl) != null;
                    // reCreateSubSite limits creation to one attempt per call. Later passes only
                    // poll until the new subsite becomes visible.
                    if (!siteExist && !reCreateSubSite &&
                        ConfigurationResolver.Configuration.SharePointProvisionOneDriveSite)
                    {
                        UserStatistics?.UpdateStatus("Site check creation", MigrationState.InProgress);
                        Log.Debug("Create subsite url {url}", sharePointTeamSiteImport.SiteUrl);
                        OneDriveCsom.CreateSubTeamSite(
                            sharePointTeamSiteImport.ParentSiteUrl, sharePointTeamSiteImport, 0
                        );
                        Log.Debug("Created subsite url {url}", sharePointTeamSiteImport.SiteUrl);
                        UserStatistics?.UpdateStatus("Site created SubTeamSite", MigrationState.InProgress);
                        reCreateSubSite = true;
                    }
                    else if (!siteExist && !ConfigurationResolver.Configuration.SharePointProvisionOneDriveSite)
                    {
                        throw new SharePointImporterException(
                            sharePointTeamSiteImport.SiteUrl + " does not exist and SharePointProvisionOneDriveSite is false");
                    }

                    if (siteExist)
                        break;
                }

                // Joining the current thread with a timeout acts as a 30-second sleep between
                // checks.
                Thread.CurrentThread.Join(30 * 1000);
            }

            // After the timeout, the two messages separate a parent that was never found from a
            // subsite that never appeared.
            if (!siteExist && !subSiteProvisioning)
            {
                throw new SharePointImporterException(
                    "Parent Site no longer exists. Impossible to create the sub-query team site");
            }

            if (!siteExist)
                throw new SharePointImporterException(
                    "Subsite does not exist. Impossible to create the sub-query team site");
        }
        else
        {
            // A top-level site gets one existence check. When provisioning is enabled it is
            // created, but this method does not re-check it afterwards.
            ValidateMaxPath(sharePointTeamSiteImport);

            // Test site exists else create
            var site = GetSharePointSite(sharePointTeamSiteImport.SiteUrl);

            if (site is null)
            {
                if (ConfigurationResolver.Configuration.SharePointProvisionOneDriveSite)
                {
                    var stopWatch = new Stopwatch();
                    stopWatch.Start();
                    Log.Debug("Create new TeamSite: {SiteUrl}", sharePointTeamSiteImport.SiteUrl);
                    UserStatistics?.UpdateStatus("Site creating", MigrationState.InProgress);

                    OneDriveCsom.CreateTeamSite(
                        ConfigurationResolver.SharePointAdminUrl,
                        sharePointTeamSiteImport.SiteUrl,
                        sharePointTeamSiteImport.Name,
                        ConfigurationResolver.AdminUserName, 0);

                    Log.Debug("Created new Team site: {SiteUrl}, {Elapsed}",
                        sharePointTeamSiteImport.SiteUrl,
                        stopWatch.Elapsed);
                }
                else
                {
                    throw new SharePointImporterException(sharePointTeamSiteImport.SiteUrl +
                                                          " does not exist and SharePointProvisionOneDriveSite is false");
                }
            }
        }

        // Every later CSOM and REST call in this class targets the URL stored here.
        _oneDriveConfig.AuthenticateUrl = sharePointTeamSiteImport.SiteUrl;
    }

    /// <summary>
    /// Splits the URL into host and server-relative path for the Graph lookup and returns null when
    /// an ODataError occurs. An accessDenied code is turned into FailMigrationException instead, so
    /// the polling loops stop rather than retrying. Exceptions of other types are not caught here.
    /// </summary>
    private Microsoft.Graph.Models.Site GetSharePointSite(string siteUrl)
    {
        try
        {
            O365GroupHelper.GetHostAndPath(siteUrl, out var hostName, out var serverRelativePath);
            var site = GraphServiceReader.GetSharePointSite(serverRelativePath, hostName);
            return site;
        }
        catch (ODataError ex)
        {
            if ("accessDenied".Equals(ex.Error.Code, StringComparison.OrdinalIgnoreCase))
            {
                // Prevent sub-sequential attempts
                throw new FailMigrationException(ex.Message, ex);
            }

            Log.Error(ex, "Exception get site details... " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Skipped entirely when a group URL was supplied. Otherwise the result rests on
    /// IsValidTeamSiteLength, and the numbers 136 and 255 appear only in the log and exception text
    /// for site and subsite respectively.
    /// </summary>
    private void ValidateMaxPath(SharePointTeamSiteImport sharePointTeamSiteImport)
    {
        if (!string.IsNullOrEmpty(UnifiedGroupMicrosoftTeamSharePointUrl)) return;

        if (!sharePointTeamSiteImport.IsValidTeamSiteLength && !sharePointTeamSiteImport.SubSite)
        {
            Log.Warn("Site url {Max} exceeds limit {Length}", 136,
                sharePointTeamSiteImport.ValidTeamSiteLength);
            throw new SharePointImporterException(
                $"Site url exceeds limit (136), length ({sharePointTeamSiteImport.SiteUrl.Length}), maximum Nickname ({sharePointTeamSiteImport.ValidTeamSiteLength})");
        }

        if (!sharePointTeamSiteImport.IsValidTeamSiteLength && sharePointTeamSiteImport.SubSite)
        {
            Log.Warn("Sub site url {Max} exceeds limit {Length}", 255,
                sharePointTeamSiteImport.ValidTeamSiteLength);
            throw new SharePointImporterException(
                $"Sub site url exceeds limit (255), length ({sharePointTeamSiteImport.SiteUrl.Length}), maximum Nickname ({sharePointTeamSiteImport.ValidTeamSiteLength})");
        }
    }

    /// <summary>
    /// With an education license, creation is queued without first checking for an existing
    /// OneDrive. Otherwise a non-empty URL from the lookup means the site already exists, and
    /// nothing is queued.
    /// </summary>
    private void EnqueueCreateOneDriveUserSite(string importName)
    {
        try
        {
            if (!ConfigurationResolver.Configuration.SharePointEducationLicense)
            {
                var url = SharePointAdminService.GetOneDriveSiteUrl(_oneDriveConfig);

                if (!string.IsNullOrEmpty(url)) return;

                UserStatistics?.UpdateStatus("Site creating", MigrationState.InProgress);
                EnqueueCreateOneDrive(importName);
            }
            else
            {
                UserStatistics?.UpdateStatus("Site creating", MigrationState.InProgress);
                EnqueueCreateOneDrive(importName);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Exception in EnqueueCreateOneDriveUserSite. {Message}", ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Turns the import name into an email address on the configured domain and queues a
    /// one-element bulk personal-site creation request.
    /// </summary>
    private void EnqueueCreateOneDrive(string importName)
    {
        ThrowIf.Argument.IsEmpty(importName, nameof(importName));

        var email = AsUserEmailHelper.ImportExportAsEmailAddress(importName, ConfigurationResolver.Domain, false);

        OneDriveCsom.CreatePersonalSiteEnqueueBulk(ConfigurationResolver.SharePointAdminUrl, new[] { email }, 0);
    }

    /// <summary>
    /// Polls the admin service for the user's OneDrive URL until the provisioning timeout. An empty
    /// result or "UserHasNoOneDrive" counts as missing: creation is queued once, a status is set,
    /// and the loop waits 30 seconds. Any other value becomes AuthenticateUrl and ends the loop.
    /// </summary>
    private void InitialiseHandleUserSite()
    {
        try
        {
            Log.Debug("InitialiseAsync OneDrive");

            Stopwatch stopWatchOneDriveProvisioning = new Stopwatch();
            stopWatchOneDriveProvisioning.Start();
            UserStatistics?.UpdateStatus("Site check creation", MigrationState.InProgress);
            var onedrive = false;

            string onedriveUrl;
            while (stopWatchOneDriveProvisioning.Elapsed <
                   TimeSpan.FromMilliseconds(ConfigurationResolver.Configuration.SharePointProvisionSitesTimeoutCheck))
            {
                onedriveUrl = SharePointAdminService?.GetOneDriveSiteUrl(_oneDriveConfig);

                // A missing OneDrive fails immediately when provisioning is disabled, so no
                // creation request is queued in that case.
                if (string.IsNullOrEmpty(onedriveUrl) || "UserHasNoOneDrive".Equals(onedriveUrl))
                {
                    Log.Warn("No OneDrive site found");
                    if (!ConfigurationResolver.Configuration.SharePointProvisionOneDriveSite)
                    {
                        throw new SharePointImporterException($"OneDrive has not been provisioned for this User");
                    }

                    // The onedrive flag ensures only the first missing result queues a creation
                    // request; later passes just keep waiting.
                    if (ConfigurationResolver.Configuration.SharePointProvisionOneDriveSite && !onedrive)
                    {
                        EnqueueCreateOneDriveUserSite(UserConfiguration.ImportName);
                        onedrive = true; //just once
                    }

                    if ("UserHasNoOneDrive".Equals(onedriveUrl))
                    {
                        Log.Debug("Site creating");
                        UserStatistics?.UpdateStatus("Site creating", MigrationState.InProgress);
                    }
                    else
                    {
                        Log.Debug("Site creation invalid url");
                        UserStatistics?.UpdateStatus("Site check creation", MigrationState.InProgress);
                    }

                    Thread.CurrentThread.Join(30 * 1000);
                }
                else
                {
                    if (_oneDriveConfig is null) break;
                    _oneDriveConfig.AuthenticateUrl = onedriveUrl;
                    Log.Debug("OneDriveConfigAuth : {oneDriveConfigAuth}", _oneDriveConfig.AuthenticateUrl);
                    break;
                }
            }

            // Rejects a resolved URL on a "-my.sharepoint." host. If the loop timed out instead,
            // AuthenticateUrl keeps its previous value, and InitialiseAsync then checks whether it
            // is empty.
            if (_oneDriveConfig?.AuthenticateUrl?.Contains("-my.sharepoint.") == true)
            {
                throw new SharePointImporterException(
                    $"Please remove OneDrive license from user {_oneDriveConfig.UserEmail}, required to target SharePoint migration");
            }
        }
        catch (Exception ex)
        {
            Log.Warn(ex, "Exception in InitialiseAsync. " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Order matters. The destination URL must be resolved first, because the library manager, the
    /// list lookup, the path manager and the migration API configuration are all built from it.
    /// </summary>
    private void InitialiseAsync(bool isSitesMigration)
    {
        Log.Debug("InitialiseAsync {Function}", nameof(InitialiseAsync));

        if (!isSitesMigration)
        {
            InitialiseHandleUserSite();
        }
        else
        {
            CreateTeamSiteSubSite();
        }

        // Both branches must leave AuthenticateUrl set; an empty value here stops initialisation
        // before any list access.
        if (string.IsNullOrEmpty(_oneDriveConfig.AuthenticateUrl))
        {
            Log.Warn("Missing OneDrive Destination URL. Please add this to the *.csv");
            throw new SharePointImporterException("Missing OneDrive Destination URL. Please add this to the *.csv");
        }

        // Loads the site's lists from the resolved URL; SiteLists is consulted further down for
        // role assignments.
        _sharePointLibraryManager.Initialise(_oneDriveConfig.AuthenticateUrl);

        // TeamSite takes the library title from GivenName, while groups and channels use the
        // configured default library name. Other object types keep the current title and pass it
        // to GetListUniqueId unchanged.
        if (UserConfiguration.ObjectType == UserType.TeamSite)
        {
            _teamSiteDocumentLibraryTitle = UserConfiguration.GivenName;
            if (string.IsNullOrEmpty(_teamSiteDocumentLibraryTitle))
            {
                throw new SharePointImporterException(
                    $"Invalid data configuration, please add the migrated library name into the GivenName column, in your data mappings for object type {UserConfiguration.ObjectType} ");
            }
        }
        else if (UserConfiguration.ObjectType == UserType.UnifiedGroup ||
                 UserConfiguration.ObjectType == UserType.TeamChannel)
        {
            _teamSiteDocumentLibraryTitle = ConfigurationResolver.Configuration.SharePointDefaultDocumentLibraryName;
            if (string.IsNullOrEmpty(_teamSiteDocumentLibraryTitle))
                throw new SharePointImporterException(
                    $"Invalid configuration, missing field SharePointDefaultDocumentLibraryName");
        }

        var list = _sharePointLibraryManager.GetListUniqueId(isSitesMigration,
            _teamSiteDocumentLibraryTitle);

        if (list is null) throw new SharePointImporterException("List is null");

        _documentListUniqueId = list.Id;
        _sharePointLibraryManager.CheckCreateRequiredFields(_documentListUniqueId);
        _oneDriveConfig.ServerRelativeUrl = list.ServerRelativeUrl;
        // Leaves room for the library's own server-relative URL plus a separator. For example,
        // "/sites/a/Shared Documents" has 25 characters, so MaxPath = 389 - 25 - 1 = 363.
        _truncatePath.MaxPath = 389 - _oneDriveConfig.ServerRelativeUrl.Length - 1;
        _sharePointPathManager = new SharePointPathManager(ConfigurationResolver.Configuration,
            UserConfiguration.ImportName,
            _oneDriveConfig, _documentListUniqueId,
            UserConfiguration.ObjectType == UserType.TeamChannel);
        _oneDriveConfig.ListTitle = list.Title;
        Log.Debug("_oneDriveConfig {oneDriveConfig}", _oneDriveConfig);
        // The returned configuration supplies ParentSite, ListServerRelativePath,
        // ListServerRelativePathLastSegment and RootFolderId for later uploads and cache writes,
        // and Validate is called on it before any of those are used.
        _migrationApiConfiguration = OneDriveCsom.GetMigrationApiConfiguration(_oneDriveConfig.AuthenticateUrl, _oneDriveConfig.ListTitle, 0);
        _migrationApiConfiguration.Validate();

        // Role assignments are mapped only when the library is found in SiteLists; otherwise
        // _listAclItems stays an empty list.
        if (SiteLists.ContainsKey(_documentListUniqueId))
        {
            _listAclItems = OneDriveHelper.AddAclItems(ConfigurationResolver.Configuration,
                SiteLists[_documentListUniqueId].SharePointRoleAssignment,
                false, true, UserConfiguration.ExportObjectType == UserType.LineDrive);
        }
        else
        {
            Log.Warn(
                "Site does not contain document library '{ListId}'. Skipping role assignment mapping.", _documentListUniqueId);
        }
    }

    /// <summary>
    /// Returns whatever the admin service reports as the OneDrive URL for the current
    /// configuration, which derived classes can use as a connection check.
    /// </summary>
    public virtual string BaseTestConnections()
    {
        string result = SharePointAdminService.GetOneDriveSiteUrl(_oneDriveConfig);
        return result;
    }

    /// <summary>
    /// True for email attachments and for archived team channel message attachments, the two stream
    /// types handled by ProcessAttachment.
    /// </summary>
    protected bool IsEmailAttachmentTeamChannelArchive(InternalDocument document)
    {
        return document.StreamType == DocumentLocationType.EmailAttachment ||
               document.StreamType == DocumentLocationType.TeamChannelArchivedMessageAttachment;
    }

    /// <summary>
    /// An email attachment already mapped by its original location is not uploaded again. It is
    /// added to uploadedDocuments with its existing path and reported as 201 with size 0. All other
    /// cases create the folder chain, upload the bytes and report 200.
    /// </summary>
    protected void ProcessAttachment(InternalDocument document, List<UploadedDocument> uploadedDocuments, SharePointPathManagerEmailAttachmentOutput emailAttachmentOutput,
        ISharePointUserGroupManager sharePointUserGroupManager)
    {
        if (document.StreamType == DocumentLocationType.EmailAttachment &&
            _sharePointPathManager.TryGetFolderFileByOriginalLocation(document, out var folderFile))
        {
            uploadedDocuments?.Add(new UploadedDocument
            {
                DocumentUri = _migrationApiConfiguration.ParentSite + _migrationApiConfiguration.ListServerRelativePath + "/" +
                              folderFile.Path,
                FileName = document.FileName,
                IsExist = InternalSharePointItemImportHelper.TryGetItemByOriginalLocationOrDocumentId(ConfigurationResolver.Configuration,
                    UserConfiguration.ImportName, document.OriginalLocation, _documentListUniqueId, out _)
            });
            ProcessResult(document.Id, "Success", 0, 201, document.Hash, document.FailedItemRetry);
            return;
        }

        EnsureFolderExists(emailAttachmentOutput.FolderPath);

        // Uploads default to the admin account; for email attachments, the importing user's email
        // address is used instead.
        var user = ConfigurationResolver.AdminUserName;
        if (document.StreamType == DocumentLocationType.EmailAttachment)
        {
            user = AsUserEmailHelper.ImportExportAsEmailAddress(UserConfiguration.ImportName, ConfigurationResolver.Domain, false);
        }

        using (var fileStream = new MemoryStream(document.FileBytes))
        {
            var folderPath = SharePointHelper.EnsureCorrectCsomPath(_migrationApiConfiguration.ListServerRelativePathLastSegment,
                emailAttachmentOutput.FolderPath,
                emailAttachmentOutput.FileName);

            UserGroupDetailed userGroupDetailed;
            // A failed user lookup is only logged. The upload still runs, with null author and
            // editor principal ids.
            if (!sharePointUserGroupManager.TryGetAddUserGroup(user, "OneDrive File Owners", out userGroupDetailed, false))
            {
                Log.Debug("Skipping OneDrive :{user}, {docStreamType},", user, document.StreamType);
            }

            // Each upload gets a fresh Guid. The returned item's DecodedUrl and UniqueId feed both
            // the uploaded document list and the id tracking below.
            var uploaded = OneDriveCsom.UploadFileChunk(_oneDriveConfig.AuthenticateUrl, document, fileStream,
                null, folderPath, Guid.NewGuid(),
                userGroupDetailed?.PrincipalId, userGroupDetailed?.PrincipalId, 0);

            // Folders are left out of uploadedDocuments but are still tracked and reported as
            // successful.
            if (!document.IsFolder)
            {
                uploadedDocuments?.Add(new UploadedDocument
                {
                    DocumentUri = _migrationApiConfiguration.ParentSite + uploaded.DecodedUrl,
                    FileName = document.FileName,
                    IsExist = InternalSharePointItemImportHelper.TryGetItemByOriginalLocationOrDocumentId(ConfigurationResolver.Configuration,
                        UserConfiguration.ImportName, document.OriginalLocation, _documentListUniqueId, out _)
                });
            }

            // Records the mapping from the source location to the new SharePoint URL and unique
            // id, for later lookups.
            ItemResultsHelper.TrackDocumentsIds(ConfigurationResolver.Configuration, UserConfiguration.ImportName,
                document.FileName,
                document.OriginalUriLocation,
                _migrationApiConfiguration.ParentSite + uploaded.DecodedUrl,
                String.Empty, String.Empty, uploaded.UniqueId.ToString(), document.OriginalLocation);
            ProcessResult(document.Id, "Success", document.FileSize, 200, document.Hash,
                document.FailedItemRetry);
        }
    }

    /// <summary>
    /// Walks the path one segment at a time, so "A/B/C" is checked as "A", then "A/B", then
    /// "A/B/C". A segment already in the cache is skipped. Otherwise the folder is created and
    /// cached, which lets later calls and other threads see it.
    /// </summary>
    private void EnsureFolderExists(string folderPath)
    {
        var folders = folderPath.Split(SharePointConstants.FolderSeparators,
            StringSplitOptions.RemoveEmptyEntries);
        string path;
        string parentPath = null;
        var sb = new StringBuilder();
        foreach (var folder in folders)
        {
            sb.Append(folder + "/");

            // The cache path has no trailing slash, while the lock key passed below keeps the one
            // appended to the builder.
            path = sb.ToString().Trim('/');

            Log.Debug("EnsureFolderExists {FolderPath}", path);

            using (LockManager.AquireLock(new InternalDocument(ConfigurationResolver.Configuration, UserConfiguration.ImportName, null),
                       null, ConfigurationResolver.Configuration.MigrationPlatform, sb.ToString(), false))
            {
                if (InternalSharePointItemImportHelper.GetByPath(ConfigurationResolver.Configuration,
                        UserConfiguration.ImportName, _documentListUniqueId, path) != null) continue;

                var folderCsomPath =
                    SharePointHelper.EnsureCorrectCsomPath(_migrationApiConfiguration.ListServerRelativePathLastSegment, path);
                var list = OneDriveCsom.CreateFolder(_oneDriveConfig.AuthenticateUrl, folderCsomPath);
                // Finds the parent of the new folder, for example "A" for "A/B". When no cached
                // parent is found, the record falls back to the library's root folder id.
                PathHelper.GetParentPathTrimmed(path, out parentPath);
                var parent = InternalSharePointItemImportHelper.GetByPath(ConfigurationResolver.Configuration,
                    UserConfiguration.ImportName, _documentListUniqueId, parentPath);

                // Migrated files are recorded as the parent levels are created by Legacy SharePoint, IF not already migrated
                InternalSharePointItemImportHelper.AddUpdateCache(new InternalSharePointItemImport(
                    ConfigurationResolver.Configuration, UserConfiguration.ImportName)
                {
                    Path = path,
                    Id = list.UniqueId.ToString(),
                    ListItemId = list.Id,
                    Size = 0,
                    ListUniqueId = _documentListUniqueId,
                    ParentId = parent?.Id ?? _migrationApiConfiguration.RootFolderId.ToString(),
                    DocumentOriginalLocation = String.Empty,
                    Hash = String.Empty,
                    IsOriginalLocation = true
                });
            }
        }
    }

    /// <summary>
    /// Reads every existing item in the target library through REST, page by page, and records each
    /// one in the import cache via AddCheckIfExistingItemCopied so that duplicates can be detected.
    /// If any item fails to parse, the whole listing fails. An error whose message contains the
    /// list-does-not-exist constant is logged and swallowed, so the method returns normally.
    /// </summary>
    protected void DocumentLibraryItems(Guid documentListUniqueId)
    {
        try
        {
            Log.Debug("Listing Files from Document Library");
            ListItemsRootObject jsonObject;
            string listItemsUrl = null;
            int count = 0;
            while (true)
            {
                // The endpoint URL is built only on the first pass; each later pass uses the
                // __next link from the previous page.
                listItemsUrl ??= EndPoints.List.GetDocumentLibraryItems(_oneDriveConfig.AuthenticateUrl, documentListUniqueId);

                Log.Debug("listItemsUrl {Url}", listItemsUrl);

                var result = OneDriveRest.GetRequest(listItemsUrl, 0, true);

                // An empty response is treated as a failure to read the target rather than as an
                // empty library.
                if (string.IsNullOrEmpty(result))
                {
                    throw new SharePointImporterException("Error reading target SharePoint, check the access.");
                }

                jsonObject = JsonConvert.DeserializeObject<ListItemsRootObject>(result);

                if (jsonObject?.d?.results == null)
                {
                    throw new SharePointImporterException("Error reading target SharePoint data.");
                }

                // Current processing
                foreach (var listItem in jsonObject.d.results)
                {
                    var desSpUrl = string.Empty;
                    try
                    {
                        if (listItem != null)
                        {
                            desSpUrl = GetSharePointFileUrl(listItem);
                            var fi = new InternalSharePointItemImport(ConfigurationResolver.Configuration, UserConfiguration.ImportName)
                            {
                                Path = ItemUrlToSharePointPath(listItem),
                                Hash = listItem.File_x0020_Type ?? string.Empty,
                                Id = ItemUrlToSharePointDriveItemId(listItem),
                                ListItemId = ItemListId(listItem),
                                Size = ItemUrlToSharePointFileSize(listItem),
                                DocumentOriginalLocation = !string.IsNullOrEmpty(listItem.FileRef) ?
                                    listItem.FileRef :
                                    listItem.FileLeafRef ?? string.Empty,
                                ParentId = GetParentId(listItem),
                                IsOriginalLocation = !string.IsNullOrEmpty(listItem.FileRef),
                                Depth = PathHelper.GetFolderDepth(desSpUrl),
                                ListUniqueId = documentListUniqueId,
                                ListItemUniqueId = listItem.UniqueId,
                            };

                            // Keeps the running maximum, so items arriving out of order do not
                            // lower it.
                            if (fi.ListItemId > _currentListItemId)
                            {
                                _currentListItemId = fi.ListItemId;
                            }

                            var originalLocation = listItem.FileRef ?? listItem.FileLeafRef;
                            originalLocation = string.IsNullOrEmpty(originalLocation) ? string.Empty : originalLocation;
                            InternalSharePointItemImportHelper.AddCheckIfExistingItemCopied(ConfigurationResolver.Configuration,
                                UserConfiguration.ImportName, originalLocation, fi, _documentListUniqueId);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn(ex, "Failed to parse item: {desSpUrl} {Message}", desSpUrl, ex.Message);
                        throw new SharePointMigrationException(
                            "Failed to list the existing target SharePoint - unable to prevent duplicates.");
                    }
                }

                // The count accumulates across pages, so pages of 100 and then 37 items report
                // 137.
                count += jsonObject.d.results.Count;
                Log.Debug("Have {Count} items and new Uri {NextLink}", count, jsonObject.d.__next);
                UserStatistics.UpdateStatus(
                    $"{_migrationApiConfiguration.ListServerRelativePathLastSegment} library, existing items {count}",
                    MigrationState.InProgress);
                // A null __next marks the last page and ends paging.
                if (jsonObject.d.__next == null)
                {
                    break; //no more data
                }

                listItemsUrl = jsonObject.d.__next;
            }
        }
        catch (SharePointMigrationException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Log.Warn(ex, "Failed to parse item - terminate migration. {Message}", ex.Message);
            // Only a missing-list error is tolerated; the method then returns with whatever items
            // were cached before the failure.
            if (ex.Message != null &&
                !ex.Message.Contains(SharePointConstants.List.SharePointListDoesNotExist))
            {
                throw new SharePointMigrationException(
                    "Failed to list the existing target SharePoint - unable to prevent duplicates.");
            }
        }
    }

    /// <summary>
    /// Type 0 reads the length from File; any other type reports 0.
    /// </summary>
    private static long ItemUrlToSharePointFileSize(ListItem listItem)
    {
        if (listItem.FileSystemObjectType != 0)
        {
            return 0;
        }

        return listItem.File.Length;
    }

    private static string GetSharePointFileUrl(ListItem li) =>
        li.FileSystemObjectType == 0 ? li.File.ServerRelativeUrl : li.Folder.ServerRelativeUrl;

    /// <summary>
    /// Removes the library's server-relative prefix. For example, with ServerRelativeUrl
    /// "/sites/a/Shared Documents", the item "/sites/a/Shared Documents/A/b.txt" becomes "/A/b.txt"
    /// and then "A/b.txt".
    /// </summary>
    private string ItemUrlToSharePointPath(ListItem item)
    {
        var url = item.FileSystemObjectType == 0 ? item.File.ServerRelativeUrl : item.Folder.ServerRelativeUrl;
        url = url.Remove(0, _oneDriveConfig.ServerRelativeUrl.Length);
        url = url.StartsWith("/") ? url : "/" + url;
        return url.Trim('/');
    }

    /// <summary>
    /// Any type other than 1 reads the id from File; only type 1 uses Folder.
    /// </summary>
    private static string ItemUrlToSharePointDriveItemId(ListItem item)
    {
        return item.FileSystemObjectType != 1 ? item.File.UniqueId : item.Folder.UniqueId;
    }

    /// <summary>
    /// For non-folder items, the ParentId property has its braces stripped and is lowercased, so
    /// "{ABC-1}" becomes "abc-1". Folders use the parent folder's UniqueId as it is returned.
    /// </summary>
    private static string GetParentId(ListItem item)
        => item.FileSystemObjectType != 1 ? item.File?.Properties?.ParentId.Trim('{', '}').ToLower() : item.Folder.ParentFolder.UniqueId;

    /// <summary>
    /// Type 0 takes the list item id from the file's fields and any other type from the folder's;
    /// this id is the one compared with _currentListItemId.
    /// </summary>
    private static int ItemListId(ListItem listItem) => listItem.FileSystemObjectType == 0 ? listItem.File.ListItemAllFields.Id :
        listItem.Folder.ListItemAllFields.Id;
}

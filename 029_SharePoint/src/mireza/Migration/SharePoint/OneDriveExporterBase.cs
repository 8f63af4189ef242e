/*
 * Exports the document libraries of one OneDrive or SharePoint source user. For each selected
 * library it sets the shared library context, lets a subclass fill a per-user item cache, then
 * drains that cache in two passes, folders first and documents second, through
 * ProcessOneDriveItem. That method resolves permissions, decides whether an already migrated file
 * is skipped or exported again, exports versions before the current file and hands finished items
 * or batches to the import monitor. The fields _listDetail, _listServerRelativeUrl, _driveId,
 * _siteId and _webId are overwritten per library and read during item processing, so they must be
 * set before ProcessItems runs. A separate retry path groups failed items by library, re-fetches
 * each item and walks up its parents until it reaches a cached ancestor or the root.
 */
using System;
using Microsoft.Graph.Models.ODataErrors;
using NLog;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.FailedItems.Helpers;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.O365Group.Service;
using Microsoft.Graph.Models;
using Microsoft.SharePoint.Client;
using UserType = mireza.Migration.Core.UserType;

namespace mireza.Migration.SharePoint
{
    /// <summary>
    /// Subclasses supply ProcessLibrary, ProcessDocumentMetadata and ResolveExporterSpecific. The
    /// base owns the library loop, cache draining, permission inheritance, version export and
    /// import triggering.
    /// </summary>
    public abstract class OneDriveExporterBase
    {
        protected Core.Configuration _configuration;
        protected IImportMonitor _monitor;
        protected IOneDriveServiceReader _oneDriveServiceReader;
        protected IGraphServiceReader _graphServiceReader;
        protected IUserStatistics _statistics;
        protected Core.UserConfiguration _user;
        /// <summary>
        /// Tracks version batches when batched version migration is on; its batches are cleared
        /// after every library.
        /// </summary>
        private readonly IExportBatchManager _exportBatchManager;
        protected string _userId;
        /// <summary>
        /// Set only for a Graph connection and null otherwise, which is why GetO365DriveStream
        /// calls it with the null-conditional operator.
        /// </summary>
        private readonly IDocumentDownloader _versionDownloader;
        /// <summary>
        /// Set only for a Graph connection; its GetSeenKeys list decides whether a failed Office
        /// download may fall back to the non-Graph reader.
        /// </summary>
        private readonly IDocumentDownloader _folderStreamReader;
        /// <summary>
        /// Computed once in the constructor and never changed; it selects Graph downloads, Graph
        /// site lookup and drive id resolution.
        /// </summary>
        private readonly bool _isSharePointOnlineMigrationConnection;
        /// <summary>
        /// The library currently being exported or retried; ProcessOneDriveItem, ProcessAllFolders
        /// and SetSharePointRoleAssignments read its Id and Name.
        /// </summary>
        protected SharePointDocumentLibrary _listDetail = null;
        /// <summary>
        /// Role assignments of the current library, used for items with no folder path and no
        /// unique permissions, and for the library folder's ACLs.
        /// </summary>
        private List<SharePointRoleAssignment> _defaultRoleAssignments = null;
        private readonly bool _isGoogleImport;
        protected string _destinationUrl;
        /// <summary>
        /// Normalized Guid string of the current library's site, appended to ids during Google
        /// imports.
        /// </summary>
        private string _siteId;
        private string _webId;
        private readonly IFailedItemManager _failedItemManager;
        /// <summary>
        /// Graph site id; it is reset to empty by SetupMigrationDrives and filled only for a Graph
        /// connection.
        /// </summary>
        public string _sharePointSiteId;
        /// <summary>
        /// Drives of the Graph site, searched by list id in GetSharePointDriveId; it is an empty
        /// list when there is no Graph connection.
        /// </summary>
        public List<Drive> _drives;
        private static readonly NLog.Logger Logger = LogManager.GetLogger(nameof(OneDriveExporterBase));

        /// <summary>
        /// Graph drive id of the current library; the version downloader reads it through a lambda
        /// at download time.
        /// </summary>
        private string _driveId;

        /// <summary>
        /// Called once per non-empty library when SharePointDocumentMetadata is off, after the
        /// library context is set; ProcessItems then drains whatever the cache holds.
        /// </summary>
        public abstract void ProcessLibrary();

        /// <summary>
        /// Called with the library id in place of ProcessLibrary when SharePointDocumentMetadata is
        /// on.
        /// </summary>
        public abstract void ProcessDocumentMetadata(string listId);

        /// <summary>
        /// Hook run by ProcessOneDriveItem after the item's Folder path is set and before role
        /// assignments, ACLs and export.
        /// </summary>
        public abstract void ResolveExporterSpecific(InternalSharePointItem internalSharePointItem);

        protected Dictionary<int, string> _siteUsers = new Dictionary<int, string>();
        protected readonly string GoogleFolder = string.Empty;
        /// <summary>
        /// Server-relative URL of the current library, used as the prefix removed when folder paths
        /// are built from item URLs.
        /// </summary>
        protected string _listServerRelativeUrl = string.Empty;
        /// <summary>
        /// Folder ids already seeded by SetSharePointRoleAssignments, so each missing parent folder
        /// is created and exported at most once per exporter instance.
        /// </summary>
        private readonly HashSet<string> _processedItems = new HashSet<string>();

        /// <summary>
        /// Validates the core dependencies, stores the user context and, for a Graph connection,
        /// builds the Graph reader and both downloaders. destinationUrl may be null; when given it
        /// is passed as a DestinationSite import parameter.
        /// </summary>
        protected OneDriveExporterBase(IOneDriveServiceReader oneDriveServiceReader,
            IUserStatistics statistics,
            IImportMonitor monitor,
            Core.Configuration configuration,
            Core.UserConfiguration userConfiguration,
            IExportBatchManager exportBatchManager,
            IFailedItemManager failedItemManager,
            string destinationUrl = null)
        {
            ThrowIf.Argument.IsNull(oneDriveServiceReader, nameof(oneDriveServiceReader));
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));
            ThrowIf.Argument.IsNull(monitor, nameof(monitor));
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(exportBatchManager, nameof(exportBatchManager));

            _configuration = configuration;
            _user = userConfiguration;
            _exportBatchManager = exportBatchManager;
            // The user's ImportName serves as the user id; it keys the item cache and forms source
            // ids such as "{UniqueId}:{ImportName}".
            _userId = _user.ImportName;
            _monitor = monitor;
            _statistics = statistics;
            _oneDriveServiceReader = oneDriveServiceReader;
            _isGoogleImport = _oneDriveServiceReader.IsGoogle;
            _destinationUrl = destinationUrl;

            // Graph is used only when export authentication is ClientCertificateOAuth and the
            // source is not on-premises; certificate OAuth against an on-premises source still
            // uses the plain reader.
            _isSharePointOnlineMigrationConnection = ((_configuration.ExchangeWsAuthenticationMethodExport ==
                                                      ExchangeWSAuthenticationMethod.ClientCertificateOAuth) &&
                                                     (!_configuration.IsSharePointOnPremise(true)));
            _failedItemManager = failedItemManager;

            if (_isSharePointOnlineMigrationConnection)
            {
                // One resolver is shared by the Graph reader and both downloaders, so all three
                // use the same configuration.
                var configurationResolver =
                    new mireza.Migration.SharePoint.Common.ConfigurationResolver(_configuration,
                        true, true);
                _graphServiceReader = new GraphServiceFactory()
                    .CreateServiceReader(configurationResolver);
                // The lambda reads _driveId when a download happens, not when the downloader is
                // built, so version downloads follow whichever library is current at that moment.
                _versionDownloader = new GraphVersionDownloader(configurationResolver, () => _driveId);
                _folderStreamReader = new GraphFolderStreamReader(configurationResolver);
            }

            if (_monitor != null)
            {
                // The monitor pulls file content through GetStream instead of receiving streams up
                // front.
                _monitor.SourceStreamGetter = GetStream;
            }
        }

        /// <summary>
        /// Each call reserves a new temp file name and returns a FileSourceStream whose callback
        /// loads the requested document range into that file through GetOneDriveStream.
        /// </summary>
        public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
        {
            string fileName = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
            return new FileSourceStream(fileName,
                (internalDocument, position, size) => GetOneDriveStream(internalDocument, fileName, position, size));
        }

        private Stream GetOneDriveStream(InternalDocument internalDocument, string localTempFile, long position, long sizeInBytes)
        {
            // The argument tells IsSharePointOnPremise whether the document is a RemoteDocument
            // stream; on-premises sources always use the reader's ranged download.
            if (_configuration.IsSharePointOnPremise(internalDocument.StreamType == DocumentLocationType.RemoteDocument))
            {
                return _oneDriveServiceReader.GetOneDriveStream(internalDocument, position, sizeInBytes, localTempFile);
            }

            // Only the Graph path ignores position and sizeInBytes; the Graph downloaders write
            // the whole document to localTempFile.
            return !_isSharePointOnlineMigrationConnection
                ? _oneDriveServiceReader.GetOneDriveStream(internalDocument, position, sizeInBytes, localTempFile)
                : GetO365DriveStream(internalDocument, localTempFile);
        }


        /// <summary>
        /// Downloads a document through Graph. Zero-byte files and one kind of Office failure are
        /// sent to the reader's non-ranged overload instead.
        /// </summary>
        private Stream GetO365DriveStream(InternalDocument internalDocument, string localTempFile)
        {
            // Empty files skip Graph and use the reader overload keyed by the user's export object
            // type.
            if (internalDocument.FileSize == 0)
            {
                return _oneDriveServiceReader.GetOneDriveStream(internalDocument, _user.ExportObjectType, localTempFile);
            }

            try
            {
                // A ParentFileId marks the document as an older version of another file, so the
                // version downloader is used; current files go through the folder stream reader.
                if (!string.IsNullOrEmpty(internalDocument.ParentFileId))
                {
                    // .Result blocks on the task, so a failure arrives wrapped in an
                    // AggregateException; this is why the catch inspects GetBaseException.
                    return _versionDownloader?.DownloadDocumentStream(internalDocument, localTempFile).Result;
                }

                return _folderStreamReader?.DownloadDocumentStream(internalDocument, localTempFile).Result;
            }
            catch (Exception e)
            {
                SharePointHelper.LogStreamFlow(Logger, internalDocument.Id, nameof(GetO365DriveStream), e);
                // Only Graph OData errors qualify for the fallback; any other exception is
                // rethrown with its original stack.
                if (e.GetBaseException() is not ODataError oError)
                {
                    throw;
                }

                // All four conditions must hold for the fallback: an Office file name, error code
                // "General Error", a folder reader present, and the document id among the keys
                // that reader has already seen. Any other OData error is rethrown.
                if (SharePointHelper.IsOfficeFile(internalDocument.FileName) 
                    && oError.Error.Code.Equals("General Error") 
                    && _folderStreamReader is not null
                    && _folderStreamReader.GetSeenKeys().Contains(internalDocument.Id))
                {
                    return _oneDriveServiceReader.GetOneDriveStream(internalDocument, _user.ExportObjectType, localTempFile);
                }

                throw;
            }
        }

        /// <summary>
        /// Entry point of a normal export. It logs the requested path, records the authenticate URL
        /// when the migration API is enabled, and runs the library loop.
        /// </summary>
        public virtual void Process()
        {
            Logger.Info("Export for OneDrive {Name} (Drive) has BEGUN.",
                string.IsNullOrEmpty(_user.DocumentsPath) ? "All" : _user.DocumentsPath);

            if (_configuration.SharePointOnlineMigrationApi)
            {
                // The authenticate URL is cached for this user under Id "1"; ProcessFailedItems
                // writes the same entry before it retries items.
                var migrationUrl = new InternalObjectCache(_configuration)
                {
                    Value = _oneDriveServiceReader.Config.AuthenticateUrl, UserId = _userId, Id = "1"
                };
                migrationUrl.Save();
            }

            ProcessLibraryLists();
        }

        /// <summary>
        /// Creates the configured top-level folder through FolderUtils. When
        /// SharePointTopLevelFolder is set and a document is returned, it also caches a synthetic
        /// root item with depth 0, a root parent and IsTopLevelFolder set, which
        /// ProcessOneDriveItem skips.
        /// </summary>
        private void ProcessTopLevelFolder(SharePointDocumentLibrary sharepointList)
        {
            var locationType = DocumentLocationType.FileSystem;

            // On-premises sources register the top folder as a RemoteDocument; all other sources
            // use FileSystem.
            if (_configuration.IsSharePointOnPremise(true))
            {
                locationType = DocumentLocationType.RemoteDocument;
            }

            var internalDocument = FolderUtils.ProcessTopLevelFolder(_configuration, _monitor, _statistics, _user,
                locationType, sharepointList);

            if (!string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder) && internalDocument != null)
            {
                var rootFolder =
                    MessageLabelHelper.GetReplacedTopLevelFolder(_configuration, _user);
                // The id is built from the replaced root name and an empty leaf, the same scheme
                // used for other cached folders.
                var internalSharePointItemId = ListItemCsomHelper.BuildInternalSharePointItemId(rootFolder, string.Empty);

                var internalSharePointItem = new InternalSharePointItem(_configuration, _userId)
                {
                    Id = internalSharePointItemId,
                    UniqueId = FolderUtils.GenerateTopLevelFolderId(_configuration, _user),
                    IsFolder = true,
                    Name = rootFolder,
                    ServerRelativeUrl = string.Empty,
                    AclItems = new List<AclItem>(),
                    Hash = string.Empty,
                    StreamLocation = string.Empty,
                    OriginalUriLocation = string.Empty,
                    SharePointRoleAssignment = new List<SharePointRoleAssignment>(),
                    FolderDepth = 0,
                    ParentId = Core.PathHelper.RootLevelParentPath,
                    IsTopLevelFolder = true,
                    LibraryIdTitle = sharepointList
                };

                ListItemCsomHelper.AddUpdateCache(internalSharePointItem);
            }
        }

        /// <summary>
        /// Runs every selected library in order. For each one it sets the shared context, caches
        /// the library folder, exports its metadata, calls the subclass, drains the cache and
        /// clears per-library state.
        /// </summary>
        private void ProcessLibraryLists()
        {
            // Missing library metadata aborts the whole export before any folder is created.
            if (_oneDriveServiceReader.LibraryLists == null)
            {
                throw new SharePointExporterException("There is an issue with the library metadata");
            }

            Logger.Debug("Process SharePoint Library is starting.");
            // Libraries are filtered by the user's DocumentsPath; wildcardLibraryText comes back
            // non-empty when a requested library matched nothing, which is logged as a warning and
            // is not fatal.
            var libraries = OneDriveHelper.LibrariesToProcess(_user.DocumentsPath, _oneDriveServiceReader.LibraryLists,
                _userId, out var wildcardLibraryText);
            if (!string.IsNullOrEmpty(wildcardLibraryText))
            {
                Logger.Warn("We did not find any Document Library that matched the source library of '{0}'.",
                    wildcardLibraryText);
            }

            // Migration App and OCL Batch are the only sites not load the msg folder for 'Exchange Module' from source Team Site, it will be from a single folder
            // because those platform are get parallel with the EmlProcessor, to prevent x folders created overwritten the metadata. 
            if (_configuration.MigrationPlatformImport != MigrationPlatformImport.MigrationB2B)
            {
                // Null means one top-level folder for the whole export instead of one per library.
                ProcessTopLevelFolder(null);
            }

            // Drives must be loaded before the loop, because GetSharePointDriveId searches _drives
            // for each library.
            SetupMigrationDrives();

            // Libraries are processed oldest first by Created. An exception in any library is
            // logged and rethrown, which ends the loop for the remaining libraries.
            foreach (var sharePointSiteLibrary in libraries.OrderBy(x => x.Created))
            {
                try
                {
                    // Set before any item of this library is handled, because
                    // SetSharePointRoleAssignments and AddMsgFolderForDocLibrary read it.
                    _defaultRoleAssignments = sharePointSiteLibrary.SharePointRoleAssignment;
                    int itemCount = sharePointSiteLibrary.ItemCount;
                    Logger.Debug(
                        "Found {itemCount} items to process at library {title} {id}. Created {created}. ",
                        itemCount, sharePointSiteLibrary.Title, sharePointSiteLibrary.Id,
                        sharePointSiteLibrary.Created);

                    // A library with no items only clears the per-user cache; drive lookup, folder
                    // caching and both passes are skipped for it.
                    if (itemCount <= 0)
                    {
                        ListItemCsomHelper.Clear(_configuration, _userId);
                        continue;
                    }
                    // For a Graph connection this throws when no drive matches the library;
                    // otherwise it returns an empty string.
                    this._driveId = GetSharePointDriveId(sharePointSiteLibrary.Id.ToString());

                    // SetDefaultLibrary decides whether this library is the user's default one;
                    // the result is carried on _listDetail.
                    var isDefault = DefaultOneDriveLibraryHelper.SetDefaultLibrary(sharePointSiteLibrary, _configuration, _user);

                    // A new _listDetail per library, carrying the drive and site ids resolved
                    // above.
                    _listDetail = new SharePointDocumentLibrary()
                    {
                        Id = sharePointSiteLibrary.Id.ToString(),
                        Name = sharePointSiteLibrary.Title,
                        IsDefault = isDefault,
                        RootFolderUniqueId = sharePointSiteLibrary.RootFolderUniqueId,
                        DriveId = _driveId,
                        SiteId = _sharePointSiteId,
                        Created = sharePointSiteLibrary.Created,
                    };
                    _listServerRelativeUrl = sharePointSiteLibrary.ServerRelativeUrl;

                    if (!Guid.TryParse(sharePointSiteLibrary.SiteId, out var parsedSiteId) &&
                        parsedSiteId != Guid.Empty)
                    {
                        throw new SharePointExporterException("Unable to parse site id for library to Guid." +
                                                              sharePointSiteLibrary.SiteId);
                    }

                    if (!Guid.TryParse(sharePointSiteLibrary.WebId, out var parsedWebId) && parsedWebId != Guid.Empty)
                    {
                        throw new SharePointExporterException("Unable to parse web id for library to Guid." +
                                                              sharePointSiteLibrary.WebId);
                    }

                    // Guid.ToString() gives the lowercase hyphenated form, so the suffixes
                    // appended in ProcessOneDriveItem have one format whatever the source casing
                    // or braces.
                    _siteId = parsedSiteId.ToString();
                    _webId = parsedWebId.ToString();

                    Logger.Debug("Using {0} {1} for Folder URLs", _siteId, _webId);

                    // Folder mode is switched on for each library; the folder pass of ProcessItems
                    // switches it off before the document pass starts.
                    _monitor.ProcessFolders = true;

                    // Only MigrationB2B users who are not team sites get a top-level folder per
                    // library, named from the library itself.
                    if (_configuration.MigrationPlatformImport == MigrationPlatformImport.MigrationB2B &&
                        _user.ObjectType != UserType.TeamSite)
                    {
                        // this will create a folder with the name of the team site, containing all source folders for all teams, so we don't need to create top level 
                        ProcessTopLevelFolder(_listDetail);
                    }

                    // Unless the import targets Exchange WS, the library itself is cached as a
                    // folder item flagged IsSharePointLibrary, so it goes through the folder pass
                    // like any other folder.
                    if (!_configuration.IsExchangeWsImport())
                    {
                        AddMsgFolderForDocLibrary(sharePointSiteLibrary.Title, sharePointSiteLibrary.Id.ToString(),
                            sharePointSiteLibrary, true);
                    }

                    // Library metadata and its custom fields are saved before any item of the
                    // library is exported.
                    if (_configuration.SharePointDocumentMetadata)
                    {
                        _statistics.UpdateStatus(
                            $"Get Library metadata for library {sharePointSiteLibrary.Title} starting", MigrationState.InProgress);
                        ProcessLibraryMetadata(sharePointSiteLibrary, _configuration, _userId);
                    }

                    _statistics.UpdateStatus($"Process {sharePointSiteLibrary.Title} Library starting",
                        MigrationState.InProgress);

                    // Exactly one of the two abstract hooks runs for each library.
                    if (_configuration.SharePointDocumentMetadata)
                    {
                        this.ProcessDocumentMetadata(sharePointSiteLibrary.Id.ToString());
                    }
                    else
                    {
                        this.ProcessLibrary();
                    }

                    _statistics.UpdateStatus($"Process {sharePointSiteLibrary.Title} Library completed",
                        MigrationState.InProgress);
                    // Folders are drained first and documents second; each pass flushes partial
                    // batches and stored ids through the monitor.
                    ProcessItems(true);
                    ProcessItems(false);

                    // Batch state and the per-user cache are cleared so the next library starts
                    // empty.
                    _exportBatchManager.ClearBatches();
                    ListItemCsomHelper.Clear(_configuration, _userId);
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Unable to process library {0} {1}", sharePointSiteLibrary.Title, e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// For a Graph connection, returns the id of the drive whose SharePointIds.ListId equals
        /// the library id string and throws if none matches. Without Graph it returns an empty
        /// string.
        /// </summary>
        private string GetSharePointDriveId(string libraryId)
        {
            string sharePointDriveId = string.Empty;
            if (this._isSharePointOnlineMigrationConnection)
            {
                sharePointDriveId = _drives.FirstOrDefault(d => d.SharePointIds.ListId == libraryId)?.Id;

                if (string.IsNullOrEmpty(sharePointDriveId))
                {
                    throw new SharePointExporterException(
                        "Issue getting SharePoint DriveItem for library. Make sure the application has the necessary permissions to call the Graph API.");
                }
            }

            return sharePointDriveId;
        }

        /// <summary>
        /// Resets _drives and _sharePointSiteId. For a Graph connection it then resolves host and
        /// path from the authenticate URL, looks up the site id and loads the site's drives. Both
        /// Process and ProcessFailedItems call it once before their loops.
        /// </summary>
        private void SetupMigrationDrives()
        {
            _drives = new List<Drive>();

            _sharePointSiteId = string.Empty;

            if (this._isSharePointOnlineMigrationConnection)
            {
                // Both parts are required; an empty path or host throws before any Graph call is
                // made.
                O365GroupHelper.GetHostAndPath(_oneDriveServiceReader.Config.AuthenticateUrl, out string host, out string path);

                if (string.IsNullOrEmpty(path))
                {
                    throw new SharePointExporterException("Issue getting SharePoint path for site. Must include site name.");
                }

                if (string.IsNullOrEmpty(host))
                {
                    throw new SharePointExporterException("Issue getting SharePoint host for site.");
                }

                // A null site from the lookup leaves the id empty, and the check below turns that
                // into a permissions error.
                _sharePointSiteId = _graphServiceReader.GetSharePointSite(path, host)?.Id;

                if (string.IsNullOrEmpty(_sharePointSiteId))
                {
                    throw new SharePointExporterException(
                        "Issue getting SharePoint id for site. Make sure the application has the necessary permissions to query the Graph API.");
                }

                // All drives of the site are fetched once here; libraries are matched to them
                // later by list id.
                _drives = _graphServiceReader.GetSiteSharePointDrives(_sharePointSiteId, StringTable.GetString(-1728305110));
            }
        }

        /// <summary>
        /// Builds and saves the list-level metadata, then records every custom field as a
        /// successful ListField result and counts it in SiteMetadataExportSuccess.
        /// </summary>
        private void ProcessLibraryMetadata(InternalSharePointList sharePointSiteLibrary,
            Core.Configuration configuration, string userId)
        {
            ThrowIf.Argument.IsNull(sharePointSiteLibrary, nameof(sharePointSiteLibrary));
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            // The userId parameter must be non-empty, but the field result ids below are built
            // from the _userId field.
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            var metadata =
                SharePointHelper.BuildInternalSharePointListMetadata(sharePointSiteLibrary, configuration, userId);
            metadata.Save();

            foreach (var field in metadata.CustomFields)
            {
                // For field id F in library L for user u, the result id is "fld-F-L-u", so the
                // same field name in two libraries gets two results.
                var uniqueId = $"fld-{field.Id}-{sharePointSiteLibrary.Id}-{_userId}";
                var itemResult = ItemExporterBase.GetItemResultExport(_configuration, uniqueId, _user.ImportName, MessageType.ListField);
                itemResult.Save(true, true);
                _statistics.SiteMetadataExportSuccess++;
            }
        }

        /// <summary>
        /// Drains the per-user cache for one pass, exporting each cached folder or each cached
        /// document. It then flushes partial version batches, processes stored ids through the
        /// monitor and, after the document pass, signals post-export completion.
        /// </summary>
        protected void ProcessItems(bool isFolder)
        {
            Logger.Debug("Processing Items");

            var documentTypes = new List<string> { "Folder", "Document" };
            // isFolder, together with these two type names, selects which cache keys are returned
            // for this pass.
            var cachedItemKeys = ListItemCsomHelper.GetSharePointItemKeysCache(isFolder, documentTypes, _userId, _configuration);
            
            var processItemCount = 0;
            foreach (var cacheItemKey in cachedItemKeys)
            {
                var item = ListItemCsomHelper.GetInternalSharePointItem(cacheItemKey, _configuration, _userId);
                // Built only for the log line; ProcessOneDriveItem builds the same source id
                // itself.
                var sourceId = item.UniqueId + ":" + _userId;
                var sourcePath = item.ServerRelativeUrl;
                Logger.Debug("{itemType} {sharepointId} {sourceId} is going to be exported.", item.IsFolder ? "Folder" : "Document", sourceId, sourcePath);
                // Only items that ProcessOneDriveItem reports as exported are counted; skipped,
                // already migrated and swallowed-failure items are not.
                if (ProcessOneDriveItem(item))
                {
                    processItemCount++;
                }
            }

            {
                // always wait for partial batches remaining, if no batches are left, we return immediately
                if (PlatformHelper.ShouldMigrateVersionsBatch(_configuration, isFolder))
                {
                    // Each partial batch id goes to CheckImport, so a batch that never filled is
                    // still imported at the end of the pass.
                    List<string> partialBatches = _exportBatchManager.PartialBatches();
                    if (CollectionChecks.HasItems(partialBatches))
                    {
                        foreach (var batchId in partialBatches)
                        {
                            CheckImport(batchId);
                        }
                    }
                }

                // Without a monitor the pass ends here, and folder mode is left unchanged.
                if (_monitor == null)
                {
                    return;
                }
                {
                    // DestinationSite is added as an import parameter only when a destination URL
                    // was given, the same rule CheckImport follows.
                    if (string.IsNullOrEmpty(_destinationUrl))
                    {
                        _monitor.ProcessStoredIds(_statistics, MessageType.Document);
                    }
                    else
                    {
                        var importParameters = new Dictionary<string, object>
                        {
                            { "DestinationSite", _destinationUrl }
                        };
                        _monitor.ProcessStoredIds(_statistics, MessageType.Document, importParameters);
                    }

                    // no need to call post process complete if nothing was done             
                    if (processItemCount > 0 && !isFolder)
                    {
                        // Runs only after the document pass, and only when at least one document
                        // was exported in it.
                        _monitor.PostExportComplete(_statistics);
                    }

                    if (isFolder)
                    {
                        // The folder pass turns folder mode off, so the document pass that follows
                        // runs with it off.
                        _monitor.ProcessFolders = false;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes each given item's Id from its library-relative folder path and its name, then
        /// upserts it into the cache without exporting it; _listDetail must already be set.
        /// </summary>
        public void ProcessAllFolders(List<InternalSharePointItem> items)
        {
            Logger.Debug("Processing all folders {foldersCount}", items.Count);
            foreach (var internalSharePointItem in items)
            {
                internalSharePointItem.Id =
                    ListItemCsomHelper.BuildInternalSharePointItemId(
                        OneDriveHelper.GetFolderPathIncludingLibraryTitle(internalSharePointItem.ServerRelativeUrl,
                            _listServerRelativeUrl, _listDetail.Name, _configuration, GoogleFolder), internalSharePointItem.Name);
                ListItemCsomHelper.AddUpdateCache(internalSharePointItem);
            }

            Logger.Debug("Processing all folders completed");
        }

        /// <summary>
        /// Exports one cached item and returns true when it was exported. Top-level folders,
        /// already migrated files, shared-only skips and items the exporter did not import return
        /// false. Folder errors, join timeouts and fail-migration errors are rethrown; other
        /// document errors are recorded and swallowed.
        /// </summary>
        public bool ProcessOneDriveItem(InternalSharePointItem internalSharePointItem)
        {
            ThrowIf.Argument.IsNull(internalSharePointItem, nameof(internalSharePointItem));

            // The synthetic top-level folder exists only in the cache and is never exported.
            if (internalSharePointItem.IsTopLevelFolder)
            {
                return false;
            }

            // For UniqueId "abc" and user "u1" this gives "abc:u1"; that value keys the history
            // check, the item result, the failed-item retry and the batch bookkeeping.
            var sourceId = $"{internalSharePointItem.UniqueId}:{_userId}";

            List<string> migratedFiles = null;
            
            // Some imports, like Google, may not migrate top level folders, so we need to do it here
            // For the top level folder (because migrating to TeamSite), we need to update the ParentId too
            if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
            {
                // For Google imports the library root item gets ":{siteId}:{webId}" appended to
                // its UniqueId and is the only item passed a migratedFiles list, holding its
                // original id. Its direct children get the same suffix on ParentId so they still
                // point at the renamed root.
                if (this._listDetail.Id.Equals(internalSharePointItem.UniqueId))
                {
                    migratedFiles = new List<string>() { internalSharePointItem.UniqueId };
                    internalSharePointItem.UniqueId = $"{internalSharePointItem.UniqueId}:{_siteId}:{_webId}";
                }
                else if (this._listDetail.Id.Equals(internalSharePointItem.ParentId))
                {
                    internalSharePointItem.ParentId = $"{internalSharePointItem.ParentId}:{_siteId}:{_webId}";
                }
            }

            var processed = false;
            var hash = internalSharePointItem.Hash;
            // The folder path is set before ResolveExporterSpecific so the subclass hook can
            // already read it.
            internalSharePointItem.Folder = OneDriveHelper.GetFolderPathIncludingLibraryTitle(
                internalSharePointItem.ServerRelativeUrl, this._listServerRelativeUrl, this._listDetail?.Name,
                _configuration, GoogleFolder);
            ResolveExporterSpecific(internalSharePointItem);

            // Permissions are resolved unless this is a migration-API export from SharePoint
            // Online. The item is cached after its role assignments are set, so later children can
            // inherit them from the cache, and ACLs are then built from those assignments.
            if (!_configuration.SharePointOnlineMigrationApiExport || _configuration.IsSharePointOnPremise(true))
            {
                SetSharePointRoleAssignments(internalSharePointItem);
                ListItemCsomHelper.AddUpdateCache(internalSharePointItem);
                internalSharePointItem.AclItems =
                    OneDriveHelper.AddAclItems(_configuration, internalSharePointItem.SharePointRoleAssignment,
                        _isGoogleImport, false, this._user.ObjectType == UserType.SharePoint);
            }

            var shareLinks = internalSharePointItem.ObjectSharingSettings?.SharingLinkAcls;
            // Sharing-link ACLs are added on top of the role-based ACLs, whichever branch above
            // ran.
            if (shareLinks != null && shareLinks.Count > 0)
            {
                Logger.Trace("Object has Sharing Settings");
                internalSharePointItem.AclItems.AddRange(shareLinks);
            }

            // Only files can be forced by size; folders never take this path.
            bool forceFileMigration =
                !internalSharePointItem.IsFolder &&
                FileUtils.ForceRemigrationOverSize(_configuration, sourceId, internalSharePointItem.FileSize);

            string destPath = null;
            // The history lookup runs only for files that are not already forced. HadHistoryResult
            // returns the earlier destination path, and ForceRemigration compares hash and size
            // against it to decide whether to export again.
            if (!forceFileMigration && !internalSharePointItem.IsFolder &&
                DIProvider.Resolve<IMigrationHistoryWorkerManager>()
                    .HadHistoryResult(_configuration, _user.ImportName, sourceId, out destPath))
            {
                forceFileMigration = FileUtils.ForceRemigration(
                    _configuration,
                    sourceId,
                    destPath, hash,
                    internalSharePointItem.FileSize,
                    false,
                    false,
                    false);

                // When don't remigrate already migrated object record Result, and then skip track exporting.
                if (!forceFileMigration)
                {
                    Logger.Debug("Document {sourceId} migration not required.", sourceId);
                    // The skipped file is still saved as an already migrated result so it appears
                    // in the statistics.
                    ItemResult.SaveAlreadyMigratedResult(
                        _configuration,
                        _statistics,
                        sourceId,
                        _user.ImportName,
                        MessageType.Document
                    );

                    // When version migration is on and versions exist, each version id, built as
                    // "{versionId}:{user}", is also saved as already migrated. The method returns
                    // false either way.
                    if (!(PlatformHelper.ShouldMigrateVersions(_configuration) &&
                          (internalSharePointItem.Versions?.Any() ?? false)))
                    {
                        // No versions to be processed.
                        return false;
                    }

                    // Mark all versions as completed if it is only skipping.
                    foreach (var versionId in internalSharePointItem.Versions
                                 .Select(GetMigrationObjectId
                                 )
                            )
                    {
                        Logger.Trace("Version {versionId} migration not required.", versionId);
                        ItemResult.SaveAlreadyMigratedResult(
                            _configuration,
                            _statistics,
                            versionId,
                            _user.ImportName,
                            MessageType.Document
                        );
                    }

                    // Versions are skipped.
                    return false;
                }

                Logger.Debug("Document {sourceId} migration required with hash {hash} and destPath {destPath}", sourceId, hash,
                    destPath);
            }

            // The result record and its failed-item retry entry are prepared before the export, so
            // the catch below can save an error against them; O365OneDriveMulti exports carry no
            // retry entry.
            var itemResultExport =
                ItemExporterBase.GetItemResultExport(_configuration, sourceId, _user.ImportName, MessageType.Document);
            itemResultExport.Details = $"{nameof(ProcessOneDriveItem)}:ServerRelativeUrl:{internalSharePointItem.ServerRelativeUrl}";
            itemResultExport.FailedItem = _configuration.MigrationPlatform == MigrationPlatformExport.O365OneDriveMulti ?
                null :
                this._failedItemManager.CreateFailedItemRetry(
                _configuration,
                _user.ImportName,
                sourceId,
                MessageType.Document,
                mireza.Migration.Core.O365FailedItemHelper.CreateFailedDocumentItem(
                    _configuration.IsSharePointOnPremise(true), internalSharePointItem),
                _user.ExportName);
            try
            {
                // Only default share link if oneDriveOnlyShared is false.
                if (_configuration.IsDeprovisioningMode
                    && _configuration.Deprovisioning.OfficeDriveOnlyShared
                    // forcefully do `not` skip folders in shared only mode.
                    && !internalSharePointItem.IsFolder
                    // So, if there is no any share link, then skip this item.
                    && (internalSharePointItem.AclItems == null
                        || internalSharePointItem.AclItems.Count == 0))
                {
                    // Only files are skipped here, and only in shared-only deprovisioning mode
                    // when the item has no ACL entries at all.
                    Logger.Debug("Drive owned document {documentCompositeSourceId} is skipped.", internalSharePointItem.Id);
                    return false;
                }

                // The exporter is disposed in the finally block on every path, including the early
                // returns below.
                DocumentItemExporter exporter = new DocumentItemExporter(_configuration, _user, sourceId, MessageType.Document);
                try
                {
                    if (PlatformHelper.ShouldMigrateVersions(_configuration))
                    {
                        // A JSON round trip makes a separate copy, so ProcessVersions can
                        // overwrite size, dates and version fields without changing the item
                        // exported afterwards as the current version.
                        var itemHistory = JsonSerializer.Deserialize<InternalSharePointItem>(
                            JsonSerializer.Serialize(internalSharePointItem));

                        // Versions are exported before the current file. Any failed version
                        // throws, so the current file is not exported and the catch below records
                        // the whole item as failed.
                        int numFailed = ProcessVersions(itemHistory, exporter, hash, forceFileMigration);

                        if (numFailed > 0)
                        {
                            // should be caught in the exception block below to get the list item failed ID and topLevelFolder
                            throw new SharePointExporterException($"Versions failed count: {numFailed}");
                        }
                    }

                    // continue to process the source item
                    processed = ProcessDocumentWithErrorHandling(internalSharePointItem, exporter, sourceId,
                        forceFileMigration, hash, itemResultExport, migratedFiles);
                    // The exporter already decided; a false result leaves no batch or import work
                    // for this item.
                    if (!processed)
                    {
                        // Item was skipped or failed
                        // nothing else left to do, skip all the checks for batches and completed processing
                        return false;
                    }
                    
                    // check to see if batches are enabled for the import
                    if(PlatformHelper.ShouldMigrateVersionsBatch(_configuration, internalSharePointItem.IsFolder))
                    {
                        // We store the item version for future steps
                        // Update processed file version count
                        _exportBatchManager.ProcessAllFileVersions(sourceId, internalSharePointItem.FileSize + internalSharePointItem.Versions.Sum(version => version.Size), internalSharePointItem.Versions.Count + 1);

                        // check to see if the batch is completed
                        var completedBatches = _exportBatchManager.CompletedBatches();
                        // ProcessAllFileVersions has just recorded the file with total bytes equal
                        // to its size plus every version size and a file count of versions plus
                        // one; for example, 10 bytes with versions of 4 and 6 gives 20 bytes and 3
                        // files. When no batch is complete yet, the method returns true without
                        // importing.
                        if(!CollectionChecks.HasItems(completedBatches))
                        {
                            // no batches are done
                            return true;
                        }
                        else
                        {
                            foreach (var batchId in completedBatches)
                            {
                                CheckImport(batchId);
                            }
                        }
                    }
                    else
                    {
                        // Without batching, every exported item triggers its import immediately
                        // under its own source id.
                        CheckImport(sourceId);
                    }
                }
                finally
                {
                    exporter.Dispose();
                }

                return true;
            }
            catch (Exception e)
            {
                // Every failure is counted and saved against the prepared result before the
                // rethrow rules are applied.
                _statistics.DocumentExportFailure++;
                ItemExporterBase.SaveItemError(itemResultExport, sourceId, MessageType.Document, e);
                // Do not want to swallow, or do not need to swallow
                if (internalSharePointItem.IsFolder)
                {
                    // Folder failures always reach the caller, which ends the pass and the library
                    // loop.
                    throw;
                }

                if (e is ThreadJoinTimeoutIsOverException)
                {
                    throw;
                }

                // Only the direct inner exception is checked for a fail-migration error.
                if (e?.InnerException is mireza.Common.Exceptions.FailMigrationException)
                {
                    throw;
                }
            }
            // Reached only after a swallowed document error; it returns false unless the failure
            // happened after the document was already exported.
            return processed;
        }

        /// <summary>
        /// Handles an InternalSharePointItem with potentially multiple versions, importing each version with the exporter
        /// </summary>
        /// <param name="internalSharePointItem"></param>
        /// <param name="exporter"></param>
        /// <param name="hash"></param>
        /// <param name="forceFileMigration"></param>
        /// <exception cref="SharePointExporterException"></exception>
        /// <returns>the number of versions that failed</returns>
        private int ProcessVersions(InternalSharePointItem internalSharePointItem,
            DocumentItemExporter exporter,
            string hash,
            bool forceFileMigration)
        {
            var versions = internalSharePointItem.Versions;
            // A null or empty version list counts as zero failures.
            if (versions?.Any() != true)
            {
                return 0;
            }

            // results of every version handed to the exporter
            var processingVersions = new Dictionary<string, DocumentItemExporter.ImportResult>();
            // Versions whose export threw, keyed by version id; its count is the return value.
            var failedToUploadVersions = new Dictionary<string, Exception>();
            foreach (var version in versions)
            {
                // Version ids take the form "{version.Id}:{user}", so each version gets its own
                // result record.
                var versionId = GetMigrationObjectId(version);
                try
                {
                    // The shared copy is overwritten for each version, so ImportItem sees that
                    // version's size, author, dates, comment and label. Role assignments are
                    // cleared so versions carry no permissions.
                    internalSharePointItem.FileSize = version.Size;
                    internalSharePointItem.Created = version.Created;
                    internalSharePointItem.CreatedBy = version.CreatedBy;
                    internalSharePointItem.LastModifiedBy = version.CreatedBy;
                    internalSharePointItem.LastModified = version.Created;
                    internalSharePointItem.CheckInComment = version.CheckInComment;
                    internalSharePointItem.Version =
                        new KeyValuePair<string, string>(version.Version, version.VersionLabel);
                    internalSharePointItem.SharePointRoleAssignment = null;
                    // A second version with the same id throws; the catch below records it as
                    // failed, and the first result is kept.
                    if (!processingVersions.ContainsKey(versionId))
                    {
                        processingVersions.Add(
                            versionId,
                            exporter.ImportItem(
                                internalSharePointItem,
                                versionId,
                                _statistics,
                                hash,
                                forceFileMigration,
                                internalSharePointItem.UniqueId,
                                null,
                                null,
                                false)
                        );
                    }
                    else
                    {
                        // a result already exists for this versionId. This means this output directory has multiple source path files in it
                        throw new SharePointExporterException($"Duplicate source folders provided for an import/export job, can not use one destination folder for multiple source folders: destination path is {versionId}");
                    }
                }
                catch (Exception e)
                {
                    // A failure only records the version; the loop continues with the remaining
                    // versions.
                    Logger.Error(e, "Error processing version {versionId} {message}", versionId, e.Message);
                    failedToUploadVersions.Add(versionId, e);
                }
            }

            // record the versions that failed
            foreach (var failedVersion in failedToUploadVersions)
            {
                // Each failed version gets its own error result and adds one to
                // DocumentExportFailure.
                var itemResult = ItemExporterBase.GetItemResultExport(_configuration, failedVersion.Key, _user.ImportName, MessageType.Document);
                _statistics.DocumentExportFailure++;
                ItemExporterBase.SaveItemError(itemResult, failedVersion.Key, MessageType.Document, failedVersion.Value);
            }

            // save the versions that are still pending
            foreach (var taskVersionId in processingVersions.Where(version => StringTable.GetString(-1728301612).Equals(version.Value.Status)))
            {
                // Only results whose Status equals one string-table value are finalized here; any
                // other status is left untouched.
                var itemResult = ItemExporterBase.GetItemResultExport(_configuration, taskVersionId.Key, _user.ImportName, MessageType.Document);
                try
                {
                    Logger.Debug("Waiting for version {versionId} to complete, task result is {task}", taskVersionId.Value);
                    if (taskVersionId.Value.Document is null)
                    {
                        throw new SharePointExporterException($"The result of the task for version {taskVersionId.Key} is null");
                    }
                    // Success is counted whether or not the document save reports true, but the
                    // exported size grows only when it does.
                    bool isSaved = taskVersionId.Value.Document.Save();
                    _statistics.DocumentExportSuccess++;
                    itemResult.Save(true);
                    if (isSaved)
                    {
                        TotalStatisticsManager.GetInstance(_configuration, null).IncrementSizeExported(taskVersionId.Value.Document.FileSize);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Error waiting for version {versionId} {message}", itemResult.Id, e.Message);
                    
                    // A version that already failed keeps its single failure record and only its
                    // stored exception is replaced. A save failure for any other version is
                    // counted and recorded here but does not raise the returned count.
                    if (failedToUploadVersions.ContainsKey(taskVersionId.Key))
                    {
                        failedToUploadVersions[taskVersionId.Key] = e;
                    }
                    else
                    {
                        _statistics.DocumentExportFailure++;
                        ItemExporterBase.SaveItemError(itemResult, taskVersionId.Key, MessageType.Document, e);
                    }
                }
            }

            // ProcessOneDriveItem throws when this count is greater than zero.
            return failedToUploadVersions.Count;
        }

        /// <summary>
        /// Asks the monitor to import one source id or batch id with size 0, passing
        /// DestinationSite when a destination URL was given; without a monitor it does nothing.
        /// </summary>
        private void CheckImport(string sourceId)
        {
            if (string.IsNullOrEmpty(_destinationUrl))
            {
                _monitor?.CheckImport(sourceId, 0, _statistics, MessageType.Document, null);
            }
            else
            {
                var importParameters = new Dictionary<string, object>
                {
                    { "DestinationSite", _destinationUrl }
                };
                _monitor?.CheckImport(sourceId, 0, _statistics, MessageType.Document, importParameters);
            }
        }

        /// <summary>
        /// Returns true only when the exporter reports the item as imported. In that case it saves
        /// the success result and counts it; otherwise it returns false and records nothing here.
        /// </summary>
        private bool ProcessDocumentWithErrorHandling(InternalSharePointItem internalSharePointItem,
            DocumentItemExporter exporter,
            string sourceId,
            bool forceFileMigration,
            string hash,
            ItemResultExport itemResultExport,
            List<string> migratedFiles)
        {
            bool result = false;

            if (exporter.IsImported(
                    internalSharePointItem,
                    sourceId,
                    _statistics,
                    hash,
                    forceFileMigration,
                    itemResultExport.FailedItem,
                    migratedFiles))
            {
                itemResultExport.Save(true);
                this._statistics.DocumentExportSuccess++;
                Logger.Debug("Completed Document {documentOrFolder} {ServerRelativeUrl}", internalSharePointItem.IsFolder ? "Folder" : "Document", 
                    internalSharePointItem.ServerRelativeUrl);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Caches the document library itself as a folder item. Its ACLs come from the library's
        /// default role assignments, its dates are the current time, and its parent is the cached
        /// item found for the parent path, or the root marker when none is found.
        /// </summary>
        private void AddMsgFolderForDocLibrary(string title, string id, InternalSharePointList sharePointSiteLibrary, bool isGoogleImport)
        {
            // The library's own id wins whenever a library object is given; id is used only when
            // it is null.
            String ldId = sharePointSiteLibrary == null
                ? id
                : sharePointSiteLibrary.Id.ToString();
            // A title equal to GoogleFolder, ignoring case, maps to that folder alone; otherwise
            // the path is GoogleFolder + "/" + title, so "G" and "Docs" give "G/Docs".
            string libraryPath = (GoogleFolder.Equals(title,
                StringComparison.InvariantCultureIgnoreCase)
                ? GoogleFolder
                : GoogleFolder + "/" + title);
            // The parent lookup cuts the last path segment, so "G/Docs" is looked up as "G".
            var folder = GetParentItem(libraryPath);
            var internalSharePointItem = new InternalSharePointItem(_configuration, _userId)
            {
                Id = ListItemCsomHelper.BuildInternalSharePointItemId(libraryPath, string.Empty),
                AclItems = OneDriveHelper.AddAclItems(_configuration, _defaultRoleAssignments, isGoogleImport,
                    false, this._user.ObjectType == UserType.SharePoint),
                Created = DateTime.Now,
                FileSize = 0,
                LastModified = DateTime.Now,
                IsFolder = true,
                ServerRelativeUrl = libraryPath,
                StreamType = DocumentLocationType.RemoteDocument,
                Name = title,
                UniqueId = ldId,
                StreamLocation = string.Empty,
                OriginalUriLocation = _listServerRelativeUrl,
                Folder = (GoogleFolder.Equals(title,
                    StringComparison.InvariantCultureIgnoreCase)
                    ? string.Empty
                    : GoogleFolder),
                ParentId = folder == null
                    ? Core.PathHelper.RootLevelParentPath
                    : folder.UniqueId,
                SharePointRoleAssignment = sharePointSiteLibrary?.SharePointRoleAssignment ?? new List<SharePointRoleAssignment>(0),
                Hash = sharePointSiteLibrary?.Hash ?? string.Empty,
                FolderDepth = Core.PathHelper.GetFolderDepth(libraryPath),
                IsSharePointLibrary = true
            };
            // Upserting the library folder lets the folder pass export it and lets child items
            // find it in the cache.
            ListItemCsomHelper.AddUpdateCache(internalSharePointItem);
        }

        private void SetSharePointRoleAssignments(InternalSharePointItem internalSharePointItem)
        {
            try
            {
                if (internalSharePointItem == null)
                {
                    throw new ArgumentNullException(nameof(internalSharePointItem));
                }

                // The same folder-path function used for the item's Folder value, so it matches
                // the ids under which parent folders were cached.
                var internalFolderId = OneDriveHelper.GetFolderPathIncludingLibraryTitle(
                    internalSharePointItem.ServerRelativeUrl,
                    this._listServerRelativeUrl, this._listDetail.Name, _configuration, GoogleFolder);

                // Look at RoleBack Inheritance so it grabs parent and goes up as quickly as possible.
                // The First breadcrumb for permissions set the permissions for all safe.
                // When we get to a folder with unique permissions, we should see if we have cached the parent
                if (string.IsNullOrEmpty(internalFolderId) && !internalSharePointItem.HasUniqueRoleAssignments)
                {
                    internalSharePointItem.SharePointRoleAssignment = _defaultRoleAssignments;
                    return;
                }

                // An inheriting item copies the assignments of the parent cached under its folder
                // id.
                if (!internalSharePointItem.HasUniqueRoleAssignments)
                {
                    var parentItem = ListItemCsomHelper.GetInternalSharePointItem(internalFolderId, _configuration, _userId);
                    if (parentItem != null)
                    {
                        internalSharePointItem.SharePointRoleAssignment = parentItem.SharePointRoleAssignment;
                        return;
                    }
                }

                // Stop recursion, if unique role are real permission are they ready fetched and updated in above breadcrumb.
                if (internalSharePointItem.HasUniqueRoleAssignments)
                {
                    // Items with unique permissions keep the assignments they were loaded with.
                    return;
                }

                // Get to parent folder
                Logger.Debug(
                    "HasUniqueRoleAssignments:{HasUniqueRoleAssignments};Folder:{Folder};Title:{Title};internalFolderId:{internalFolderId};PermissionCount:{Count};LibraryName:{Name};",
                    internalSharePointItem.HasUniqueRoleAssignments,
                    internalSharePointItem.Folder,
                    internalSharePointItem.Title,
                    internalFolderId,
                    internalSharePointItem.SharePointRoleAssignment?.Count ?? 0,
                    internalSharePointItem.LibraryIdTitle.Name);

                // Parent seeding is skipped when the folder id ends with a reserved string; that
                // case throws and is caught below as a warning.
                bool isSiteCollectionRoot = SharePointOnlineValidation.ReservedStringList.Any(x =>
                    !string.IsNullOrEmpty(internalFolderId) && internalFolderId.EndsWith(x));
                // A folder id ending with a reserved string is not seeded; the throw is caught
                // below and only logged as a warning.
                if (isSiteCollectionRoot)
                {
                    throw new SharePointExporterException(
                        "Site Collection root already resolved by default library assignment.");
                }

                // A missing parent is seeded once per folder id. It is cached and exported through
                // ProcessOneDriveItem, which in turn resolves its own parent, so a chain of
                // missing folders is filled from the bottom up.
                if (!_processedItems.Contains(internalFolderId))
                {
                    // Exchange WS imports keep the full folder id; other imports drop the first
                    // segment, the library title, so "Docs/A/B" becomes "A/B".
                    string internalFolderPath = _configuration.IsExchangeWsImport() ?
                        internalFolderId :
                        string.Join("/", internalFolderId.Trim('/').Split('/').Skip(1));

                    var parentFolderPath = Migration.Core.OneDriveSharePoint.SharePointPathHelper.GetParentPath(internalFolderId);
                    var foundOrSeededItem = new InternalSharePointItem(_configuration, _userId)
                    {
                        ServerRelativeUrl = _listServerRelativeUrl + "/" + internalFolderPath,
                        AclItems = new List<AclItem>(),
                        Created = DateTimeUtility.EpochTime,
                        FileSize = 0,
                        Folder = parentFolderPath,
                        LastModified = DateTimeUtility.EpochTime,
                        IsFolder = true,
                        LibraryIdTitle = internalSharePointItem.LibraryIdTitle,
                        UniqueId = internalFolderPath,
                        Name = internalFolderId.Split("/", StringSplitOptions.RemoveEmptyEntries).Last(),
                        OriginalUriLocation = string.Empty,
                        StreamLocation = string.Empty,
                        StreamType = DocumentLocationType.FileSystem,
                        Hash = string.Empty,

                        Id = ListItemCsomHelper.BuildInternalSharePointItemId(parentFolderPath, internalFolderId.Split('/').Last())
                    };
                    // Depth is taken from the final server-relative URL, so it counts the library
                    // URL's segments as well.
                    foundOrSeededItem.FolderDepth = Core.PathHelper.GetFolderDepth(foundOrSeededItem.ServerRelativeUrl);

                    ListItemCsomHelper.AddUpdateCache(foundOrSeededItem);
                    ProcessOneDriveItem(foundOrSeededItem);
                    _processedItems.Add(internalFolderId);
                }
            }
            catch (Exception exception)
            {
                // This cannot be a fatal error, just for sure I will only log, no not add to stats
                Logger.Warn(
                    exception,
                    "Unable to Process External Item Id [{Title}]; Unique Id [{UniqueId}]; Messages [{Message}].",
                    internalSharePointItem?.ServerRelativeUrl,
                    internalSharePointItem?.UniqueId,
                    exception.Message);
            }
        }

        /// <summary>
        /// Looks up the cached item for the parent of a slash-separated path. A path without a
        /// slash is looked up as it is; otherwise the last segment is cut and the outer slashes are
        /// trimmed, so "G/Docs/A" is looked up as "G/Docs".
        /// </summary>
        protected InternalSharePointItem GetParentItem(string path)
        {
            var lastIndex = path.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase);
            if (lastIndex == -1)
            {
                return ListItemCsomHelper.GetInternalSharePointItem(path, _configuration, _userId);
            }

            path = path.Substring(0, lastIndex).TrimEnd('/');
            path = path.TrimStart('/');

            return ListItemCsomHelper.GetInternalSharePointItem(path, _configuration, _userId);
        }

        #region User Export Only
        /// <summary>
        /// Process a list of failed O365 item failed for some reasons.
        /// </summary>
        /// <param name="failedItems"></param>
        /// <exception cref="SharePointExporterException"></exception>
        public void ProcessFailedItems(IEnumerable<FailedItemRetry> failedItems)
        {
            // A null or empty sequence returns before drives, libraries or the reader are checked.
            if (failedItems == null || !failedItems.Any())
            {
                Logger.Debug("No failed items have been given.");
                return;
            }

            if (_oneDriveServiceReader == null)
            {
                throw new SharePointExporterException("OneDrive Service reader has not been initialized!");
            }

            // Writes the same cached authenticate URL entry as Process, but checks first that the
            // URL exists.
            if (_configuration.SharePointOnlineMigrationApi)
            {
                if (string.IsNullOrEmpty(_oneDriveServiceReader?.Config?.AuthenticateUrl))
                {
                    throw new SharePointExporterException(
                        "OneDrive Service reader has not been initialized!"
                    );
                }

                var migrationUrl = new InternalObjectCache(_configuration)
                {
                    Value = _oneDriveServiceReader?.Config?.AuthenticateUrl, UserId = _userId, Id = "1"
                };
                migrationUrl.Save();
            }

            if (_oneDriveServiceReader?.LibraryLists == null)
            {
                throw new SharePointExporterException("There is an issue with the library metadata");
            }

            // Reprocess grouped items.
            var failedItemsByLibrary =
                failedItems.GroupBy(item => (item.SourceIds[StringTable.GetString(-1728301628)],
                        item.SourceIds[StringTable.GetString(-1728301580)]))  // Library Id
                .Select(x => new { SourceListId = x.Key.Item1, GroupKey = x.Key.Item2, Items = x })
                .OrderBy(lg => lg.GroupKey);

            // Drives are loaded once for all groups; each group then resolves its own drive id
            // from them.
            SetupMigrationDrives();

            foreach (var sourceIdItems in failedItemsByLibrary)
            {
                // The first key of each group must parse as a Guid to be matched against the
                // library metadata.
                bool isGuidSourceId = Guid.TryParse(sourceIdItems.SourceListId, out var libId);
                if (!isGuidSourceId)
                {
                    Logger.Warn("Will try to process failed item for List with old export version string which cant process in current migration rules. SourceId: {sourceId}", sourceIdItems.SourceListId);
                    // A group whose list id is not a Guid is skipped; the remaining groups are
                    // still processed.
                    continue;
                }

                // Libraries are matched by Guid equality against the metadata the reader already
                // loaded.
                var library = _oneDriveServiceReader.LibraryLists.FirstOrDefault(l => l.Id == libId);
                if (library == null)
                {
                    // every source item failed due to library not found, log the failed item so it can be retried
                    Logger.Debug("Failed to find library for ID {libraryId}", libId);
                    // Every item of a missing library gets its own failure result, carrying the
                    // retry entry, and adds one to DocumentExportFailure.
                    foreach (var sourceId in sourceIdItems.Items)
                    {
                        var exMsg = $"Failed to find library for ID {libId}";
                        var itemResultExport =
                            ItemExporterBase.GetItemResultExport(_configuration, sourceId.Id, this._user.ImportName, MessageType.Document);
                        itemResultExport.FailedItem = sourceId;
                        this._statistics.DocumentExportFailure++;
                        ItemExporterBase.SaveItemError(itemResultExport, sourceId.Id, MessageType.Document, new SharePointExporterException(exMsg));
                    }
                    continue;
                }

                // Set before the items of the group are fetched, because Graph version downloads
                // read _driveId.
                _driveId = GetSharePointDriveId(library.Id.ToString());

                // Folder mode is switched on for the group; ProcessItems(true) below switches it
                // off again.
                this._monitor.ProcessFolders = true;

                foreach (var failedSourceItem in sourceIdItems.Items)
                {
                    var itemResultExport =
                        ItemExporterBase.GetItemResultExport(_configuration, failedSourceItem.Id, this._user.ImportName, MessageType.Document);
                    itemResultExport.FailedItem = failedSourceItem;
                    // A failure in one item is recorded against that item and does not stop the
                    // rest of the group.
                    try
                    {
                        ProcessFailedDocumentItem(failedSourceItem, library);
                    }
                    catch (Exception e)
                    {
                        this._statistics.DocumentExportFailure++;
                        ItemExporterBase.SaveItemError(itemResultExport, failedSourceItem.Id, MessageType.Document, e);
                    }
                }

                // Items cached while re-fetching are drained by the same folder and document
                // passes as a normal export.
                ProcessItems(true);
                ProcessItems(false);
            }
        }
        /// <summary>
        /// Rebuilds the library context for one failed item and re-fetches it, and any uncached
        /// parents, through the reader. ProcessOneDriveItem is passed as the reader's item
        /// callback.
        /// </summary>
        private void ProcessFailedDocumentItem(FailedItemRetry failedSourceItem, InternalSharePointList library)
        {
            // Returns null when the item's source ids hold no usable document ids, and the item is
            // then skipped with a warning.
            O365FailedDocumentItem o365FailedDocumentItem =
                    O365FailedItemHelper.GetFailedDocumentItem(_configuration.IsSharePointOnPremise(true), failedSourceItem.SourceIds);

                // Check if failed document item sourceIds are valid to process.
            if (o365FailedDocumentItem == null)
            {
                Logger.Warn("No retry source ids found for item({id}).", failedSourceItem.Id);
                return;
            }

            // _listServerRelativeUrl is refreshed here from the library being retried.
            _listServerRelativeUrl = library.ServerRelativeUrl;
            // The context is rebuilt for every retried item, including the default-library flag
            // and the current drive id.
            var isDefault = DefaultOneDriveLibraryHelper.SetDefaultLibrary(library, _configuration, _user);
            this._listDetail = new SharePointDocumentLibrary()
            {
                Id = library.Id.ToString(),
                Name = library.Title,
                IsDefault = isDefault,
                RootFolderUniqueId = library.RootFolderUniqueId,
                DriveId = _driveId,
                SiteId = this._sharePointSiteId,
                Created = library.Created,
            };

            // The item is identified by its unique id and list item id from the retry data; the
            // site URL comes from the reader's configuration.
            var getItemArgs =
                new GetItemArgs(
                    this._listDetail.Id,
                    siteUrl: _oneDriveServiceReader.Config.AuthenticateUrl)
                {
                    Statistics = this._statistics,
                    UserId = this._userId,
                    ProcessItem = this.ProcessOneDriveItem,
                    ListServerRelativeUrl = this._listServerRelativeUrl,
                    GoogleFolder = this.GoogleFolder,
                    LibraryTitle = this._listDetail,
                    UniqueId = o365FailedDocumentItem.DocumentUniqueId,
                    ListItemId = o365FailedDocumentItem.DocumentListItemId
                };

            // On-premises retries walk parents by server-relative path; online retries walk them
            // by parent Guid.
            if (_configuration.IsSharePointOnPremise(true))
            {
                // Fetch full tree like corruption file System.
                // The On-Premise Library Retry started by Top Level Item.
                ProcessUnTrackedItemForFailed(getItemArgs);

            }
            else
            {
                // Fetch failed items while tracking.
                // Start from lower to uppper until reach top.
                ProcessTrackedItemForFailed(getItemArgs);
            }

        }

        /// <summary>
        /// Process an Item(Document or Folder) and breadcrumb through down,
        /// resolve ques are not been migrated before.
        /// </summary>
        /// <param name="args"></param>
        private void ProcessTrackedItemForFailed(GetItemArgs args)
        {
            // Fetches the item, then loops on its ParentId. The root marker ends the walk, any
            // other non-Guid value throws, and a parent already in the cache ends it. Otherwise
            // the parent is fetched by its Guid and the loop repeats with it.
            InternalSharePointItem spItemMeta
                = _oneDriveServiceReader.ProcessItem(args);
            if (spItemMeta == null)
            {
                throw new SharePointExporterException("Could not fetch the item object from API reader!");
            }

            // Update with parent list id
            do
            {
                // Every fetched item must carry a parent id; even the top level uses the root
                // marker.
                if (string.IsNullOrEmpty(spItemMeta.ParentId))
                {
                    throw new SharePointMigrationException(
                        $"This should not be the case, item should have parent id. even if it is Root[{PathHelper.RootLevelParentPath}]");
                }

                // The root marker is not a Guid, so it is checked only when parsing fails.
                if (!Guid.TryParse(spItemMeta.ParentId, out var parentId))
                {
                    if (PathHelper.RootLevelParentPath.Equals(spItemMeta.ParentId))
                    {
                        return;
                    }

                    throw new SharePointExporterException($"Parent Id is not in Guid, which is imporssible here!");
                }

                // search it first in cache to silently skip the migrated item,
                // do not need return, let this item send to import.Done!
                var parentItem = InternalSharePointItemExportHelper.GetByItemByUniqueId(_configuration, _userId, parentId.ToString());
                // A cached parent means the rest of the chain was exported before, so the walk
                // stops there.
                if (parentItem != null)
                {
                    Logger.Trace("No more parent items exists to resolve {itemType}.", "folder");
                    return;
                }

                // Fetch the Parent path.
                args.UniqueId = parentId;
                // The same args object is reused with only UniqueId changed; ListItemId still
                // holds the failed item's value.
                spItemMeta = _oneDriveServiceReader.ProcessItem(args);
            }
            while (true);
        }

        /// <summary>
        /// Process an Item(Document or Folder) and breadcrumb up the folders tree,
        /// resolve ques are not been migrated before.
        /// </summary>
        /// <param name="args"></param>
        private void ProcessUnTrackedItemForFailed(GetItemArgs args)
        {
            // Fetches the item, then loops on the parent path of the last fetched item. It stops
            // when that path has at most one segment or is already cached; otherwise it fetches
            // the parent folder by path and repeats.
            InternalSharePointItem spItemMeta = _oneDriveServiceReader.ProcessItem(args, false);
            if (spItemMeta == null)
            {
                throw new SharePointExporterException("Could not fetch the item object from API reader!");
            }

            // Update with parent list id
            do
            {
                // Transform the path to IsolatedStorage friendly path.
                args.ServerRelativeFolderUrl = Migration.Core.OneDriveSharePoint.SharePointPathHelper.GetParentPath(spItemMeta?.ServerRelativeUrl);
                // A parent path with one segment or fewer, such as "/Docs", is treated as the
                // library level, and the walk ends there.
                bool hasFolderProperty = args.ServerRelativeFolderUrl.Split(new[] { SharePointConstants.FORWARD_SLASH_CHAR }, StringSplitOptions.RemoveEmptyEntries).Length > 1;
                if (!hasFolderProperty)
                {
                    break;
                }

                // search it first in cache to silently skip the migrated item,
                // do not need return, let this item send to import.Done!
                var parentItem = InternalSharePointItemExportHelper.GetByPath(_configuration, _userId, args.ServerRelativeFolderUrl);
                // A cached folder at this path means its ancestors were handled before, so the
                // walk stops.
                if (parentItem != null)
                {
                    Logger.Trace("No more parent items exists to resolve {itemType}.", "folder", args.ServerRelativeFolderUrl);
                    return;
                }

                // Fetch the Parent path.
                spItemMeta = _oneDriveServiceReader.ProcessItem(args, true);
            }
            while (true);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Helper method to translate migrations task ItemResultExport ID to FileVersionBase ID value
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private string GetMigrationObjectId(FileVersionExport version)
        {
            // Version "512" for user "u1" gives "512:u1", the same form as a document source id,
            // so version results sit alongside document results.
            return $"{version.Id}:{_userId}";
        }
        #endregion
    }
}

/*
 * Moves the documents of SharePoint or OneDrive libraries into the migration pipeline one library
 * at a time, and turns SharePoint role assignments into ACL entries for each exported file or
 * folder. StartMigration wires MigrateItem, PreProcessItems and CreateTeamSite as callbacks for
 * the reader's ProcessFilesFolders, then MigrateDocuments walks the libraries in creation order.
 * Mapped items are persisted with their Save method and read back through _dbAccess, where parent
 * folders are found by their folder-path key and throttled leftovers are fetched again by
 * ProcessStoredItems. The per-library fields (_currentDocumentLibraries, _defaultViewPath,
 * _currentRoleAssignments) are set inside the MigrateDocuments loop and read by the callbacks, so
 * the callbacks depend on that loop having run; the store is cleared after each library.
 */
using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Microsoft.SharePoint.Client;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

internal class OneDriveMigrator2
{
    protected Configuration MigrationConfig;
    /// <summary>
    /// May be null; StartMigration, ProcessStoredItems and MigrateItem test it before each use.
    /// </summary>
    protected IImportMonitor ImportMonitor;
    protected IOneDriveServiceReader OneDriveReader;
    protected string SharePointDomain;
    protected string OneDriveFolder;
    protected UserStatistics Statistics;
    protected UserConfiguration UserSettings;
    protected string ImportName;
    /// <summary>
    /// Set to MigrateItem in StartMigration and handed to the reader's ProcessFilesFolders as the
    /// per-item callback.
    /// </summary>
    protected ProcessOneDriveItemDelegate ItemProcessor;

    /// <summary>
    /// A delegate to process map List items
    /// </summary>
    protected MapListItemDelegate ListItemMapper;

    /// <summary>
    /// A preprocess delegate to create the current level directories before client can recreate the files/folders
    /// </summary>
    protected PreProcessDelegate PreProcessor;

    /// <summary>
    /// Library list taken from the reader at construction; MigrateDocuments throws if it is null
    /// and filters it against the configured documents path.
    /// </summary>
    private readonly List<InternalSharePointList> _systemLibraries;
    private readonly bool _isTeamSites;
    /// <summary>
    /// Store for InternalSharePointItem records of this import: GetInternalSharePointItem loads
    /// single items by key, GetSkippedFilesAndFolders queries it, and MigrateDocuments clears it
    /// after each library.
    /// </summary>
    private readonly IDbAccess _dbAccess;
    /// <summary>
    /// Only ever assigned a one-element list holding the library being processed, so every
    /// .Last().Name read yields that library's name; it stays null until the first non-empty
    /// library is reached.
    /// </summary>
    private List<SharePointDocumentLibrary> _currentDocumentLibraries;
    /// <summary>
    /// Role assignments of the current library, used as the permission source for items at the
    /// library root and for the library's own folder entry.
    /// </summary>
    private List<SharePointRoleAssignment> _currentRoleAssignments;
    /// <summary>
    /// Passed to every ACL builder, where it selects the alternate role-text mapping in
    /// RoleHelper.RoleToText.
    /// </summary>
    private bool _isGoogle;

    /// <summary>
    /// Maps lookup ids to text; GetMetaData keeps only lookup values whose id is present here and
    /// drops the rest.
    /// </summary>
    protected Dictionary<int, string> lookupNames = new Dictionary<int, string>();
    /// <summary>
    /// Together with UserNamesById, resolves person-field ids in CreateUserValue; an id present in
    /// both dictionaries yields both a user entry and a group entry.
    /// </summary>
    protected Dictionary<int, string> GroupNamesById = new Dictionary<int, string>();
    protected Dictionary<int, string> UserNamesById = new Dictionary<int, string>();
    protected Dictionary<string, string> KeyedStrings = new Dictionary<string, string>();

    /// <summary>
    /// Passed as the within-path argument to every GetFolderPathIncludingLibraryTitle call and used
    /// by CreateFolderEntry to build folder URLs; being readonly, every call sees the same value.
    /// </summary>
    private readonly string _emptyWithinPath = string.Empty;
    /// <summary>
    /// Field names left out of metadata by GetMetaData and also passed to the reader; filled by
    /// SetFieldsToExclude, and as a set, repeated runs add no duplicates.
    /// </summary>
    private readonly HashSet<string> _fieldsToExclude = new HashSet<string>();

    /// <summary>
    /// Candidate titles per export platform that IsOneDriveMigration compares, case-insensitively,
    /// with a library title to decide whether that library becomes the default one.
    /// </summary>
    private readonly Dictionary<MigrationPlatformExport, List<string>> _defaultLibraryTitles = new Dictionary<MigrationPlatformExport, List<string>>
    {
        {
            MigrationPlatformExport.OneDriveSharePointOnPremise, new List<string>
            {
                ItemProperties.ListItemAllFields
            }
        },
        {
            MigrationPlatformExport.OneDriveExchangeWs, new List<string>
            {
                ItemProperties.ServerRelativeURL
            }
        },
        {
            MigrationPlatformExport.OneDriveSharePointOnline, new List<string>
            {
                ItemProperties.ServerRelativeURL
            }
        },
        {
            MigrationPlatformExport.TeamSitesSharePointOnline, new List<string>
            {
                ItemProperties.ServerRelativeURL
            }
        },
        {
            MigrationPlatformExport.TeamSitesSharePointOnPremise, new List<string>
            {
                ItemProperties.ServerRelativeURL
            }
        }
    };

    /// <summary>
    /// Same lookup as _defaultLibraryTitles, but each platform lists a second candidate, so either
    /// of two titles can mark the default library; chosen for group, shared and room mailbox
    /// exports unless a user is imported into SharePoint Online.
    /// </summary>
    private readonly Dictionary<MigrationPlatformExport, List<string>> _defaultLibraryTitles2010 = new Dictionary<MigrationPlatformExport, List<string>>
    {
        {
            MigrationPlatformExport.OneDriveSharePointOnPremise, new List<string>
            {
                ItemProperties.ServerRelativeURL,
                ItemProperties.FileSystemObjectType
            }
        },
        {
            MigrationPlatformExport.OneDriveExchangeWs, new List<string>
            {
                ItemProperties.ServerRelativeURL,
                ItemProperties.FileSystemObjectType
            }
        },
        {
            MigrationPlatformExport.OneDriveSharePointOnline, new List<string>
            {
                ItemProperties.ServerRelativeURL,
                ItemProperties.FileSystemObjectType
            }
        },
        {
            MigrationPlatformExport.TeamSitesSharePointOnline, new List<string>
            {
                ItemProperties.ServerRelativeURL,
                ItemProperties.FileSystemObjectType
            }
        },
        {
            MigrationPlatformExport.TeamSitesSharePointOnPremise, new List<string>
            {
                ItemProperties.ServerRelativeURL,
                ItemProperties.FileSystemObjectType
            }
        }
    };

    /// <summary>
    /// Derived from the current library's default view URL in MigrateDocuments; it is the base for
    /// every folder path computed through GetFolderPathIncludingLibraryTitle and for placeholder
    /// folder URLs.
    /// </summary>
    private string _defaultViewPath = string.Empty;
    /// <summary>
    /// Folder paths for which GetRoleAssignments already created a placeholder folder; nothing
    /// clears it, so each path is created at most once per instance, even across libraries.
    /// </summary>
    private readonly HashSet<string> _skippedPath = new HashSet<string>();

    #region Constructor

    /// <summary>
    /// Initializes OneDriveMigrator2 class
    /// </summary>
    /// <param name="configuration"> Configuration class</param>
    /// <param name="userConfiguration"> UserConfiguration class</param>
    /// <param name="statistic"> Statistic class</param>
    /// <param name="importMonitor">ImportMonitor class</param>
    /// <param name="oneDriveServiceReader">Base class for OneDrive</param>
    public OneDriveMigrator2(Configuration configuration, IOneDriveServiceReader oneDriveServiceReader, UserConfiguration userConfiguration, IImportMonitor importMonitor, UserStatistics statistic)
    {
        // UserSettings must be assigned before ImportName is read from it, and OneDriveReader
        // before its Config, LibraryLists and IsGoogle are copied into fields.
        MigrationConfig = configuration;
        UserSettings = userConfiguration;
        ImportName = UserSettings.ImportName;
        ImportMonitor = importMonitor;
        Statistics = statistic;
        OneDriveReader = oneDriveServiceReader;
        SharePointDomain = OneDriveReader.Config.MySharePointDomain;
        OneDriveFolder = OneDriveReader.Config.OneDriveFolderPath;
        _isTeamSites = OneDriveReader.Config.IsTeamSite;
        _systemLibraries = OneDriveReader.LibraryLists;
        _isGoogle = OneDriveReader.IsGoogle;
        // Store bound to this import name and to the InternalSharePointItem type, used for parent
        // lookups and for re-reading stored items.
        _dbAccess = DbAccessFactory.Create(MigrationConfig, typeof(InternalSharePointItem), ImportName, true, false);
    }
    #endregion Constructor

    private static readonly Logger Logger = LogManager.GetLogger("OneDriveMigration");

    public IDisposableSourceStream CreateSourceStream()
    {
        // Each source stream gets its own temp file name, which the range delegate below reuses
        // for every read of that stream.
        var tempFileName = MigrationConfig.StorageContext.GetTempFileName(MigrationConfig.ApplicationName);

        return new FileSourceStream(tempFileName, (item, start, end) =>
        {
            // Fetches the requested start/end range of the item through the reader into this
            // stream's temp file.
            return OneDriveReader.GetOneDriveStream(item, start, end, tempFileName, 0);
        });
    }

    /// <summary>
    /// Performs the migration of OneDrive accounts
    /// </summary>
    public void StartMigration(int lastItemNumber)
    {
        // Must run before MigrateDocuments, because the exclusion set is passed to the reader and
        // read by GetMetaData for every item.
        SetFieldsToExclude();

        // All three callbacks are set before any library is processed; MigrateDocuments passes
        // ItemProcessor on as getOneDriveItems and the other two straight to ProcessFilesFolders.
        ItemProcessor = MigrateItem;
        PreProcessor = PreProcessItems;
        ListItemMapper = CreateTeamSite;

        if (ImportMonitor != null)
        {
            // Lets the monitor open content streams on demand through CreateSourceStream.
            ImportMonitor.SourceStreamGetter = CreateSourceStream;
        }

        // An empty documents path is logged as All; OneDriveHelper.LibrariesToProcess receives the
        // same setting to choose libraries.
        Logger.Info("Processing Documents Path: {0}\r\n", string.IsNullOrEmpty(UserSettings.DocumentsPath) ? "All" : UserSettings.DocumentsPath);
        MigrateDocuments(lastItemNumber, ItemProcessor);
    }

    /// <summary>
    /// Migrates a Document Library
    /// </summary>
    /// <param name="currentDocumentLibrary">SharePointDocumentLibrary</param>
    private void MigrateLibrary(SharePointDocumentLibrary currentDocumentLibrary)
    {
        // Content of on-premise sources uses the on-premise stream type and all other sources the
        // OneDrive one; the choice goes to the top-level folder processing.
        var streamType = DocumentLocationType.OneDrive;
        if (MigrationConfig.IsSharePointOnPremise())
        {
            streamType = DocumentLocationType.OneDriveOnPremise;
        }

        FileUtils.ProcessTopLevelFolder(MigrationConfig, ImportMonitor, Statistics, UserSettings, streamType, currentDocumentLibrary);

        // When a top-level folder is configured, a folder item of depth 0 is stored under that
        // folder name, so later lookups by path can find it as a parent.
        if (!string.IsNullOrEmpty(MigrationConfig.SharePointTopLevelFolder))
        {
            var replacedFolder = MessageLabelHelper.GetReplacedTopLevelFolder(MigrationConfig, UserSettings);

            // With an empty second argument ReplaceFolder only trims leading Constants.Slash
            // characters from the replaced folder name.
            var topFolderPath = ReplaceFolder(replacedFolder, string.Empty);

            var newItem = new InternalSharePointItem(MigrationConfig, ImportName)
            {
                Id = topFolderPath,
                UniqueId = Constants.EmptyListItemId,
                IsFolder = true,
                Title = replacedFolder,
                ServerRelativeUrl = string.Empty,
                AclItems = new List<AclItem>(),
                Hash = string.Empty,
                StreamLocation = string.Empty,
                OriginalUriLocation = string.Empty,
                SharePointMetaData = new List<SharePointMetaData>(),
                SharePointRoleAssignment = new List<SharePointRoleAssignment>(),
                FolderDepth = 0
            };
            SaveInternalSharePointItem(newItem);
        }
    }

    /// <summary>
    /// Migration Routine for OneDrive
    /// </summary>
    /// <param name="lastItemNumber"> total items in document libraries</param>
    /// <param name="getOneDriveItems">OneDrive Items</param>
    private void MigrateDocuments(int lastItemNumber, ProcessOneDriveItemDelegate getOneDriveItems)
    {
        if (_systemLibraries == null)
        {
            throw new ArgumentNullException("libraryLists");
        }

        // Libraries with fewer items than this limit are read in full with two calls; larger ones
        // go through the reader's throttled overload followed by a pass over stored items.
        var maxItems = OneDriveReader.MaxItemsPerThrottledOperation();
        Logger.Debug("Fallback number of maximum items that should be processed in a throttled operation: {0}", maxItems);

        var path = UserSettings.DocumentsPath.ToLower().Split(Constants.Semicolon, StringSplitOptions.RemoveEmptyEntries).Select(d => d.Trim()).ToList();

        // within receives the part of the documents path that is not a library; it is only
        // reported in the warning below, never applied.
        var librariesToProcess = OneDriveHelper.LibrariesToProcess(UserSettings.DocumentsPath, _systemLibraries, ImportName, out var within);

        if (!string.IsNullOrEmpty(within))
        {
            Logger.Warn("Documents path is not correct, it will be ignored and only library paths should be used instead. Please check this: " + within);
        }

        // Shared with IsOneDriveMigration by ref, so the title match marks at most one library in
        // this loop as default.
        var first = false;
        // Libraries run in ascending creation order, which decides which library becomes default
        // when several titles match.
        foreach (var library in librariesToProcess.OrderBy(d => d.Created))
        {
            try
            {
                // Set first so that CreateFolderEntry and GetRoleAssignments see this library's
                // permissions.
                _currentRoleAssignments = library.SharePointRoleAssignment;

                var listId = library.Id;
                var currentItemCount = library.ItemCount;

                Logger.Debug("Item in library {0}:{1} in ListId {2}  (Throttled:{3}) with Created Date: {4}", currentItemCount, library.Title, library.Id, maxItems, library.Created);
                // Empty libraries create no entries but still reach the store clear below.
                if (currentItemCount > 0)
                {
                    var isDefault = IsOneDriveMigration(ref first, library);
                    var documentLibrary = new SharePointDocumentLibrary
                    {
                        Id = library.Id.ToString(),
                        Name = library.Title,
                        IsDefault = isDefault
                    };
                    // Replaced rather than appended, so the callbacks that read .Last() always see
                    // this library.
                    _currentDocumentLibraries = new List<SharePointDocumentLibrary>
                    {
                        documentLibrary
                    };

                    // Computed before MigrateLibrary and before any reader callback, because every
                    // folder path of this library is derived from it.
                    _defaultViewPath = OneDriveHelper.GetPathFromView(library.DefaultViewUrl, library.Title);

                    // Folder processing is switched on for each library; ProcessStoredItems(true)
                    // switches it off again in the throttled path.
                    ImportMonitor.ProcessFolders = true;

                    MigrateLibrary(documentLibrary);

                    // Example: with a limit of 5000, a library of 1200 items takes the immediate
                    // path and one of 8000 items the throttled path; a count equal to the limit
                    // also counts as throttled.
                    var useFormatting = currentItemCount < maxItems;
                    // Exchange Web Services imports get no library folder entry; for all others,
                    // useFormatting decides whether that entry is migrated now or only saved.
                    if (!MigrationConfig.IsExchangeWsImport())
                    {
                        CreateFolderEntry(library.Title, library.Id.ToString(), library, _isGoogle, useFormatting);
                    }
                    if (useFormatting)
                    {
                        Logger.Debug("Process all files immediately");
                        Statistics.UpdateStatus("Process All Files in " + library.Title + ".", MigrationState.InProcess);
                        // Called twice with the same callbacks and list id, first with the second
                        // argument true and then false, so the list is read in two passes.
                        OneDriveReader.ProcessFilesFolders(
                            getOneDriveItems,
                            true,
                            ImportMonitor,
                            Statistics,
                            _fieldsToExclude,
                            listId,
                            ListItemMapper,
                            PreProcessor,
                            true);

                        OneDriveReader.ProcessFilesFolders(
                            getOneDriveItems,
                            false,
                            ImportMonitor,
                            Statistics,
                            _fieldsToExclude,
                            listId,
                            ListItemMapper,
                            PreProcessor,
                            true);
                    }
                    else
                    {
                        Logger.Debug("Process files and folders with throttling");
                        Statistics.UpdateStatus("Process All Files " + library.Title + ".", MigrationState.InProcess);
                        // This overload receives lastItemNumber and no monitor; afterwards the
                        // stored items of the import are replayed in the two passes below.
                        OneDriveReader.ProcessFilesFolders(
                            getOneDriveItems,
                            _fieldsToExclude,
                            lastItemNumber,
                            listId,
                            ListItemMapper,
                            PreProcessor,
                            Statistics,
                            null,
                            false);

                        // Process any skipped files and folders
                        Statistics.UpdateStatus("Process All Files in " + library.Title + ".", MigrationState.InProcess);
                        // Folders run before files, so a file's parent folder is exported first;
                        // the true call also ends folder processing on the monitor.
                        ProcessStoredItems(true);
                        ProcessStoredItems(false);
                    }
                }

                // Clearing after each library keeps one library's stored items and parent lookups
                // out of the next; because it sits inside the try, a failing library never reaches
                // it and the rethrow ends the loop.
                _dbAccess.Clear();
            }
            catch (Exception e)
            {
                // The failure is logged with the library title and rethrown, so the remaining
                // libraries are not processed.
                Logger.Warn(e, "An error occured processing Documents/{0} - Error: {1}", library != null ? library.Title : "no library", e.Message);
                throw;
            }
        }
    }

    /// <summary>
    /// Checks whether the library is to be used as the default library
    /// </summary>
    /// <param name="first"></param>
    /// <param name="library"></param>
    /// <returns></returns>
    private bool IsOneDriveMigration(ref bool first, InternalSharePointList library)
    {
        // Picks a table of candidate titles from the export and import user types, then marks the
        // library default when its title matches a candidate for the current platform and no
        // earlier library was marked.
        var isDefault = false;

        Dictionary<MigrationPlatformExport, List<string>> defaultLibraryTitles = null;

        // Group, shared mailbox and room mailbox exports use the plain table only when a user is
        // imported into SharePoint Online, and the table with the extra candidate otherwise.
        if (UserSettings.ExportObjectType == UserType.Group || UserSettings.ExportObjectType == UserType.SharedMailbox ||
            UserSettings.ExportObjectType == UserType.RoomMailbox)
        {
            Logger.Debug("OneDrive - {0} and TeamSite: {1}", library.Title, _isTeamSites);
            if (UserSettings.ObjectType == UserType.User && MigrationConfig.MigrationPlatformImport == MigrationPlatformImport.SharePointOnline)
            {
                Logger.Debug("OneDrive - Migration Types are USER to SharePointOnline {0} and TeamSite: {1}", library.Title, _isTeamSites);
                defaultLibraryTitles = _defaultLibraryTitles;
            }
            else
            {
                defaultLibraryTitles = _defaultLibraryTitles2010;
            }
        }
        else
        {
            // For a user imported into SharePoint Online, a library whose BaseTemplate is 700
            // returns true at once without changing first.
            if (MigrationConfig.MigrationPlatformImport == MigrationPlatformImport.SharePointOnline && UserSettings.ObjectType == UserType.User && library.BaseTemplate == 700)
            {
                Logger.Debug("OneDrive - Skipping Document Library for {0}", library.Title);
                return true;
            }
            // Export types other than User and the three mailbox types leave the table null, so no
            // library is marked default for them.
            if (UserSettings.ExportObjectType == UserType.User)
            {
                Logger.Debug("Team Site - use Group Default Libraries {0} and TeamSite: {1}", library.Title, _isTeamSites);
                defaultLibraryTitles = _defaultLibraryTitles;
            }
            else
            {
                Logger.Debug("Is Team Site - use Group Default Libraries {0} and TeamSite: {1}", library.Title, _isTeamSites);
            }
        }
        // Use TopLevelFolder as Document Library for OneDrive and Teams Default Title
        if (defaultLibraryTitles != null && defaultLibraryTitles.ContainsKey(MigrationConfig.MigrationPlatform))
        {
            // Every candidate is compared; once first is set, later matches in this loop or in
            // later libraries are ignored.
            foreach (var leftTitle in defaultLibraryTitles[MigrationConfig.MigrationPlatform])
            {
                Logger.Debug("Compare {0} to {1} - Is First Library {2}", leftTitle, library.Title, first);
                if (leftTitle.Equals(library.Title, StringComparison.InvariantCultureIgnoreCase) && !first)
                {
                    // Since we got a hit, set isDefault to True
                    Logger.Debug("Library {0} is same as {1} which is going to be considered default library", leftTitle, library.Title);
                    isDefault = true;
                    first = true;
                }
            }
        }
        return isDefault;
    }

    /// <summary>
    /// Processes remaining files that have been skipped due to throttling
    /// </summary>
    public void ProcessStoredItems(bool flatten)
    {
        Logger.Debug("Processing Skipped Files/Folders");

        // Sorting by server-relative URL ascending puts a folder before anything inside it, e.g.
        // '/Docs/A' before '/Docs/A/B', and Created orders entries with the same URL.
        var sortList = new List<string>
        {
            ItemProperties.ServerRelativeURL,
            ItemProperties.Created
        };

        // flatten doubles as the IsFolder filter: true returns the stored folders of this import,
        // false its stored files.
        var skippedLocations = GetSkippedFilesAndFolders(flatten, sortList);

        foreach (var skippedLocation in skippedLocations)
        {
            // Built the same way as MigrateItem's query id, e.g. UniqueId 'abc' and import 'Imp1'
            // give 'abc|Imp1'; here it only feeds the log line.
            var uniqueId = skippedLocation.UniqueId + "|" + ImportName;
            var hashUrl = skippedLocation.ServerRelativeUrl;

            Logger.Debug("Skipped {0} Location in Queue: {1} to {2}", skippedLocation.IsFolder ? "Folder" : "File", uniqueId, hashUrl);
            // The false flag only reaches SharePointItemExporter; whether a failure is rethrown
            // depends on item.IsFolder inside MigrateItem.
            MigrateItem(skippedLocation, false);
        }

        if (ImportMonitor != null)
        {
            // After each pass the monitor handles the ids it has collected; only the folder pass
            // turns folder processing off.
            ImportMonitor.ProcessStoredIds(Statistics, MessageType.DocumentDelta, null);
            if (flatten)
            {
                ImportMonitor.ProcessFolders = false;
            }
        }
    }

    /// <summary>
    /// PreProcesses each batch of Files and Folders
    /// </summary>
    /// <param name="fileAndFolders">List of File + Folder to process</param>
    public void PreProcessItems(List<InternalSharePointItem> fileAndFolders)
    {
        // The list must not be null, since Count is read first. Each item gets its Id rebuilt as
        // folder path plus title and is saved, so the folders of a batch can be found by
        // GetParentItem before MigrateItem runs on their children.
        Logger.Debug($"Entering PreProcessStreams {fileAndFolders.Count}");
        foreach (var item in fileAndFolders)
        {
            // E.g. if the folder path is 'Docs/A' and the title 'b.txt', the Id becomes
            // 'Docs/A/b.txt'.
            item.Id = ReplaceFolder(OneDriveHelper.GetFolderPathIncludingLibraryTitle(item.ServerRelativeUrl, _defaultViewPath, _currentDocumentLibraries.Last().Name, MigrationConfig, _emptyWithinPath), item.Title);
            SaveInternalSharePointItem(item);
        }
        Logger.Debug("Exiting PreProcessStreams");
    }

    /// <summary>
    /// Process a Queued File or Folder to Stream
    /// </summary>
    /// <param name="item">Item Exchange Item</param>
    /// <param name="isFolder">Process Folders Only or not</param>
    /// <returns>returns true if a success run</returns>
    public bool MigrateItem(InternalSharePointItem item, bool isFolder)
    {
        // Returns true only when the exporter reports success; filtered, unchanged and failed
        // files return false, and a failed folder rethrows. The query id, e.g. 'abc|Imp1', keys
        // the filter, history, result record and monitor check.
        var queryId = item.UniqueId + "|" + ImportName;
        var isItemCompleted = false;

        var itemToFilter = DocumentFilter.GetDocumentToFilter(queryId, UserSettings.ImportName, item.IsFolder, item.Title, item.Created, item.LastModified);

        // Items rejected by the configured document rules return without any result record.
        if (DocumentFilter.CheckDocumentRules(MigrationConfig, itemToFilter) == false)
        {
            return isItemCompleted;
        }

        var md5Hash = item.Hash;

        // Folder and ParentId are set before export; a parent not found in the store gives '/' as
        // ParentId.
        item.Folder = OneDriveHelper.GetFolderPathIncludingLibraryTitle(item.ServerRelativeUrl, _defaultViewPath, _currentDocumentLibraries.Last().Name, MigrationConfig, _emptyWithinPath);
        // GetParentItem strips the last segment, so a folder 'Docs/A' plus title 'b.txt' looks up
        // 'Docs/A'.
        var parentFolder = GetParentItem(item.Folder + "/" + item.Title);
        item.ParentId = parentFolder == null ? "/" : parentFolder.UniqueId;

        // On-premise OneDrive items get the library list and a recomputed hash and keep their
        // existing AclItems; all other platforms rebuild AclItems from role assignments.
        if (MigrationConfig.MigrationPlatform == MigrationPlatformExport.OneDriveSharePointOnPremise)
        {
            item.LibraryIdTitle = _currentDocumentLibraries;
            md5Hash = item.GetHash();
        }
        else
        {
            // GetRoleAssignments may itself save and migrate a placeholder parent folder before it
            // returns.
            item.AclItems = CreateAcl(GetRoleAssignments(item), _isGoogle);

            // if there are SharingSettings, merge them into the ACLs
            var externalShares = item.ObjectSharingSettings?.SharingLinkAcls;
            if (externalShares != null && externalShares.Any())
            {
                Logger.Trace("Entering ExternalShares");
                item.AclItems.AddRange(externalShares);
            }
        }
        // Check if the item is too large and has to be migrated again
        var removeExisting =
            !item.IsFolder && FileUtils.ForceRemigrationOverSize(MigrationConfig, queryId, item.FileSize);

        // History is checked only for files not already forced by size; a file with history is
        // recorded as 'No Changes' and skipped unless ForceRemigration, given the stored and
        // current hashes, asks for a re-export.
        string itemHash;
        if (!removeExisting && !item.IsFolder && MigrationHistoryManager.HadHistoryResult(MigrationConfig,
            UserSettings.ImportName, queryId, out itemHash))
        {
            removeExisting |= FileUtils.ForceRemigration(MigrationConfig, queryId, itemHash, md5Hash, item.FileSize);

            if (!removeExisting)
            {
                Logger.Debug("Skip this file: " + queryId + ", it was already processed before.");
                ItemResult.SaveAlreadyMigratedResult(MigrationConfig, Statistics, queryId, UserSettings.ImportName, MessageType.DocumentDelta, true, true, "No Changes");
                return isItemCompleted;
            }
            Logger.Debug("File {0} Hash changes {1} => {2}", queryId, md5Hash, itemHash);
        }

        // The result record is created before export so that both the success path and
        // SaveItemError write to it.
        var itemResults = ItemExporterBase.GetItemResultExport(
            MigrationConfig,
            queryId,
            UserSettings.ImportName,
            MessageType.DocumentDelta);

        itemResults.Details = string.Format(Message.SourceInformation, item.ServerRelativeUrl);

        try
        {
            // The isFolder argument goes only to the exporter; the rethrow decision below uses
            // item.IsFolder.
            using (var mdf = new SharePointItemExporter(MigrationConfig, UserSettings, queryId, MessageType.DocumentDelta, isFolder))
            {
                if (mdf.ExportSharePointDocument(item, queryId, Statistics, md5Hash, removeExisting))
                {
                    itemResults.Save(true);
                    Statistics.DocumentExportSuccess++;
                    Logger.Debug("Completed {0} file {1}", item.IsFolder ? "Folder" : "File", item.ServerRelativeUrl);
                    isItemCompleted = true;
                    if (ImportMonitor != null)
                    {
                        ImportMonitor.CheckImport(queryId, 0, Statistics, MessageType.DocumentDelta);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Statistics.DocumentExportFailure++;
            ItemExporterBase.SaveItemError(itemResults, UserSettings.ImportName, queryId, MessageType.DocumentDelta, e);
            // A folder failure propagates to the caller; a file failure is only counted and
            // recorded.
            if (item.IsFolder)
            {
                throw;
            }
        }

        return isItemCompleted;
    }

    /// <summary>
    /// Creates and stores the folder entry of a library
    /// </summary>
    /// <param name="displayName">Folder display name</param>
    /// <param name="folderId">SharePoint Folder ID</param>
    /// <param name="library">Library the folder belongs to</param>
    /// <param name="isGoogle">Creating Google Acl</param>
    /// <param name="processFolder">Migrate the folder right away</param>
    public void CreateFolderEntry(string displayName, string folderId, InternalSharePointList library, bool isGoogle, bool processFolder)
    {
        string folderUrl;

        // folderId is used only when library is null; otherwise the library's Guid string becomes
        // the unique id.
        string folderUniqueId;
        if (library == null)
        {
            folderUniqueId = folderId;
        }
        else
        {
            folderUniqueId = library.Id.ToString();
        }

        // A display name equal to _emptyWithinPath maps to that path itself and gets an empty
        // parent web; any other name is appended after a slash.
        if (_emptyWithinPath.Equals(displayName, StringComparison.InvariantCultureIgnoreCase))
        {
            folderUrl = _emptyWithinPath;
        }
        else
        {
            folderUrl = _emptyWithinPath + "/" + displayName;
        }

        var parentWeb = _emptyWithinPath.Equals(displayName, StringComparison.InvariantCultureIgnoreCase) ? string.Empty : _emptyWithinPath;

        // The parent is looked up by the folder URL with its last segment removed; a miss gives
        // '/' as ParentId.
        var internalFolder = GetParentItem(folderUrl);

        // Created and LastModified are the current time, while Hash and role assignments come from
        // the library, so the entry carries library-level permissions.
        var folder = new InternalSharePointItem(MigrationConfig, ImportName)
        {
            Id = ReplaceFolder(folderUrl, string.Empty),
            AclItems = CreateAcl(_currentRoleAssignments, isGoogle),
            Created = DateTime.Now,
            FileSize = 0,
            LastModified = DateTime.Now,
            IsFolder = true,
            ServerRelativeUrl = folderUrl,
            SharePointMetaData = new List<SharePointMetaData>(),
            StreamType = DocumentLocationType.OneDriveOnPremise,
            Title = displayName,
            UniqueId = folderUniqueId,
            StreamLocation = string.Empty,
            OriginalUriLocation = _defaultViewPath,
            Folder = parentWeb,
            ParentId = internalFolder == null ? "/" : internalFolder.UniqueId,
            SharePointRoleAssignment = library.SharePointRoleAssignment,
            Hash = library.Hash,
            FolderDepth = PathHelper.GetFolderDepth(folderUrl)
        };

        // When true the folder is exported before it is saved; when false it is only saved.
        if (processFolder)
        {
            MigrateItem(folder, true);
        }
        SaveInternalSharePointItem(folder);
    }

    /// <summary>
    /// Create an acl based on a person/user
    /// </summary>
    /// <param name="user">user</param>
    /// <param name="role">Role Definition</param>
    /// <param name="isGoogle">Creating Google Acl</param>
    /// <returns></returns>
    private AclItem CreateUserAcl(SharePointUser user, SharePointRoleAssignment.RoleDefinition role, bool isGoogle)
    {
        Logger.Trace($"Entering create SharePointUser ACL for {role.Id}");

        AclItem aclItem = null;
        // A role level that RoleHelper maps to no text yields null, which CreateAcl drops.
        var credentialRole = RoleHelper.RoleToText((RoleHelper.RoleLevel)role.Id, isGoogle);

        if (string.IsNullOrEmpty(credentialRole))
        {
            Logger.Debug($"Skipping role {role.Id}.");
            return null;
        }

        // A valid Email becomes the ACL user; otherwise the login name with its prefix removed is
        // used.
        if (StringUtil.IsValidEmail(user.Email))
        {
            aclItem = new AclItem
            {
                Role = credentialRole,
                Scope = "user",
                User = user.Email
            };
        }
        else
        {
            var email = OneDriveHelper.GetLoginWithoutPrefix(user.LoginName);
            aclItem = new AclItem
            {
                Role = credentialRole,
                Scope = "user",
                User = email
            };
        }
        return aclItem;
    }

    /// <summary>
    /// Create an ACL based on a Group
    /// </summary>
    /// <param name="group">group</param>
    /// <param name="role">Role Definition</param>
    /// <param name="isGoogle">Creating Google Acl</param>
    /// <returns></returns>
    private AclItem CreateGroupAcl(SharePointUser group, SharePointRoleAssignment.RoleDefinition role, bool isGoogle)
    {
        Logger.Trace($"Entering create SharePointGroup ACL for {role.Id}");

        AclItem aclItem = null;
        var credentialRole = RoleHelper.RoleToText((RoleHelper.RoleLevel)role.Id, isGoogle);
        if (string.IsNullOrEmpty(credentialRole))
        {
            Logger.Debug($"Skipping role {role.Id}.");
            return null;
        }

        // Falls back to the group title when Email is invalid, and returns null when the title is
        // empty as well.
        if (StringUtil.IsValidEmail(group.Email))
        {
            aclItem = new AclItem
            {
                Role = credentialRole,
                Scope = "group",
                User = group.Email
            };
        }
        else if (!string.IsNullOrEmpty(group.Title))
        {
            aclItem = new AclItem
            {
                Role = credentialRole,
                Scope = "group",
                User = group.Title
            };
        }
        return aclItem;
    }

    /// <summary>
    /// Create an ACL based on a Claims user
    /// </summary>
    /// <param name="claimsUser">User Claims</param>
    /// <param name="role">Role Definition</param>
    /// <param name="isGoogle">Creating Google Acl</param>
    /// <returns></returns>
    private AclItem CreateClaimsUserAcl(SharePointUser claimsUser, SharePointRoleAssignment.RoleDefinition role, bool isGoogle)
    {
        // Members whose title contains the app principal marker produce no ACL.
        if (!string.IsNullOrEmpty(claimsUser.Title) && claimsUser.Title.Contains(Constants.SHAREPOINT_APP_PRINCIPAL))
        {
            return null;
        }

        Logger.Trace($"Entering create SharePointClaimsUser ACL '{claimsUser.Title}'.");

        var credentialRole = RoleHelper.RoleToText((RoleHelper.RoleLevel)role.Id, isGoogle);

        if (string.IsNullOrEmpty(credentialRole))
        {
            Logger.Debug($"Skipping role {role.Id}.");
            return null;
        }

        // Security groups get group scope with the raw login name as the user.
        var aclItem = new AclItem
        {
            Role = credentialRole,
            Scope = "group",
            User = claimsUser.LoginName
        };
        return aclItem;
    }

    /// <summary>
    /// Create Acl based on RoleAssignments
    /// </summary>
    /// <param name="roleAssignments"></param>
    /// <param name="isGoogle"></param>
    /// <returns></returns>
    private List<AclItem> CreateAcl(List<SharePointRoleAssignment> roleAssignments, bool isGoogle)
    {
        // Null assignments yield an empty list, and so do the removal settings for Exchange Web
        // Services exports and for on-premise sources, before any assignment is read.
        if (roleAssignments == null)
        {
            return new List<AclItem>();
        }

        if (MigrationConfig.SharePointDocumentSharingType == DocumentEmailSharingType.Remove && MigrationConfig.IsExchangeWsExport())
        {
            return new List<AclItem>();
        }

        if (MigrationConfig.SharePointOnPremiseDocumentSharingType == DocumentEmailSharingType.Remove && MigrationConfig.IsSharePointOnPremise())
        {
            return new List<AclItem>();
        }

        // Process roleAssignments now
        AclItem aclItem;

        var userPermissions = new List<AclItem>();
        // Each role binding of each member yields at most one entry, so a user with two mapped
        // roles gets two entries, one per role text.
        foreach (var assignment in roleAssignments)
        {
            if (assignment == null || assignment.Member == null)
            {
                continue;
            }

            foreach (var roleDefinition in assignment.RoleDefinitionBindings)
            {
                // Null bindings, Guest roles and the role with Id 1073741825 are skipped.
                if (roleDefinition == null ||
                    roleDefinition.RoleTypeKind == SharePointRoleType.Guest ||
                    roleDefinition.Id == 1073741825)
                {
                    continue;
                }

                // Principal types other than user, SharePoint group and security group give no
                // entry.
                aclItem = null;
                // User Permission
                switch (assignment.Member.PrincipalType)
                {
                    case SharePointPrincipalType.User:
                        aclItem = CreateUserAcl(assignment.Member, roleDefinition, isGoogle);
                        break;
                    case SharePointPrincipalType.SharePointGroup:
                        aclItem = CreateGroupAcl(assignment.Member, roleDefinition, isGoogle);
                        break;
                    case SharePointPrincipalType.SecurityGroup:
                        aclItem = CreateClaimsUserAcl(assignment.Member, roleDefinition, isGoogle);
                        break;
                    default:
                        aclItem = null;
                        break;
                }

                if (aclItem != null)
                {
                    Logger.Trace($"** Acl to be added: {aclItem.User} - role: {aclItem.Role} - scope: {aclItem.Scope}.");
                    userPermissions.Add(aclItem);
                }
            }
        }

        return userPermissions;
    }

    /// <summary>
    /// Extract the Metadata out of a ListItem
    /// </summary>
    /// <param name="item">ListItem</param>
    /// <returns>Metadata collection</returns>
    private List<SharePointMetaData> GetMetaData(ListItem item)
    {
        // Only non-null field values are considered; Created, Modified and excluded names are
        // dropped before any conversion.
        var metaData = new List<SharePointMetaData>();
        SharePointMetaData data;

        if (item.FieldValues.Count > 0)
        {
            var values = from vp in item.FieldValues where vp.Value != null select vp;
            foreach (var onePair in values)
            {
                data = new SharePointMetaData();

                // The runtime type is kept so that person and lookup fields, single or array, are
                // recognized below.
                var type = onePair.Value.GetType();

                data.FieldStaticName = onePair.Key;
                data.FieldData = onePair.Value;
                data.FieldType = type;

                // Filter out Created, Modified and excluded fields
                if (ItemProperties.Created.Equals(onePair.Key) ||
                    ItemProperties.LastModifiedTime.Equals(onePair.Key) ||
                    _fieldsToExclude.Contains(onePair.Key))
                {
                    continue;
                }

                // Person values are resolved through UserNamesById and GroupNamesById; ids found
                // in neither are dropped, and the field entry is still kept when nothing resolves.
                if (type == typeof(FieldUserValue) || type == typeof(FieldUserValue[]))
                {
                    var userValue = new List<AclItem>();
                    if (onePair.Value.GetType().IsArray)
                    {
                        foreach (var oneUser in (Array)onePair.Value)
                        {
                            CreateUserValue(ref userValue, oneUser);
                        }
                    }
                    else
                    {
                        CreateUserValue(ref userValue, onePair.Value);
                    }

                    if (userValue.Count > 0)
                    {
                        data.UserGroupValues.AddRange(userValue);
                    }
                }
                else if (type == typeof(FieldLookupValue) || type == typeof(FieldLookupValue[]))
                {
                    // Lookup ids are translated through lookupNames and unknown ids are dropped,
                    // e.g. ids 3 and 7 with only 3 known give one value.
                    var lookUpValue = new List<string>();
                    if (onePair.Value.GetType().IsArray)
                    {
                        foreach (var onelook in (Array)onePair.Value)
                        {
                            if (onelook is FieldLookupValue oneFieldLookUp)
                            {
                                if (lookupNames.ContainsKey(oneFieldLookUp.LookupId))
                                {
                                    lookUpValue.Add(lookupNames[oneFieldLookUp.LookupId]);
                                }
                            }
                        }

                        data.LookUpValues.AddRange(lookUpValue.ToList());
                    }
                    else
                    {
                        if (onePair.Value is FieldLookupValue lookup)
                        {
                            if (lookupNames.ContainsKey(lookup.LookupId))
                            {
                                lookUpValue.Add(lookupNames[lookup.LookupId]);
                            }
                        }

                        data.LookUpValues.AddRange(lookUpValue.ToList());
                    }
                }

                // Every field not excluded is added, including fields of other types, whose raw
                // value and type stay in FieldData and FieldType.
                metaData.Add(data);
            }
        }
        return metaData;
    }

    /// <summary>
    /// Set Fields to exclude for team and onedrive apps
    /// </summary>
    private void SetFieldsToExclude()
    {
        // Exchange Web Services sources exclude five extra fields and SharePoint Online OneDrive
        // three; ServerRelativeURL is excluded on every platform.
        if (MigrationConfig.MigrationPlatform == MigrationPlatformExport.OneDriveExchangeWs)
        {
            _fieldsToExclude.Add(ItemProperties.UniqueId);
            _fieldsToExclude.Add(ItemProperties.Attachments);
            _fieldsToExclude.Add(ItemProperties.ModifiedBy);
            _fieldsToExclude.Add(ItemProperties.FileSize);
            _fieldsToExclude.Add(ItemProperties.Directory);
        }
        else if (MigrationConfig.MigrationPlatform == MigrationPlatformExport.OneDriveSharePointOnline)
        {
            _fieldsToExclude.Add(ItemProperties.UniqueId);
            _fieldsToExclude.Add(ItemProperties.Directory);
            _fieldsToExclude.Add(ItemProperties.Attachments);
        }
        _fieldsToExclude.Add(ItemProperties.ServerRelativeURL);
    }

    private void CreateUserValue(ref List<AclItem> userValue, object oneUser)
    {
        // User entries get an empty Role while group entries leave Role unset; userValue is passed
        // by ref but only appended to.
        if (oneUser is FieldUserValue fue)
        {
            if (UserNamesById.ContainsKey(fue.LookupId))
            {
                userValue.Add(new AclItem { User = UserNamesById[fue.LookupId], Scope = "user", Role = string.Empty });
            }
        }

        if (oneUser is FieldUserValue userValu)
        {
            if (GroupNamesById.ContainsKey(userValu.LookupId))
            {
                userValue.Add(new AclItem { User = GroupNamesById[userValu.LookupId], Scope = "group" });
            }
        }
    }

    /// <summary>
    /// Create a TeamSite based on a SharePoint List Item
    /// </summary>
    /// <param name="item">List Item</param>
    /// <param name="library">Role assignment.</param>
    /// <param name="objectDetails">Object sharing settings.</param>
    /// <returns></returns>
    private InternalSharePointItem CreateTeamSite(ListItem item, List<RoleAssignment> library, ObjectSharingSettings objectDetails)
    {
        // Maps a list item into a stored item; the platform decides where unique id, URL, size and
        // original location come from, and any exception is logged and rethrown.
        var newItem = new InternalSharePointItem(MigrationConfig, ImportName);
        try
        {
            if (MigrationConfig.MigrationPlatform == MigrationPlatformExport.TeamSitesSharePointOnPremise
                || MigrationConfig.MigrationPlatform == MigrationPlatformExport.TeamSitesSharePointOnline
                || MigrationConfig.MigrationPlatform == MigrationPlatformExport.OneDriveSharePointOnline)
            {
                Guid uniqueId;
                // SharePoint Online OneDrive takes the unique id from the item's field, which must
                // be present and parse as a Guid; team sites read it from the Folder or File
                // object.
                if (MigrationConfig.MigrationPlatform == MigrationPlatformExport.OneDriveSharePointOnline)
                {
                    if (item[ItemProperties.UniqueId] == null)
                        throw new NullReferenceException(ItemProperties.UniqueId);

                    uniqueId = new Guid(item[ItemProperties.UniqueId].ToString());
                }
                else
                {
                    uniqueId = item.FileSystemObjectType == FileSystemObjectType.Folder ? item.Folder.UniqueId : item.File.UniqueId;
                }
                newItem.UniqueId = uniqueId.ToString();
                newItem.SharePointMetaData = GetMetaData(item);

                newItem.IsFolder = item.FileSystemObjectType == FileSystemObjectType.Folder;
                newItem.ServerRelativeUrl = item.FileSystemObjectType == FileSystemObjectType.Folder ? item.Folder.ServerRelativeUrl : item.File.ServerRelativeUrl;
                // Title is the last segment of the URL split by Constants.Slash.
                newItem.Title = newItem.ServerRelativeUrl.Split(Constants.Slash).Last();
                // Both date casts throw if the field is missing or not a DateTime.
                newItem.LastModified = (DateTime)item[ItemProperties.LastModifiedTime];
                newItem.Created = (DateTime)item[ItemProperties.Created];
                newItem.FileSize = item.FileSystemObjectType == FileSystemObjectType.Folder ? 0 : item.File.Length;
                if (MigrationConfig.IsSharePointOnPremise())
                {
                    newItem.StreamType = DocumentLocationType.OneDriveOnPremise;
                }
                else
                {
                    newItem.StreamType = DocumentLocationType.OneDrive;
                }
                // On-premise team site files with a linking URL keep it as original location;
                // folders and other files use the server-relative URL field.
                if (MigrationConfig.MigrationPlatform == MigrationPlatformExport.TeamSitesSharePointOnPremise)
                {
                    if (item.FileSystemObjectType == FileSystemObjectType.Folder)
                    {
                        newItem.OriginalUriLocation = item[ItemProperties.ServerRelativeURL] as string;
                    }
                    else if (string.IsNullOrEmpty(item.File.LinkingUrl))
                    {
                        newItem.OriginalUriLocation = item[ItemProperties.ServerRelativeURL] as string;
                    }
                    else
                    {
                        newItem.OriginalUriLocation = item.File.LinkingUrl;
                    }
                }
                else
                {
                    newItem.OriginalUriLocation = item[ItemProperties.ServerRelativeURL] as string;
                }

                // This flag later decides in GetRoleAssignments whether the item keeps its own
                // permissions or inherits them.
                newItem.HasUniqueRoleAssignments = item.FileSystemObjectType == FileSystemObjectType.Folder ? item.Folder.ListItemAllFields.HasUniqueRoleAssignments : item.File.ListItemAllFields.HasUniqueRoleAssignments;
                newItem.SharePointRoleAssignment = OneDriveHelper.RoleAssignments(library);
            }
            else if (MigrationConfig.MigrationPlatform == MigrationPlatformExport.OneDriveExchangeWs)
            {
                // Exchange Web Services sources take the URL from the Directory field and the size
                // from the FileSize field.
                if (item[ItemProperties.UniqueId] == null)
                    throw new NullReferenceException(ItemProperties.UniqueId);

                var replace = (string)item[ItemProperties.Directory];
                var uniqueId = new Guid(item[ItemProperties.UniqueId].ToString());

                newItem.ServerRelativeUrl = replace;
                newItem.Title = replace.Split(Constants.Slash).Last();
                newItem.UniqueId = uniqueId.ToString();
                newItem.SharePointRoleAssignment = OneDriveHelper.RoleAssignments(library);
                newItem.SharePointMetaData = GetMetaData(item);

                newItem.IsFolder = item.FileSystemObjectType == FileSystemObjectType.Folder;
                newItem.LastModified = (DateTime)item[ItemProperties.LastModifiedTime];
                newItem.Created = (DateTime)item[ItemProperties.Created];
                newItem.FileSize = item.FileSystemObjectType == FileSystemObjectType.Folder ? 0 : Convert.ToInt64(item[ItemProperties.FileSize]);
                newItem.StreamType = DocumentLocationType.OneDriveOnPremise;
                newItem.OriginalUriLocation = item[ItemProperties.ServerRelativeURL] as string;
            }

            // Set for every platform after the branch values: stream location, library list, store
            // Id and hash.
            newItem.StreamLocation = item[ItemProperties.ServerRelativeURL] as string;
            newItem.LibraryIdTitle = _currentDocumentLibraries;
            // Id uses the same folder-path-plus-title form as PreProcessItems, so the saved item
            // can later be found as a parent.
            newItem.Id = ReplaceFolder(OneDriveHelper.GetFolderPathIncludingLibraryTitle(newItem.ServerRelativeUrl, _defaultViewPath, _currentDocumentLibraries.Last().Name, MigrationConfig, _emptyWithinPath), newItem.Title);

            newItem.Hash = item.GetHash(MigrationConfig, newItem);

            // Attach any object sharing details
            if (objectDetails != null)
            {
                newItem.ObjectSharingSettings = objectDetails;
            }

            newItem.FolderDepth = PathHelper.GetFolderDepth(newItem.ServerRelativeUrl);
            SaveInternalSharePointItem(newItem);
            return newItem;
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "SharePoint CreateTeamSite: " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Gets Role Assignments based on a folder path
    /// </summary>
    /// <param name="item">Sharepoint List Item</param>
    /// <returns>Role Assignments based on folder path</returns>
    private List<SharePointRoleAssignment> GetRoleAssignments(InternalSharePointItem item)
    {
        // Resolves permissions in order: library-root items use the library's assignments, items
        // without unique assignments inherit a stored parent folder's, items with unique ones keep
        // their own; otherwise a placeholder parent folder is created once and an empty list
        // returned.
        InternalSharePointItem newItem;
        string itemFolder;

        try
        {
            if (item == null)
            {
                throw new ArgumentNullException("Item is null.");
            }

            // Computed before any check, since both the library-root test and the parent lookup
            // use this folder path.
            itemFolder = OneDriveHelper.GetFolderPathIncludingLibraryTitle(item.ServerRelativeUrl, _defaultViewPath, _currentDocumentLibraries.Last().Name, MigrationConfig, _emptyWithinPath);

            // Exit if no more RoleAssignments to process
            if (string.IsNullOrEmpty(itemFolder) && !item.HasUniqueRoleAssignments)
            {
                // Last file/folder is not a special case - its useless to know the parent web's ListItem - we have to use the top most parent object (can deal with paths, too)
                item.SharePointRoleAssignment = _currentRoleAssignments;
                return item.SharePointRoleAssignment;
            }

            InternalSharePointItem folderItemInHash;
            if (!item.HasUniqueRoleAssignments && (folderItemInHash = GetInternalSharePointItem(itemFolder)) != null)
            {
                item.SharePointRoleAssignment = folderItemInHash.SharePointRoleAssignment;
                return item.SharePointRoleAssignment;
            }

            // Return current if it has unique role assignment
            if (item.HasUniqueRoleAssignments)
            {
                return item.SharePointRoleAssignment;
            }

            Logger.Debug(string.Format("Role Assignments for Item HasUniqueRoleAssignments:{0}", item.HasUniqueRoleAssignments)
                + " Folder:" + item.Folder
                + " Title:" + item.Title
                + " Location:" + itemFolder
                + " " + string.Format("Assignments?.Count:{0}", item.SharePointRoleAssignment != null ? item.SharePointRoleAssignment.Count : 0)
                + " library.Title:" + item.LibraryIdTitle.Last().Name);
            // Paths that end with none of OneDriveValidation.ReservedStringList throw here; the
            // catch below logs the error and an empty list is returned.
            if (!OneDriveValidation.ReservedStringList.Any(d => itemFolder.EndsWith(d)))
            {
                throw new Exception("I found an Assignments.F.T.N.");
            }

            // Outside Exchange Web Services imports the first segment is dropped, e.g. '/Docs/A/B'
            // becomes 'A/B', which then serves both as unique id and as the part appended to
            // _defaultViewPath.
            if (!_skippedPath.Contains(itemFolder))
            {
                // Special case for uncommon file locations - missing top most parent ("root") object
                var uri = !MigrationConfig.IsExchangeWsImport() ? string.Join("/", itemFolder.Trim('/').Split('/').Skip(1)) : itemFolder;
                var parent = OneDriveHelper.GetParentPath(itemFolder);

                newItem = new InternalSharePointItem(MigrationConfig, ImportName)
                {
                    ServerRelativeUrl = _defaultViewPath + "/" + uri,
                    AclItems = new List<AclItem>(),
                    Created = DateTimeUtility.EpochTime,
                    FileSize = 0,
                    Folder = parent,
                    LastModified = DateTimeUtility.EpochTime,
                    IsFolder = true,
                    LibraryIdTitle = item.LibraryIdTitle,
                    UniqueId = uri,
                    Title = itemFolder.Split('/').Last(),
                    OriginalUriLocation = string.Empty,
                    StreamLocation = string.Empty,
                    StreamType = DocumentLocationType.OneDrive,
                    SharePointMetaData = new List<SharePointMetaData>(),
                    Hash = string.Empty
                };
                newItem.FolderDepth = PathHelper.GetFolderDepth(newItem.ServerRelativeUrl);

                // Id is the parent path plus the last folder segment, the same form that
                // GetParentItem looks up.
                newItem.Id = ReplaceFolder(parent, itemFolder.Split('/').Last());
                SaveInternalSharePointItem(newItem);
                // The placeholder is saved and migrated before the path is recorded, so an
                // exception here leaves the path unrecorded and a later item tries again.
                MigrateItem(newItem, false);
                _skippedPath.Add(itemFolder);
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged, and the method falls through to the empty list below.
            Logger.Warn(ex, "GetRoleAssignments: item url {0},unique id {1}, Create acl entry error {2}", item.ServerRelativeUrl, item.UniqueId, ex.Message);
        }
        // Return an empty role assignment if is not added
        return new List<SharePointRoleAssignment>();
    }

    /// <summary>
    /// Replace the Parent Hash back to folder
    /// </summary>
    /// <param name="currentFolder">Folder path from RoleAssignments</param>
    /// <returns>Item representing Folder</returns>
    private InternalSharePointItem GetParentItem(string currentFolder)
    {
        // Cuts at the last '/' and trims Constants.Slash from both ends before the lookup, e.g.
        // 'Docs/A/b.txt' looks up 'Docs/A'; a path without '/' is looked up unchanged, and an
        // empty key returns null.
        var last = currentFolder.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase);
        if (last != -1)
        {
            currentFolder = currentFolder.Substring(0, last).TrimEnd(Constants.Slash);
            currentFolder = currentFolder.TrimStart(Constants.Slash);
        }

        var items = GetInternalSharePointItem(currentFolder);

        return items;
    }

    /// <summary>
    /// Replace Values in Folder for Reserved Characters
    /// </summary>
    /// <param name="path">Folder Path</param>
    /// <param name="value">Value</param>
    /// <returns>Replaced Path</returns>
    private string ReplaceFolder(string path, string value)
    {
        // Joins path and value with '/' only when value is non-empty, then trims leading
        // Constants.Slash characters, e.g. ('Docs/A', 'b.txt') gives 'Docs/A/b.txt' and ('Docs',
        // '') gives 'Docs'.
        if (!string.IsNullOrEmpty(value))
        {
            value = "/" + value;
        }
        else
        {
            value = string.Empty;
        }

        path += value;

        path = path.TrimStart(Constants.Slash);

        return path;
    }

    /// <summary>
    /// Loads an item by using it's Unique ID
    /// </summary>
    /// <param name="uniqueId">OneDrive UniqueId</param>
    /// <returns>InternalSharePointItem</returns>
    private InternalSharePointItem GetInternalSharePointItem(string uniqueId)
    {
        // Null or empty keys return null without touching the store; otherwise a fresh item is
        // filled by Load and returned only when Load reports success.
        if (!string.IsNullOrEmpty(uniqueId))
        {
            var internalItem = new InternalSharePointItem(MigrationConfig, ImportName);
            if (_dbAccess.Load(internalItem, uniqueId))
            {
                return internalItem;
            }
        }
        return null;
    }

    /// <summary>
    /// Saves a SharePoint Item for processing later.
    /// </summary>
    /// <param name="internalSharePointItem"></param>
    private void SaveInternalSharePointItem(InternalSharePointItem internalSharePointItem)
    {
        // Null items are ignored; saving is otherwise left to the item's own Save.
        if (internalSharePointItem != null)
        {
            internalSharePointItem.Save();
        }
    }

    /// <summary>
    /// Gets SharePoint ListItem Files and Folders to Process
    /// </summary>
    /// <param name="flatten">Flatten Directories</param>
    /// <param name="orderByProperty"></param>
    private IEnumerable<InternalSharePointItem> GetSkippedFilesAndFolders(bool flatten, List<string> orderByProperty)
    {
        // Filters on this import's name and on IsFolder equal to flatten, so the two calls from
        // ProcessStoredItems split folders from files.
        var query = new List<DbConstraint>
        {
            new DbConstraint
            {
                Name = ItemProperties.ImportName,
                Value = ImportName
            },
            new DbConstraint
            {
                Name = ItemProperties.IsFolder,
                Value = flatten
            }
        };

        Paging paging = null;
        // A null or empty sort list leaves paging null, so no sort columns are requested.
        if (orderByProperty != null && orderByProperty.Any())
        {
            paging = new Paging();
            foreach (var column in orderByProperty)
            {
                paging.SortColumns.Add(new SortColumn
                {
                    ColumnName = column,
                    SortDirection = SortDirection.Asc
                });
            }
        }

        // The results go back to ProcessStoredItems, which enumerates them once.
        var skippedFilesAndFolders = _dbAccess.GetObjectsDeferred<InternalSharePointItem>(query, paging, false, -1);

        return skippedFilesAndFolders;
    }
}

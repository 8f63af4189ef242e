/*
 * Runs the service's cleanup and maintenance tool actions: testing an IMAP source, importing a
 * source's users as migration items, clearing migration history and the per-domain caches, and
 * deleting archived projects or single configurations with their databases, statistics and
 * folders. The public request handlers return an ActionResult whose Status carries success and a
 * message, catching every exception themselves. The event handlers publish notifications instead
 * of returning anything. Archive deletion reuses ClearMigrationHistory, then removes
 * per-configuration data, project rows and, last, domain-wide data once no other project of the
 * customer uses that destination domain. File-system removal goes through a path guard that only
 * deletes strictly below a computed root.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using mireza.Common;
using mireza.Common.Database;
using mireza.Migration.Core;
using mireza.Migration.Imap;
using NLog;
using PoweredBy.Common.Notification;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Domain.Models.Scheduling;
using PoweredBy.MigrationService.Common;
using PoweredBy.MigrationService.Common.Dependencies;
using PoweredBy.ToolsService;

internal static class ProjectCleanup
{
    /// <summary>
    /// Shared by every method here and by the nested FolderDeleteContext, so all cleanup output
    /// lands under the default logger name.
    /// </summary>
    private static readonly Logger _dataCleanupLogger = LogManager.GetLogger(LoggerName.Default);

    /// <summary>
    /// Builds the multi-server configuration for the request and asks an ImapUserExporter to
    /// connect; on success Value holds the folder names TestConnection returns, on any failure
    /// Value stays null and Status carries the message.
    /// </summary>
    public static ActionResult<List<string>> TestImapConnection(IToolsDependencies deps, BaseToolsRequest request)
    {
        ActionResult<List<string>> result = new();
        try
        {
            _dataCleanupLogger.Info("TestImapConnection({ConfigurationId})", request.ConfigurationId);

            ImapUserExporter exporter = new(deps.ConfigurationHelper.GetMultiServerConfiguration(request.ConfigurationId, request.CustomerId, request.ApplicationName, false));

            List<string> folders = exporter.TestConnection();

            result.Status = new Status() { Success = true };
            result.Value = folders;

            _dataCleanupLogger.Info("TestImapConnection({ConfigurationId}) complete.", request.ConfigurationId);
        }
        catch (ImapExporterException ie)
        {
            // The message embeds the whole exception text, stack trace included, and that same
            // text is returned to the caller in Status.Message.
            string message = $"Failed to test imap connection. {ie}";
            _dataCleanupLogger.Error(message);
            result.Status = new Status() { Message = message, Success = false };

        }
        catch (Exception e)
        {
            string message = $"Failed to test imap connection. {e}";
            _dataCleanupLogger.Error(message);
            result.Status = new Status() { Message = message, Success = false };
        }

        return result;
    }

    /// <summary>
    /// Clears history for the project's configurations. A null or empty Ids list means all import
    /// names across every configuration of the project. When the project has no configuration,
    /// nothing happens and Status stays null.
    /// </summary>
    /// <summary>
    /// Reads the users of the configuration's source platform and stores them as the
    /// configuration's migration items (replacing the existing ones when the request says
    /// Overwrite). Value is the configuration id, which the caller uses to find its tracking entry.
    /// </summary>
    public static ActionResult<string> RunImportMigrationItems(IToolsDependencies deps, ImportMigrationItemsFromSourceRequest request, bool domainScanEnvironment, CancellationToken cancellationToken)
    {
        // Set before the try so the configuration id is returned on success, on cancellation and
        // on failure alike.
        ActionResult<string> result = new() { Value = request.ConfigurationId.ToString() };
        try
        {
            _dataCleanupLogger.Info("RunImportMigrationItems({ConfigurationId}, domain scan: {DomainScan})", request.ConfigurationId, domainScanEnvironment);

            Configuration configuration = deps.ConfigurationHelper.GetMultiServerConfiguration(request.ConfigurationId, request.CustomerId, request.ApplicationName, false);
            // GetUsers gets the token; the explicit check after it stops a cancelled request
            // before any item is mapped or written.
            List<UserConfiguration> users = deps.MigrationItemsProvider.GetUsers(configuration, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            List<MigrationItem> items = users.Select(user => deps.Mapper.Map<UserConfiguration, MigrationItem>(user)).ToList();
            // Writes every user as one migration item of this configuration, with
            // request.Overwrite passed through to the repository.
            deps.MigrationItemRepository.SetMigrationItemsForConfiguration(request.ConfigurationId, request.UserId, items, request.Overwrite);

            result.Status = new Status() { Success = true };
            _dataCleanupLogger.Info("RunImportMigrationItems({ConfigurationId}) imported {Count} items.", request.ConfigurationId, items.Count);
        }
        catch (OperationCanceledException)
        {
            result.Status = new Status() { Success = false, Message = "Import of migration items was cancelled." };
        }
        catch (Exception e)
        {
            string message = $"Failed to import migration items. {e}";
            _dataCleanupLogger.Error(message);
            result.Status = new Status() { Success = false, Message = message };
        }

        return result;
    }

    /// <summary>
    /// Builds the migration configuration from the first configuration entry of the project (its
    /// stored configuration with its id as the name) and clears history through it for the ids in
    /// request.Ids. A failed clear gives Status.Success false together with the clear result in
    /// Value. HandleArchivedProjectDeleted relies on both the null-Status case and the false case.
    /// </summary>
    public static ActionResult<DeleteMigrationHistoryResult> ClearMigrationHistory(IToolsDependencies deps, ClearHistoryRequest request)
    {
        ActionResult<DeleteMigrationHistoryResult> result = new();

        try
        {
            ConfigurationEntry? config = deps.ConfigurationRepository.GetConfigurationsByProjectId(request.ProjectId).FirstOrDefault();
            if (config != null)
            {
                _dataCleanupLogger.Info("Clearing History {ProjectId}", request.ProjectId);

                Configuration migrationConfiguration = deps.ConfigurationHelper.GetMultiServerConfiguration(config.Configuration, request.CustomerId, config.Id.ToString(), false);

                // Computed before request.Ids is replaced, so the flag handed to ClearMultiServer
                // still records that the caller asked for everything.
                bool clearAllHistory = request.Ids == null || request.Ids.Count == 0;
                if (clearAllHistory)
                {
                    // load all history ids
                    List<string> allIds = new();
                    // De-duplication happens per configuration only: configs with import names [a,
                    // b, a] and [b, c] give [a, b, b, c].
                    foreach (ConfigurationEntry dbConfig in deps.ConfigurationRepository.GetConfigurationsByProjectId(request.ProjectId))
                    {
                        IEnumerable<MigrationItem> configMigrations = deps.MigrationItemRepository.GetByConfigurationId(dbConfig.Id);
                        allIds.AddRange(configMigrations.Select(m => m.ImportName).Distinct());
                    }
                    // Overwrites the Ids on the caller's request object, so the caller sees the
                    // gathered list after the call.
                    request.Ids = allIds;
                }

                var clearResult = MigrationHistoryServerManager.ClearMultiServer(migrationConfiguration, request.Ids, clearAllHistory);
                result.Value = clearResult;

                // A partial failure is not an exception: it becomes Success false with a warning,
                // while Value still holds the ClearMultiServer result.
                if (!clearResult.CompletedSuccessFully)
                {
                    string statusMessage = $"One or more migrations could not remove history {request.ProjectId}. Try refreshing!";
                    _dataCleanupLogger.Warn(statusMessage);
                    result.Status = new Status() { Success = false, Message = statusMessage };
                }
                else
                {
                    _dataCleanupLogger.Info("Clearing History {ProjectId} complete.", request.ProjectId);
                    result.Status = new Status() { Success = true, Message = "This may take a while to be effective. Please try refreshing later!" };
                }
            }
        }
        catch (Exception e)
        {
            string message = $"Failed to clear migration history. {e}";
            _dataCleanupLogger.Error(message);
            result.Status = new Status() { Success = false, Message = message };
        }

        return result;
    }

    /// <summary>
    /// Looks up the project, resolves its destination domain and clears the Google Drive mappings
    /// stored for that domain. An empty domain counts as success with nothing cleared. A missing
    /// project fails inside GetDestDomain and comes back as Success false. The outcome is carried
    /// only in Status.
    /// </summary>
    public static ActionResult<bool> ClearGoogleDriveMappings(IToolsDependencies deps, DomainToolsRequest request)
    {
        ActionResult<bool> result = new();

        try
        {
            _dataCleanupLogger.Info("Clearing mapping cache for migration: {projectId}", request.ProjectId);
            var migration = deps.ProjectRepository.GetById(request.ProjectId);
            string domain = GetDestDomain(deps, migration);

            if (string.IsNullOrWhiteSpace(domain))
            {
                _dataCleanupLogger.Info("No destination domain found for project: {projectId}. Skipping mapping cache clear.", request.ProjectId);
                result.Status = new Status { Success = true, Message = "No destination domain found." };
                return result;
            }

            deps.GoogleCacheRepository.ClearDriveMappings(domain);
            _dataCleanupLogger.Info("Completed clearing mapping cache for migration: {projectId}", request.ProjectId);
            result.Status = new Status { Success = true, Message = "Clearing mapping cache finished!" };
        }
        catch (Exception e)
        {

            string message = $"Failed to clear mapping cache for migration: {e}";
            result.Status = new Status { Success = false, Message = message };
            _dataCleanupLogger.Error(message);

        }

        return result;
    }

    /// <summary>
    /// Same flow as ClearGoogleDriveMappings, but clears the vault mappings kept in the
    /// centralised-object cache for the destination domain.
    /// </summary>
    public static ActionResult<bool> ClearVaultMappings(IToolsDependencies deps, DomainToolsRequest request)
    {
        ActionResult<bool> result = new();

        try
        {
            _dataCleanupLogger.Info("Clearing centralised-object mapping cache for project {projectId}", request.ProjectId);

            var migration = deps.ProjectRepository.GetById(request.ProjectId);
            string domain = GetDestDomain(deps, migration);

            if (string.IsNullOrWhiteSpace(domain))
            {
                _dataCleanupLogger.Info("No destination domain found for project {projectId}. Skipping centralised-object mapping cache clear.", request.ProjectId);
                result.Status = new Status { Success = true, Message = "No destination domain found." };
                return result;
            }

            deps.CentralisedObjectCacheRepository.ClearVaultMappings(domain);
            _dataCleanupLogger.Info("Completed clearing centralised-object mapping cache for project {projectId}", request.ProjectId);
            result.Status = new Status { Success = true, Message = "Centralised-object mapping cache cleared." };
        }
        catch (Exception e)
        {
            string message = $"Failed to clear centralised-object mapping cache: {e}";
            result.Status = new Status { Success = false, Message = message };
            _dataCleanupLogger.Error(message);
        }

        return result;
    }

    /// <summary>
    /// Same flow as ClearGoogleDriveMappings, but clears the whole Google cache of the destination
    /// domain, not only its Drive mappings.
    /// </summary>
    public static ActionResult<bool> ClearGoogleCache(IToolsDependencies deps, DomainToolsRequest request)
    {
        ActionResult<bool> result = new();

        try
        {
            _dataCleanupLogger.Info("Clearing Google cache for project {projectId}", request.ProjectId);
            var project = deps.ProjectRepository.GetById(request.ProjectId);
            string domain = GetDestDomain(deps, project);

            if (string.IsNullOrWhiteSpace(domain))
            {
                _dataCleanupLogger.Info("No destination domain found for project {projectId}. Skipping Google cache clear.", request.ProjectId);
                result.Status = new Status { Success = true, Message = "No destination domain found." };
                return result;
            }


            deps.GoogleCacheRepository.ClearCache(domain);
            _dataCleanupLogger.Info("Completed clearing mapping cache successfully for project {projectId}", request.ProjectId);
            result.Status = new Status { Success = true, Message = "Mapping cache cleared." };
        }
        catch (Exception e)
        {
            string message = $"Failed to clear mapping cache : {e}";
            result.Status = new Status { Success = false, Message = message };
            _dataCleanupLogger.Error(message);
        }

        return result;
    }

    /// <summary>
    /// Same domain lookup and empty-domain short cut, then clears the Microsoft Graph cache stored
    /// for the destination domain.
    /// </summary>
    public static ActionResult<bool> ClearMicrosoftGraphCache(IToolsDependencies deps, DomainToolsRequest request)
    {
        ActionResult<bool> result = new();

        try
        {
            _dataCleanupLogger.Info("Clearing Microsoft cache for project {projectId}", request.ProjectId);
            var project = deps.ProjectRepository.GetById(request.ProjectId);
            string domain = GetDestDomain(deps, project);

            if (string.IsNullOrWhiteSpace(domain))
            {
                _dataCleanupLogger.Info("No destination domain found for project {projectId}. Skipping Microsoft cache clear.", request.ProjectId);
                result.Status = new Status { Success = true, Message = "No destination domain found." };
                return result;
            }

            deps.MicrosoftGraphCacheRepository.ClearCache(domain);
            _dataCleanupLogger.Info("Completed clearing Microsoft cache successfully for project {projectId}", request.ProjectId);
            result.Status = new Status { Success = true, Message = "Mapping cache cleared." };
        }
        catch (Exception e)
        {
            string message = $"Failed to clear Microsoft cache: {e}";
            result.Status = new Status { Success = false, Message = message };
            _dataCleanupLogger.Error(message);

        }

        return result;
    }

    /// <summary>
    /// Same domain lookup and empty-domain short cut, then clears the Dropbox cache stored for the
    /// destination domain.
    /// </summary>
    public static ActionResult<bool> ClearDropboxCache(IToolsDependencies deps, DomainToolsRequest request)
    {
        ActionResult<bool> result = new();

        try
        {
            _dataCleanupLogger.Info("Clearing Dropbox cache for project {projectId}", request.ProjectId);
            var project = deps.ProjectRepository.GetById(request.ProjectId);
            string domain = GetDestDomain(deps, project);

            if (string.IsNullOrWhiteSpace(domain))
            {
                _dataCleanupLogger.Info("No destination domain found for project {projectId}. Skipping Dropbox cache clear.", request.ProjectId);
                result.Status = new Status { Success = true, Message = "No destination domain found." };
                return result;
            }

            deps.DropboxCacheRepository.ClearCache(domain);
            _dataCleanupLogger.Info("Completed clearing Dropbox cache successfully for project {projectId}", request.ProjectId);
            result.Status = new Status { Success = true, Message = "Mapping cache cleared." };
        }
        catch (Exception e)
        {
            string message = $"Failed to clear Dropbox cache: {e}";
            result.Status = new Status { Success = false, Message = message };
            _dataCleanupLogger.Error(message);

        }

        return result;
    }

    /// <summary>
    /// Removes the stored auth data of one connection, keyed by its connection id, rather than
    /// anything keyed by domain.
    /// </summary>
    public static ActionResult<bool> ClearConnectionDropboxTokens(IToolsDependencies deps, ClearConnectionDropboxTokensRequest request)
    {
        ActionResult<bool> result = new();

        try
        {
            _dataCleanupLogger.Info("Clearing Dropbox tokens for connection {connectionId}", request.ConnectionId);

            deps.ConfigurationRepository.GetConfigsByConnectionId(request.ConnectionId, default(PlatformConnectionType));

            // The auth data repository is built per call from the current connection string and
            // this instance's id, so it deletes only entries held for this instance.
            var authDataRepo = deps.RepositoryFactory.BuildAuthDataRepository(deps.ConnectionFactory.ConnectionString, InstanceHelper.GetInstanceId());
            authDataRepo.Delete(request.ConnectionId);

            result.Status = new Status { Success = true, Message = "Mapping cache cleared." };
        }
        catch (Exception e)
        {
            string message = $"Failed to clear token cache: {e}";
            result.Status = new Status { Success = false, Message = message };
            _dataCleanupLogger.Error(message);

        }

        return result;
    }

    /// <summary>
    /// Same domain lookup and empty-domain short cut, then clears the Box cache stored for the
    /// destination domain.
    /// </summary>
    public static ActionResult<bool> ClearBoxCache(IToolsDependencies deps, DomainToolsRequest request)
    {
        ActionResult<bool> result = new();

        try
        {
            _dataCleanupLogger.Info("Clearing Box cache for project {projectId}", request.ProjectId);
            var project = deps.ProjectRepository.GetById(request.ProjectId);
            string domain = GetDestDomain(deps, project);

            if (string.IsNullOrWhiteSpace(domain))
            {
                _dataCleanupLogger.Info("No destination domain found for project {projectId}. Skipping Box cache clear.", request.ProjectId);
                result.Status = new Status { Success = true, Message = "No destination domain found." };
                return result;
            }

            deps.BoxCacheRepository.ClearCache(domain);
            _dataCleanupLogger.Info("Completed clearing Box cache successfully for project {projectId}", request.ProjectId);
            result.Status = new Status { Success = true, Message = "Mapping cache cleared." };
        }
        catch (Exception e)
        {
            string message = $"Failed to clear Box cache: {e}";
            result.Status = new Status { Success = false, Message = message };
            _dataCleanupLogger.Error(message);

        }

        return result;
    }

    private static void DeleteProjectData(IToolsDependencies deps, Guid customerId, Guid projectId)
    {
        string projectRootPath = deps.StorageLocationManager.GetCustomerRootFolder(customerId);
        string fixedRootPath = Path.Combine(projectRootPath, projectId.ToString());

        SafeDeleteFileSystemPath(fixedRootPath, entrySafetyRoot: projectRootPath);
    }

    /// <summary>
    /// Removes a destination domain's statistics database, SQL database and root folder. This
    /// happens only when no remaining project connection of the customer targets that domain, and
    /// it runs under the domain's database lock.
    /// </summary>
    private static void DeleteDomainData(IToolsDependencies deps, string domain, Guid customerId)
    {
        if (string.IsNullOrWhiteSpace(domain))
        {
            return;
        }

        MutexLocker.LockAndExecute(new Action(() =>
        {
            // Matching ignores case. HandleArchivedProjectDeleted deletes the project's own
            // connections before calling here, so they no longer count; a domain shared with
            // another project of the customer is kept.
            if (deps.ProjectConnectionRepository
                .GetProjectConnectionSummaries(customerId)
                .SelectMany(c => c.Connections)
                .Any(p => string.Equals(p.DestinationConnection?.Domain, domain, StringComparison.OrdinalIgnoreCase)))
            {
                _dataCleanupLogger.Debug("Skipping {Domain} as a project exists with this lock.", domain);
                return;
            }

            // Each delete has its own try, so a failure on one database is logged and the other
            // database and the folder are still removed.
            try
            {
                _dataCleanupLogger.Debug("Deleting domain statistics database for: {Domain}", domain);
                deps.DomainStatisticsSqlDbManager.DeleteDb(domain);
            }
            catch (Exception e)
            {
                _dataCleanupLogger.Warn(e, "Failed to delete domain statistics database {Domain}.", domain);
            }

            try
            {
                _dataCleanupLogger.Debug("Deleting domain Sql database for: {Domain}", domain);
                deps.DomainSqlDbManager.DeleteDb(domain);
            }
            catch (Exception e)
            {
                _dataCleanupLogger.Warn(e, "Failed to delete domain SQL database {Domain}.", domain);
            }

            DeleteDomainRootFolder(deps, domain);

        }), MutexLocker.GetDomainDbMutexName(domain));
    }

    /// <summary>
    /// Uses the parent of the domain root as the safety root, so the guard only allows deleting a
    /// folder that lies strictly inside its parent.
    /// </summary>
    private static void DeleteDomainRootFolder(IToolsDependencies deps, string domain)
    {
        string domainRootPath = deps.StorageLocationManager.GetDomainRootFolder(domain);
        // For a filesystem root GetDirectoryName returns null; the empty fallback then makes
        // GetFullPath throw inside SafeDeleteFileSystemPath, where it is logged and nothing is
        // deleted.
        string safetyRootPath = Path.GetDirectoryName(Path.GetFullPath(domainRootPath)) ?? string.Empty;

        SafeDeleteFileSystemPath(domainRootPath, entrySafetyRoot: safetyRootPath);
    }

    /// <summary>
    /// Deletes a directory tree only if it resolves strictly below the safety root, retrying the
    /// recursive delete. Every exception is caught and logged as a warning, so callers never see a
    /// delete failure from here.
    /// </summary>
    private static void SafeDeleteFileSystemPath(string targetPath, string entrySafetyRoot)
    {
        // Starts as the raw path so the catch can still log something if GetFullPath itself
        // throws.
        string normalizedTargetPath = targetPath;

        try
        {
            // GetFullPath resolves relative parts first: with root /data/cust, a target of
            // /data/cust/../etc becomes /data/etc and is refused below.
            normalizedTargetPath = Path.GetFullPath(targetPath);
            string normalizedSafetyRootPath = Path.GetFullPath(entrySafetyRoot);

            // Refuses an empty root, the root itself and anything outside it. The separator
            // appended to the root keeps a sibling from matching by prefix: /data/customer2/x does
            // not start with /data/cust/ and is skipped, while /data/cust/abc is deleted.
            if (string.IsNullOrEmpty(normalizedSafetyRootPath)
                || string.Equals(normalizedTargetPath, normalizedSafetyRootPath, StringComparison.OrdinalIgnoreCase)
                || !normalizedTargetPath.StartsWith(normalizedSafetyRootPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                _dataCleanupLogger.Warn("Skipping delete for unsafe path {Path}. It is outside the expected cleanup root or too close to the filesystem root.", normalizedTargetPath);
                return;
            }

            // A folder that is already gone is not an error and needs no retry.
            if (!Directory.Exists(normalizedTargetPath))
            {
                return;
            }

            FolderDeleteContext folderDelete = new() { FolderPath = normalizedTargetPath };
            new RetryExecuterBase(new RetryExecuterManualConfiguration(retryCount: 3, sleepTime: 500, maxSleep: 10000)).Execute(
                action: folderDelete.DeleteFolder,
                actionInfo: $"Deleting {folderDelete.FolderPath}"
            );
        }
        catch (Exception e)
        {
            _dataCleanupLogger.Warn(e, "Failed to delete filesystem path {Path}.", normalizedTargetPath);
        }
    }

    /// <summary>
    /// Recursive delete used for project folders; any failure is only logged, so archive deletion
    /// carries on to the configuration's database rows.
    /// </summary>
    private static void DeleteDirectory(string path)
    {
        try
        {
            Directory.Delete(path, true);
        }
        catch (Exception e)
        {
            _dataCleanupLogger.Warn(e, "Failed to delete directory {Path}.", path);
        }
    }

    /// <summary>
    /// Holds the folder path so the recursive delete can be handed to the retry executer as a
    /// parameterless delegate.
    /// </summary>
    private sealed class FolderDeleteContext
    {
        public string FolderPath = string.Empty;

        public void DeleteFolder()
        {
            _dataCleanupLogger.Debug("Deleting: {Path}", FolderPath);
            Directory.Delete(FolderPath, true);
        }
    }

    /// <summary>
    /// Deletes an archived project under the lock named for its project id. It clears its history,
    /// then for each configuration removes the database, statistics archives, statistics, project
    /// folder and configuration row. After that it deletes the project connections and the project,
    /// and finally the domain data. The user is notified, an ArchivedProjectDeletedEvent is
    /// published and mapped keys are purged. Any exception ends the work at the step reached and
    /// publishes an error notification instead.
    /// </summary>
    public static void HandleArchivedProjectDeleted(IToolsDependencies deps, DeleteArchivedProjectEvent deleteArchiveEvent)
    {
        // Declared outside the locked lambda so the catch blocks can choose their message; it
        // stays false when the failure comes before the project is read.
        bool incompleteConnections = false;

        try
        {
            MutexLocker.LockAndExecute(new Action(() =>
            {

                var project = deps.ProjectRepository.GetById(deleteArchiveEvent.ProjectId);
                // A missing project only raises a warning notification: nothing is deleted and no
                // deleted event is published.
                if (project == null)
                {
                    var notFoundNotification = deps.NotificationManager.CreateBuilder(customerId: deleteArchiveEvent.CustomerId, userId: deleteArchiveEvent.UserId, configurationId: null, projectId: null)
                 .Create(NotificationMessage.Create(LocalizableMessages.CleanupArchiveFailed), NotificationMessage.Create(LocalizableMessages.ProjectIdCleanupArchiveFailed, deleteArchiveEvent.ProjectId),
                 MetaType.Standard, NotificationLevel.Alert, NotificationType.Warning);

                    notFoundNotification.Publish();

                    return;
                }

                incompleteConnections = project.IncompleteConnections;

                // Read up front, before the connection rows it is looked up through are removed
                // further down; lowered so it matches the lower-case form used for domain work.
                string? domain = GetDestDomain(deps, project)?.ToLower();
                List<ConfigurationEntry> configs = deps.ConfigurationRepository
                    .GetConfigurationsByProjectId(deleteArchiveEvent.ProjectId, true).ToList();

                var req = new ClearHistoryRequest
                {
                    CustomerId = project.CustomerId,
                    ProjectId = deleteArchiveEvent.ProjectId
                };
                _dataCleanupLogger.Debug("Deleting: history {CustomerId} : {ProjectId}", req.CustomerId, req.ProjectId);

                // Clears history for every configuration of the project, since the request carries
                // no Ids. When the project has no configuration, Status stays null and deletion
                // continues.
                var clearHistoryRes = ClearMigrationHistory(deps, req);

                if (clearHistoryRes.Status != null && !clearHistoryRes.Status.Success)
                {
                    // A history clear reported as unsuccessful aborts the whole deletion before
                    // any database or row is removed.
                    throw new MigrationHistoryClearingException(clearHistoryRes.Status.Message);
                }

                if (configs.Any())
                {
                    configs.ForEach((config) =>
                    {
                        // ApplicationName and CustomerId are set on the deserialized configuration
                        // because the project folder path and the statistics clear below use them.
                        var parentConfig = ConfigurationUtils.DeserializeConfiguration(config.Configuration, config.Id, true);
                        parentConfig.ApplicationName = config.Id.ToString();

                        parentConfig.CustomerId = project.CustomerId;

                        var retryMutex = new RetryExecuterBase(new RetryExecuterManualConfiguration(retryCount: 10, sleepTime: 1000, maxSleep: 10000));

                        // The schema removal is retried, with the listed settings, under its own
                        // action name.
                        retryMutex.Execute(() =>
                        {
                            _dataCleanupLogger.Debug("RemovingDataBase: {ConfigurationId} : {Domain}", config.Id, project.Domain);
                            // Only PostgreSQL is handled by GetDbSchemaSaver; any other provider
                            // throws here.
                            GetDbSchemaSaver(deps.ConnectionFactory, config.Id, parentConfig.StorageContext).RemoveDatabase(true);
                        }, $"RemoveDatabase config {config.Id}", false, false);

                        //remove statistics archives
                        _dataCleanupLogger.Debug("Removing statistics archives: {ConfigurationId}", config.Id);

                        deps.ArchiveStatisticMigrationRepository.DeleteArchivesForConfiguration(config.Id);

                        _dataCleanupLogger.Debug("Removing statistics: {CustomerId} : {ProjectId} : {ConfigurationId}", parentConfig.CustomerId, deleteArchiveEvent.ProjectId, config.Id);

                        deps.StatisticsManager.Clear(parentConfig);

                        //remove root folder
                        string projectFolder = deps.StorageLocationManager.GetProjectRootFolder(project.CustomerId, parentConfig.ApplicationName);

                        if (Directory.Exists(projectFolder))
                        {
                            _dataCleanupLogger.Debug("Removing root folder: {projectFolder}", projectFolder);

                            DeleteDirectory(projectFolder);
                        }

                        _dataCleanupLogger.Debug("DeleteParentConfigurationWithAllRelatedData: {ConfigurationId}", config.Id);
                        // Removed last for this configuration, after its database, archives,
                        // statistics and folder.
                        deps.ConfigurationRepository.DeleteParentConfigurationWithAllRelatedData(config.Id, ConfigType.Configuration);
                    });
                }

                // The project's connections are deleted before the project row, and before
                // DeleteDomainData checks which connections still use the domain.
                List<ProjectConnectionEntry> projectConnections = deps.ProjectConnectionRepository.GetProjectConnectionsByProjectId(project.Id).ToList();
                if (projectConnections.Any())
                {
                    projectConnections.ForEach((connection) =>
                    {
                        deps.ProjectConnectionRepository.Delete(connection.Id);
                    });
                }

                _dataCleanupLogger.Debug("Deleting project {ProjectId}", deleteArchiveEvent.ProjectId);
                deps.ProjectRepository.Delete(deleteArchiveEvent.ProjectId);

                // Skipped when the project had no destination domain.
                if (!string.IsNullOrEmpty(domain))
                {
                    DeleteDomainData(deps, domain, deleteArchiveEvent.CustomerId);
                }

                INotification notification;
                // Both outcomes are published as Info notifications; incompleteConnections only
                // switches between the removed and the remove-failed texts, which include the
                // project's domain.
                if (incompleteConnections)
                {
                    notification = deps.NotificationManager.CreateBuilder(customerId: deleteArchiveEvent.CustomerId, userId: deleteArchiveEvent.UserId, configurationId: null, projectId: null)
                        .Create(NotificationMessage.Create(LocalizableMessages.ArchiveRemoveFailed),
                        NotificationMessage.Create(LocalizableMessages.ArchiveRemoveFailedMessage, project.Domain),
                        MetaType.Standard, NotificationLevel.Alert, NotificationType.Info);
                }
                else
                {
                    notification = deps.NotificationManager.CreateBuilder(customerId: deleteArchiveEvent.CustomerId, userId: deleteArchiveEvent.UserId, configurationId: null, projectId: null)
                        .Create(NotificationMessage.Create(LocalizableMessages.ArchiveRemoved),
                        NotificationMessage.Create(LocalizableMessages.ArchiveRemovedMessage, project.Domain),
                        MetaType.Standard, NotificationLevel.Alert, NotificationType.Info);
                }

                notification.Publish();
                deps.EventsPublisher.PublishArchivedProjectDeleted(new ArchivedProjectDeletedEvent { ProjectId = deleteArchiveEvent.ProjectId });

                // Purging mapped keys comes after the notification and the event, so a failure
                // here still lands in the catch blocks and publishes an error notification as
                // well.
                var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(retryCount: 10, sleepTime: 1000, maxSleep: 10000));
                retry.Execute(new Action(() =>
                {
                    _dataCleanupLogger.Debug("Delete archive - clearing mapped keys {ProjectId}", deleteArchiveEvent.ProjectId);
                    DbAccessFactory.PurgeMappedKeys();
                }), $"Delete archive - clearing mapped keys {deleteArchiveEvent.ProjectId}", false, false);

            }), MutexLocker.GetDeleteArchivedProjectMutexName(deleteArchiveEvent.ProjectId));
        }
        catch (IOException ioException)
        {
            _dataCleanupLogger.Error(ioException);
            INotification notification;

            if (incompleteConnections)
            {
                // Unlike the in-lock notifications, these failure notifications pass the project
                // id to the builder.
                notification = deps.NotificationManager.CreateBuilder(deleteArchiveEvent.CustomerId, deleteArchiveEvent.UserId, null, deleteArchiveEvent.ProjectId)
                .Create(NotificationMessage.Create(LocalizableMessages.CleanupArchiveFailed), NotificationMessage.Create(LocalizableMessages.ProjectIdCleanupArchiveFailed, deleteArchiveEvent.ProjectId),
                MetaType.Standard, NotificationLevel.Alert, NotificationType.Error);
            }
            else
            {
                notification = deps.NotificationManager.CreateBuilder(deleteArchiveEvent.CustomerId, deleteArchiveEvent.UserId, null, deleteArchiveEvent.ProjectId)
                .Create(NotificationMessage.Create(LocalizableMessages.CleanupArchiveFailed), NotificationMessage.Create(LocalizableMessages.ProjectIdCleanupArchiveLocked, deleteArchiveEvent.ProjectId),
                MetaType.Standard, NotificationLevel.Alert, NotificationType.Error);
            }

            notification.Publish();
        }
        catch (Exception exception)
        {
            // Also receives the MigrationHistoryClearingException thrown when the history clear
            // fails.
            _dataCleanupLogger.Error(exception);
            INotification notification;

            if (incompleteConnections)
            {
                notification = deps.NotificationManager.CreateBuilder(deleteArchiveEvent.CustomerId, deleteArchiveEvent.UserId, null, deleteArchiveEvent.ProjectId)
                .Create(NotificationMessage.Create(LocalizableMessages.CleanupArchiveFailed), NotificationMessage.Create(LocalizableMessages.ProjectIdCleanupArchiveFailed, deleteArchiveEvent.ProjectId),
                MetaType.Standard, NotificationLevel.Alert, NotificationType.Error);
            }
            else
            {
                notification = deps.NotificationManager.CreateBuilder(deleteArchiveEvent.CustomerId, deleteArchiveEvent.UserId, null, deleteArchiveEvent.ProjectId)
                .Create(NotificationMessage.Create(LocalizableMessages.CleanupArchiveFailed), NotificationMessage.Create(LocalizableMessages.DomainIdCleanupArchiveFailed, deleteArchiveEvent.ProjectId),
                MetaType.Standard, NotificationLevel.Alert, NotificationType.Error);
            }

            notification.Publish();
        }
    }

    /// <summary>
    /// Deletes one configuration: its migration items, all its history, its schema (with retries),
    /// its statistics archives and statistics, and finally its configuration row. A configuration
    /// that no longer exists is ignored without notice. Any failure logs and publishes one error
    /// notification; steps already done are not undone.
    /// </summary>
    public static void HandleConfigBatchDeleted(IToolsDependencies deps, DeleteConfigBatchEvent deleteConfig)
    {
        try
        {
            MutexLocker.LockAndExecute(new Action(() =>
            {
                var config = deps.ConfigurationRepository.GetById(deleteConfig.ConfigurationId);
                if (config == null)
                {
                    return;
                }

                _dataCleanupLogger.Info("DeleteConfigBatch {ConfigurationId}", deleteConfig.ConfigurationId);

                Configuration migrationConfiguration = deps.ConfigurationHelper.GetMultiServerConfiguration(deleteConfig.ConfigurationId, deleteConfig.CustomerId, deleteConfig.ConfigurationId.ToString(), false);
                // ApplicationName is parsed as a Guid, so a value that is not a Guid string throws
                // FormatException and ends in the error notification.
                deps.MigrationItemRepository.DeleteMigrationItems(new Guid(migrationConfiguration.ApplicationName), deleteConfig.UserId);

                _dataCleanupLogger.Debug("ClearMultiServer");
                // An empty id list with the clear-all flag set removes the whole history of this
                // configuration.
                MigrationHistoryServerManager.ClearMultiServer(migrationConfiguration, new List<string>(), true);

                _dataCleanupLogger.Debug("RemoveDatabase");
                var retryMutex = new RetryExecuterBase(new RetryExecuterManualConfiguration(retryCount: 10, sleepTime: 1000, maxSleep: 10000));

                retryMutex.Execute(() =>
                {
                    _dataCleanupLogger.Debug("RemovingDataBase: {ConfigurationId} : {Name}", config.Id, config.Name);
                    GetDbSchemaSaver(deps.ConnectionFactory, deleteConfig.ConfigurationId, migrationConfiguration.StorageContext).RemoveDatabase(true);
                }, $"RemoveDatabase config {deleteConfig.ConfigurationId}", false, false);

                _dataCleanupLogger.Debug("ArchiveStatisticMigrationRepository.DeleteArchivesForConfiguration");
                deps.ArchiveStatisticMigrationRepository.DeleteArchivesForConfiguration(deleteConfig.ConfigurationId);

                _dataCleanupLogger.Debug("Removing statistics: {CustomerId} : {ProjectId} : {ConfigurationId}", migrationConfiguration.CustomerId, deleteConfig.ProjectId, deleteConfig.ConfigurationId);
                deps.StatisticsManager.Clear(migrationConfiguration);

                _dataCleanupLogger.Debug("DeleteParentConfigurationWithAllRelatedData");
                deps.ConfigurationRepository.DeleteParentConfigurationWithAllRelatedData(deleteConfig.ConfigurationId, ConfigType.Configuration);

            }), MutexLocker.GetDeleteArchivedProjectMutexName(deleteConfig.ConfigurationId));
        }
        catch (Exception exception)
        {
            _dataCleanupLogger.Error(exception, "Failed to delete configuration {ConfigurationId}.", deleteConfig.ConfigurationId);
            deps.NotificationManager.CreateBuilder(customerId: deleteConfig.CustomerId, userId: deleteConfig.UserId, configurationId: null, projectId: null)
                .Create(NotificationMessage.Create(LocalizableMessages.ConfigBatchRemoveFailed), NotificationMessage.Create(LocalizableMessages.ConfigBatchRemoveFailedMessage),
                MetaType.Standard, NotificationLevel.Alert, NotificationType.Error)
                .Publish();
        }
    }

    /// <summary>
    /// Returns an empty string instead of null, so callers can test the result with
    /// IsNullOrWhiteSpace and call string methods on it.
    /// </summary>
    private static string GetDestDomain(IToolsDependencies deps, ProjectEntry migration)
    {
        string? destDomain = deps.ProjectConnectionRepository.GetProjectDomainFromDestConnection(migration.Id);

        return destDomain ?? string.Empty;
    }

    /// <summary>
    /// Picks the schema saver for the configured database provider, keyed by the configuration id
    /// as a string; every provider other than PgSql ends in NotSupportedException.
    /// </summary>
    private static IDbSchemaSaver GetDbSchemaSaver(IConnectionFactory connectionFactory, Guid applicationName, FolderContext storageContext)
    {
        if (connectionFactory.DatabaseProvider == DatabaseProvider.PgSql)
        {
            return new DbSchemaSaverPostgre<Npgsql.NpgsqlConnection, Npgsql.NpgsqlCommand>(connectionFactory.ConnectionString, applicationName.ToString(), storageContext);
        }

        throw new NotSupportedException("Only pgsql configs are supported");
    }
}

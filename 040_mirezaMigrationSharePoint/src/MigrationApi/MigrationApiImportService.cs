/*
 * Imports migrated documents and folders into a SharePoint Online document library by staging
 * content in Azure blob containers and describing each item in manifest entries that background
 * jobs submit and whose results come back through a message queue. Initialise builds the shared
 * components, InitialiseLibrary selects or switches the target library, FolderMap supplies the
 * folder set that ImportFolders turns into manifest entries, ImportFile handles one document at a
 * time, and PostImport drains the remaining jobs. State shared across these calls includes the
 * folder map, the current library id, the list item id counter, the set of processed folder
 * locations and the migration API configuration. Errors raised on background work are only seen
 * when ThrowIfAnyError polls the components, which happens before and during each unit of work.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading;
using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.DeploymentManifest;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using mireza.Migration.SharePoint.MigrationApi.Models;
using Microsoft.Azure.Storage.Blob;

namespace mireza.Migration.SharePoint.MigrationApi
{
    /// <summary>
    /// Fulfils the ISharePointOnlineService contract on top of SharePointOnlineServiceBase. The
    /// queue monitor, results processor, permission manager and user group manager are only created
    /// in InitialiseMigrationInfrastructure, so every import, wait or clear path needs Initialise
    /// (and, for library state, InitialiseLibrary) to have run first.
    /// </summary>
    public class MigrationApiImportService : SharePointOnlineServiceBase, ISharePointOnlineService
    {
        /// <summary>
        /// Receives the current site URL in Initialise and TestConnections, uploads each file and
        /// version blob, and is also handed to the results processor and the queue monitor.
        /// </summary>
        private readonly IAzureContainerQueueManager containerQueueManager;

        /// <summary>
        /// Hands out manifest containers, records a 200 or 500 status per original location, and
        /// collects one PackageWrapper per imported item in Containers; it is reset after the
        /// folder pass, on library switch and at completion.
        /// </summary>
        private readonly IMigrationApiManifestBuilder manifestBuilder;

        /// <summary>
        /// Re-initialised with the manifest builder and the queue monitor before each document or
        /// folder pass; WaitForPendingJobs polls its IsEmpty until all submitted jobs are gone.
        /// </summary>
        private readonly IMigrationApiJobManager jobManager;

        /// <summary>
        /// Not readonly because InitialiseMigrationInfrastructure builds a new monitor on each
        /// call, including the call at the end of every library switch.
        /// </summary>
        private IAzureMessageQueueMonitor messageQueueMonitor;

        /// <summary>
        /// Re-created together with the queue monitor; it depends on the permission manager and the
        /// job manager, and the monitor in turn is built around it.
        /// </summary>
        private IMigrationApiResultsProcessor resultsProcessor;

        /// <summary>
        /// Built over the user group manager, so it must be created after it; its cache is cleared
        /// when the library switches and when the import completes.
        /// </summary>
        private ISharePointPermissionManager permissionManager;

        /// <summary>
        /// Resolves creator and modifier identities to UserGroupDetailed records whose principal
        /// data is copied into manifest assignments; TryGetAddUserGroup leaves the out value null
        /// when no match is found.
        /// </summary>
        private ISharePointUserGroupManager userGroupManager;

        /// <summary>
        ///     Initializes a new instance of the <see cref="MigrationApiImportService" /> class.
        /// </summary>
        /// <param name="user">user configuration</param>
        /// <param name="sharePointAdminService">SharePoint management client</param>
        /// <param name="oneDriveConfig">OneDrive configuration document</param>
        /// <param name="oneDriveCsom">OneDrive Client side object model integration</param>
        /// <param name="oneDriveRest">OneDrive REST API</param>
        /// <param name="configurationResolver">provide global application configuration</param>
        /// <param name="graphServiceReader">Microsoft Graph data loader</param>
        /// <param name="documentLoader">loads Internal Document objects</param>
        /// <param name="userStatistics">provides storing user migration statistics</param>
        /// <param name="azureContainerQueueManager">Provisions and access Azure containers and queues</param>
        /// <param name="manifestBuilder">builds Migration API manifests</param>
        /// <param name="migrationApiJobManager">manages Migration API jobs</param>
        /// <param name="unifiedGroupMicrosoftTeamUrl">Optional Microsoft Team for unified group sites site</param>
        /// <exception cref="ArgumentNullException">azureContainerQueueManager is null</exception>
        /// <exception cref="ArgumentNullException">manifestBuilder is null</exception>
        /// <exception cref="ArgumentNullException">migrationApiJobManager is null</exception>
        public MigrationApiImportService(
            UserConfiguration user,
            ISharePointAdminService sharePointAdminService,
            IOneDriveConfig oneDriveConfig,
            IOneDriveCsom oneDriveCsom,
            IOneDriveRest oneDriveRest,
            IConfigurationResolver configurationResolver,
            IGraphServiceReader graphServiceReader,
            IDbAccess documentLoader,
            IUserStatistics userStatistics,
            IAzureContainerQueueManager azureContainerQueueManager,
            IMigrationApiManifestBuilder manifestBuilder,
            IMigrationApiJobManager migrationApiJobManager,
            string unifiedGroupMicrosoftTeamUrl = null) : base(
            user,
            sharePointAdminService,
            oneDriveConfig,
            oneDriveCsom,
            oneDriveRest,
            configurationResolver,
            documentLoader,
            userStatistics,
            graphServiceReader,
            unifiedGroupMicrosoftTeamUrl)
        {
            // Only these three dependencies are checked here; the remaining ones go to the base
            // constructor as given.
            ThrowIf.Argument.IsNull(azureContainerQueueManager, nameof(azureContainerQueueManager));
            ThrowIf.Argument.IsNull(manifestBuilder, nameof(manifestBuilder));
            ThrowIf.Argument.IsNull(migrationApiJobManager, nameof(migrationApiJobManager));
            this.containerQueueManager = azureContainerQueueManager;
            this.manifestBuilder = manifestBuilder;
            this.jobManager = migrationApiJobManager;
        }

        /// <summary>
        ///     The logger.
        /// </summary>
        private static readonly NLog.Logger m_logger = NLog.LogManager.GetLogger("MigrationApiImportService");

        #region ISharePointOnlineService Member

        /// <summary>
        /// Adds a field definition to the site list whose SourceListId matches fieldId, through the
        /// library manager; when no list matches, nothing happens and no error is raised.
        /// </summary>
        public void ProcessSiteMetadata(InternalSharePointListField internalSharePointListField, string fieldId)
        {
            ThrowIf.Argument.IsNull(internalSharePointListField, nameof(internalSharePointListField));
            ThrowIf.Argument.IsEmpty(fieldId, nameof(fieldId));
            // If several site lists share the same SourceListId, only the first one enumerated
            // receives the field.
            var siteMetadataList = SiteLists.Values.FirstOrDefault(list => list.SourceListId == fieldId);
            if (siteMetadataList != null)
                this._sharePointLibraryManager.CheckCreateCustomField(
                    siteMetadataList.Id,
                    internalSharePointListField);
        }

        /// <summary>
        ///     Folder Url and Inernal document hash map.
        /// </summary>
        /// <param name="folderMap"></param>
        public void FolderMap(Dictionary<string, InternalDocument> folderMap)
        {
            // Stores the caller's dictionary itself, not a copy, and binds the path manager to
            // whichever library id is current at this moment, so ImportFolderMap later clears that
            // same dictionary.
            SetFolderMap(folderMap);
        }

        /// <summary>
        /// Overload without a stream getter: ImportDocument falls back to streaming the document's
        /// FileBytes from memory, isBatch is false, and failures are reported and then rethrown.
        /// </summary>
        public void ImportFile(
            InternalDocument document,
            List<UploadedDocument> uploadedDocuments)
        {
            // List-level ACL entries are appended onto the caller's document, so importing the
            // same document object twice appends them twice.
            if (this._listAclItems != null) document.AclList.AddRange(this._listAclItems);
            ImportDocument(document, uploadedDocuments, null, false, true);
        }

        /// <summary>
        ///     Inserts a request that flushes a migration batch required by the Provisioning API target service.
        ///     this is equivalent to to BatchComplete.
        /// </summary>
        public bool CloseBatch()
        {
            // Returns whatever the manifest builder reports from CloseContainer.
            return this.manifestBuilder.CloseContainer();
        }

        /// <summary>
        /// Passes the stream getter and batch flag through, but always calls ImportDocument with
        /// throwException false, so ordinary failures are reported through ProcessResult and
        /// swallowed; only FailMigrationException still escapes.
        /// </summary>
        public void ImportFile(
            InternalDocument document,
            List<UploadedDocument> uploadedDocuments,
            DisposableStreamGetter streamGetter,
            GetRefreshedSourceFileHash refreshFileHash,
            bool isBatch,
            bool throwException = false)
        {
            if (this._listAclItems != null) document.AclList.AddRange(this._listAclItems);
            ImportDocument(document, uploadedDocuments, streamGetter, isBatch, false);
        }

        /// <summary>
        /// As we can't have hybrid Azure containers and Blob we have to chunk all folders in individual one and upload them in one batch.
        /// </summary>
        public void ImportFolders()
        {
            // Runs the full folder pass over the current folder map, waits for all jobs and then
            // empties the map and the processed-folder set.
            ImportFolderMap();
        }

        /// <summary>
        ///     Initialises the specified is sites migration.
        /// </summary>
        /// <param name="isSitesMigration">if set to <c>true</c> [is sites migration].</param>
        /// <param name="isGoogleSharedDrive">if set to <c>true</c> this migration source is Google Shared Drive</param>
        public void Initialise(bool isSitesMigration, bool isGoogleSharedDrive)
        {
            // The base initialisation runs first; the site URL handed to the queue manager is then
            // read from _migrationApiConfiguration, and the infrastructure call builds the
            // components every later import method uses.
            base.Initialise(isSitesMigration);
            this.containerQueueManager.SetCurrentSite(this._migrationApiConfiguration.SiteUrl);
            InitialiseMigrationInfrastructure();
        }

        /// <summary>
        ///     Sets up the library.
        /// </summary>
        /// <param name="libraryIdTitle">
        ///     The library id title.
        /// </param>
        /// <param name="isGoogleSharedDrive">
        ///     if set to <c>true</c> this migration source is Google Shared Drive.
        /// </param>
        public void InitialiseLibrary(SharePointDocumentLibrary libraryIdTitle, bool isGoogleSharedDrive)
        {
            // The Google Shared Drive flag plays no part in switching; only the library
            // description is used.
            SwitchLibrary(libraryIdTitle);
        }

        /// <summary>
        ///     Waits for pending jobs and clears cached state.
        /// </summary>
        public void PostImport()
        {
            // Blocks until the job queue is drained, then resets the manifest and clears the
            // permission, user group and manifest caches.
            CompleteImport();
        }

        /// <summary>
        /// Exercises the Azure side end to end: the site URL returned by the base checks selects
        /// the site, then a queue is created, containers are refreshed and the containers are
        /// deleted; any exception from these steps propagates to the caller.
        /// </summary>
        public void TestConnections()
        {
            var siteUrl = BaseTestConnections();
            this.containerQueueManager.SetCurrentSite(siteUrl);
            this.containerQueueManager.CreateCloudQueue();
            this.containerQueueManager.CreateRefreshContainers();
            this.containerQueueManager.DeleteContainers();
        }

        #endregion

        /// <summary>
        /// Builds the cache record for one folder: identifiers, path and hash come from the
        /// manifest arguments, the ACL comes from the path-map entry, and names, title and
        /// description come from document, which the folder pass passes as either the matching
        /// sorted folder or the root folder. IsNewItem is true only when no existing record was
        /// found.
        /// </summary>
        protected virtual InternalSharePointItemImport GetFolderInternalSharePointItemImport(
            ManifestArguments folderArgs,
            KeyValuePair<string, InternalDocument> pathAndInternalDocument,
            InternalSharePointItemImport existingItem,
            InternalDocument document)
        {
            var newInternalItemImport = new InternalSharePointItemImport(
                this.ConfigurationResolver.Configuration,
                this.UserConfiguration.ImportName)
                                            {
                                                Id = folderArgs.Id,
                                                ListItemUniqueId = folderArgs.ListItemUniqueId,
                                                DocumentOriginalLocation = folderArgs.OriginalLocation,
                                                Hash = folderArgs.SourceFileHash,
                                                Path = folderArgs.Path,
                                                ParentId = folderArgs.ParentFolderId,
                                                Depth = PathHelper.GetFolderDepth(folderArgs.Path),
                                                Size = folderArgs.FileSize,
                                                IsOriginalLocation = true,
                                                AclList = pathAndInternalDocument.Value.AclList,
                                                ListUniqueId = this._documentListUniqueId,
                                                ListItemId = folderArgs.ListItemId,
                                                IsNewItem = existingItem == null,

                                                // Data quality bits
                                                DocumentOriginalUriLocation = document.OriginalUriLocation,
                                                Name = document.FileName,
                                                IncrementItemStats = document.IncrementItemStats,
                                                Description = document.Description,
                                                Title = document.Title
                                            };
            return newInternalItemImport;
        }

        /// <summary>
        /// Collapses assignments into distinct role definitions for the manifest: an assignment
        /// whose RoleId is not a key of RoleDefinitions.Roles is skipped, and a RoleId already
        /// taken is not added again. For RoleIds A, A, B where B is not in the table, the result
        /// holds one role, A. An empty input gives an empty array, not null.
        /// </summary>
        private static DeploymentRoles GetManifestPermissions(List<DeploymentAssignmentExtended> deploymentAssignments)
        {
            var roles = new List<DeploymentRole>();

            foreach (var deploymentAssignment in deploymentAssignments)
            {
                if (RoleDefinitions.Roles.ContainsKey(deploymentAssignment.RoleId)
                    && roles.All(role => role.RoleId != deploymentAssignment.RoleId))
                    roles.Add(RoleDefinitions.Roles[deploymentAssignment.RoleId]);
            }

            return new DeploymentRoles
                       {
                           Role = roles.ToArray()
                       };
        }

        /// <summary>
        /// Turns the permission manager's view of an item into manifest assignments, one per pair
        /// of ACL entry and role definition. All three outputs are null when no permissions are
        /// resolved or when the item inherits from a parent document library; otherwise the lists
        /// are non-null and may be empty.
        /// </summary>
        private void ResolveDeploymentAssignments(
            InternalDocument document,
            string currentPath,
            out DeploymentRoles deploymentRoles,
            out List<DeploymentAssignmentExtended> deploymentAssignments,
            out List<DeploymentAssignmentExtended> deploymentAssignementsParent)
        {
            // The two false flags differ from the patching call in ImportDocument, which passes
            // true for both.
            var permissions = permissionManager.ResolvePermissions(document, _documentListUniqueId, currentPath, false, false, _listAclItems);

            if (permissions == null)
            {
                deploymentAssignments = null;
                deploymentRoles = null;
                deploymentAssignementsParent = null;
                return;
            }

            // Parent assignments are marked ShowInSharedWithMe false and the item's own
            // assignments true, which is the only difference between the two loops below.
            deploymentAssignments = new List<DeploymentAssignmentExtended>();
            deploymentAssignementsParent = new List<DeploymentAssignmentExtended>();

            foreach (var sharePointAclItem in permissions.AclItemsParent)
                foreach (var roleDefinationId in sharePointAclItem.RoleDef)
                    deploymentAssignementsParent.Add(
                        new DeploymentAssignmentExtended
                            {
                                PrincipalId = sharePointAclItem.UserGroupDetailed.PrincipalId,
                                RoleId = ((int)roleDefinationId).ToString(),
                                Email = sharePointAclItem.UserGroupDetailed.Email,
                                DisplayName = sharePointAclItem.UserGroupDetailed.DisplayName,
                                UniqueId = sharePointAclItem.UserGroupDetailed.UniqueId,
                                Scope = sharePointAclItem.UserGroupDetailed.Scope,
                                Login = sharePointAclItem.UserGroupDetailed.Login,
                                ShowInSharedWithMe = false
                            });

            foreach (var sharePointAclItem in permissions.AclItems)
                foreach (var roleDefinationId in sharePointAclItem.RoleDef)
                    deploymentAssignments.Add(
                        new DeploymentAssignmentExtended
                        {
                            PrincipalId = sharePointAclItem.UserGroupDetailed.PrincipalId,
                            RoleId = ((int)roleDefinationId).ToString(),
                            Email = sharePointAclItem.UserGroupDetailed.Email,
                            DisplayName = sharePointAclItem.UserGroupDetailed.DisplayName,
                            UniqueId = sharePointAclItem.UserGroupDetailed.UniqueId,
                            Scope = sharePointAclItem.UserGroupDetailed.Scope,
                            Login = sharePointAclItem.UserGroupDetailed.Login,
                            ShowInSharedWithMe = true
                        });

            // The lists built above are discarded here: an item inheriting straight from its
            // library gets no explicit assignments at all.
            if (permissions.IsParentDocumentLibrrary && permissions.IsInherited)
            {
                deploymentAssignments = null;
                deploymentRoles = null;
                deploymentAssignementsParent = null;
                return;
            }

            // Parent assignments are merged into the item's own list when the item has its own ACL
            // and either sits under "Shared Documents" or also has a non-empty parent ACL.
            // Example: 2 own and 3 parent assignments give a list of 5. With no own ACL entries,
            // the own list stays empty even if the parent has entries.
            if (document.ParentFolders.Contains("Shared Documents") && permissions.AclItems.Any())
            {
                // special scenario, this is a file below document librray, and have unique acl on parent
                deploymentAssignments.AddRange(deploymentAssignementsParent);
            }
            else if (permissions.AclItems.Any() && permissions.AclItemsParent.Any())
            {
                // this is a unique file w/ unique parent
                deploymentAssignments.AddRange(deploymentAssignementsParent);
            }

            // Roles are derived after the merge, so roles that only appear on parent assignments
            // are included too.
            deploymentRoles = GetManifestPermissions(deploymentAssignments);
        }

        /// <summary>
        /// Surfaces failures recorded by background work. The components are polled in a fixed
        /// order and the first one holding an error throws; the results processor and queue monitor
        /// must already exist, so this cannot be called before InitialiseMigrationInfrastructure.
        /// </summary>
        private void ThrowIfAnyError()
        {
            this.jobManager.ThrowIfError();
            this.manifestBuilder.ThrowIfError();
            this.resultsProcessor.ThrowIfError();
            this.messageQueueMonitor.ThrowIfError();
        }

        /// <summary>
        /// Drains all outstanding work: the manifest builder and the job manager are closed with
        /// ThrowIfAnyError as their callback, the job queue is polled until empty, and only then
        /// are results processing closed and queue monitoring cancelled. A final error check runs
        /// after monitoring stops.
        /// </summary>
        private void WaitForPendingJobs()
        {
            this.manifestBuilder.Close(this.ThrowIfAnyError);
            this.jobManager.Close(this.ThrowIfAnyError);

            // Saved so that the per-poll "remaining" messages do not permanently replace the
            // status text shown before the wait.
            var currentStatus = this.UserStatistics.Status;
            while (true)
            {
                int messageCount;
                if (this.jobManager.IsEmpty(out messageCount))
                    break;
                // Each poll reports the remaining count and rethrows any background failure, so a
                // failing job stops the wait instead of leaving it polling indefinitely.
                m_logger.Trace("# Migration Jobs `{0}` remaining", messageCount);
                this.UserStatistics.UpdateStatus($"{messageCount} remaining", MigrationState.InProgress);
                this.ThrowIfAnyError();
                // Joining the current thread with a timeout simply blocks it for the full
                // interval, so the queue is probed at most once every 10 seconds.
                Thread.CurrentThread.Join(10000); // Wait for 10 sec before probing again...
            }

            this.UserStatistics.UpdateStatus(currentStatus, MigrationState.InProgress);

            // The results processor is closed only after the job queue is empty, so results of the
            // last jobs can still be handled before the queue monitor is cancelled.
            this.resultsProcessor.Close(this.ThrowIfAnyError);
            this.messageQueueMonitor.CancelMonitorMigrationQueue();
            this.ThrowIfAnyError();
        }

        /// <summary>
        /// Returns the pair in the order modifiedBy then createdBy, which callers deconstruct in
        /// that same order. An empty value is replaced by an address built from the import name,
        /// domain and team-site flag; any value, generated or not, that is not a valid email, or
        /// that contains "/" on a team site, becomes the admin user name.
        /// </summary>
        private (string modifiedBy, string createdBy) ResolveCreatedModifiedBy(InternalDocument document)
        {
            var createdBy = document.CreatedBy;
            var modifiedBy = document.LastModifiedBy;

            if (string.IsNullOrEmpty(createdBy))
                createdBy = AsUserEmailHelper.ImportExportAsEmailAddress(
                    this.UserConfiguration.ImportName,
                    this.ConfigurationResolver.Domain,
                    this._oneDriveConfig.IsTeamSite);

            if (string.IsNullOrEmpty(modifiedBy))
                modifiedBy = AsUserEmailHelper.ImportExportAsEmailAddress(
                    this.UserConfiguration.ImportName,
                    this.ConfigurationResolver.Domain,
                    this._oneDriveConfig.IsTeamSite);

            // && binds tighter than ||, so this reads as: not a valid email, or (team site and
            // contains a slash).
            if (!createdBy.IsValidEmail() || this._oneDriveConfig.IsTeamSite && createdBy.Contains("/"))
                createdBy = this.ConfigurationResolver.AdminUserName;

            if (!modifiedBy.IsValidEmail() || this._oneDriveConfig.IsTeamSite && modifiedBy.Contains("/"))
                modifiedBy = this.ConfigurationResolver.AdminUserName;

            return (modifiedBy, createdBy);
        }

        private void SetFolderMap(Dictionary<string, InternalDocument> folderMap)
        {
            this._folderMap = folderMap;
            // The path manager keeps working against this map and library id until SwitchLibrary
            // clears and re-initialises it.
            this._sharePointPathManager.Initialise(this._folderMap, this._documentListUniqueId);
        }

        /// <summary>
        /// Builds the cache record for an imported file from its manifest arguments; unlike the
        /// folder record, IsNewItem is always true here. Manifest versions other than the
        /// document's own label each become a FileVersionImport whose Id is the list item unique
        /// id, ";#", and the version label.
        /// </summary>
        private InternalSharePointItemImport CreateFileItemImport(InternalDocument document, ManifestArguments manifestArguments)
        {
            var importedOriginalDocument = document;
            var importedInternalSpItem = new InternalSharePointItemImport(
                this.ConfigurationResolver.Configuration,
                this.UserConfiguration.ImportName)
                                       {
                                           Id = manifestArguments.Id,
                                           ListItemUniqueId = manifestArguments.ListItemUniqueId,
                                           DocumentOriginalLocation = manifestArguments.OriginalLocation,
                                           Hash = manifestArguments.SourceFileHash,
                                           Path = manifestArguments.Path,
                                           ParentId = manifestArguments.ParentFolderId,
                                           Depth = PathHelper.GetFolderDepth(manifestArguments.Path),
                                           Size = manifestArguments.FileSize,
                                           IsOriginalLocation = true,
                                           ListUniqueId = this._documentListUniqueId,
                                           AclList = importedOriginalDocument.AclList,
                                           ListItemId = manifestArguments.ListItemId,
                                           IsNewItem = true,

                                           // Data quality bits
                                           DocumentOriginalUriLocation = importedOriginalDocument.OriginalUriLocation,
                                           Name = importedOriginalDocument.FileName,
                                           Title = importedOriginalDocument.Title,
                                           IncrementItemStats = importedOriginalDocument.IncrementItemStats,
                                           Description = importedOriginalDocument.Description,
                                       };

            var newVersions = manifestArguments.Versions;
            if (newVersions is null || !newVersions.Any()) return importedInternalSpItem;
            // AddVersions puts the current version into Versions as well, so this filter is what
            // keeps it out of the version records. Example: unique id "abc", manifest versions 1.0
            // and 2.0, document at 2.0: one record with Id "abc;#1.0".
            foreach (var sharePointVersion in manifestArguments.Versions.Where(version => !version.Version.Equals(importedOriginalDocument.Version.VersionLabel)))
            {
                importedInternalSpItem.Versions.Add(new FileVersionImport
                                                        {
                                                            Id = $"{manifestArguments.ListItemUniqueId};#{sharePointVersion.Version}",
                                                            Size = sharePointVersion.FileSize
                                                        });
            }

            return importedInternalSpItem;
        }

        /// <summary>
        /// Builds the manifest entry for a file: users are resolved and looked up, the existing
        /// record's ids are reused when one exists, and permissions are resolved for the item's
        /// path. For an empty FolderPath and file "x.docx", permissions are resolved for "/x.docx"
        /// while the manifest Path is "x.docx".
        /// </summary>
        private ManifestArguments CreateFileManifestArguments(InternalDocument document, InternalSharePointItemImport itemDataAccess, SharePointPathManagerFileOutput pathManagerFileOutput, string manifestId)
        {
            var (modifiedBy, createdBy) = ResolveCreatedModifiedBy(document);

            // A failed lookup leaves author or modifier null, and the manifest then carries null
            // Author or ModifiedBy.
            userGroupManager.TryGetAddUserGroup(createdBy, null, out UserGroupDetailed author, false);
            userGroupManager.TryGetAddUserGroup(modifiedBy, null, out UserGroupDetailed userGroupModifiedBy, false);

            // itemDataAccess is null for a first-time import, so a fresh GUID is used; on a forced
            // re-migration the existing unique id is kept.
            var listItemUniqueId = itemDataAccess?.ListItemUniqueId ?? Guid.NewGuid().ToString();
            ResolveDeploymentAssignments(
                document,
                $"{(!string.IsNullOrEmpty(pathManagerFileOutput.FolderPath) ? pathManagerFileOutput.FolderPath.EnsureStartsWithSlash() : string.Empty)}/{pathManagerFileOutput.FileName}",
                out var deploymentRoles,
                out var deploymentAssignments,
                out var deploymentAssignementsParent);

            // Manifest Path has no forced leading slash, unlike the path given to permission
            // resolution above.
            var manifestArguments = new ManifestArguments
                                        {
                                            Id = manifestId,
                                            ListItemUniqueId = listItemUniqueId,
                                            Path = $"{pathManagerFileOutput.FolderPath}{(!string.IsNullOrEmpty(pathManagerFileOutput.FolderPath) ? "/" : string.Empty)}{pathManagerFileOutput.FileName}",
                                            TimeCreated = document.Created,
                                            TimeLastModified = document.LastModified,
                                            Author = author != null
                                                         ? new DeploymentAssignmentExtended
                                                               {
                                                                   PrincipalId = author.PrincipalId,
                                                                   Email = author.Email,
                                                                   DisplayName = author.DisplayName,
                                                                   UniqueId = author.UniqueId,
                                                                   Scope = author.Scope,
                                                                   Login = author.Login
                                                               }
                                                         : null,
                                            ModifiedBy = userGroupModifiedBy != null
                                                             ? new DeploymentAssignmentExtended
                                                                   {
                                                                       PrincipalId = userGroupModifiedBy.PrincipalId,
                                                                       Email = userGroupModifiedBy.Email,
                                                                       DisplayName = userGroupModifiedBy.DisplayName,
                                                                       UniqueId = userGroupModifiedBy.UniqueId,
                                                                       Scope = userGroupModifiedBy.Scope,
                                                                       Login = userGroupModifiedBy.Login
                                                                   }
                                                             : null,
                                            ParentFolderId = pathManagerFileOutput.ParentFolderUniqueId.Equals("/")
                                                                 ? this._migrationApiConfiguration.RootFolderId.ToString()
                                                                 : pathManagerFileOutput.ParentFolderUniqueId,
                                            DeploymentAssignments = deploymentAssignments,
                                            ParentDeploymentAssignments = deploymentAssignementsParent,
                                            OriginalLocation = document.OriginalLocation,
                                            SourceFileHash = document.Hash,
                                            SpObjectType = SPObjectType.SPFile,
                                            AzureId = manifestId,
                                            DeploymentRoles = deploymentRoles,
                                            ListItemId = itemDataAccess?.ListItemId ?? Interlocked.Increment(ref this._currentListItemId),
                                            Description = SharePointOnlineValidation.ValidDescription(document.Description),
                                            Title = GetItemTitle(document.Title, pathManagerFileOutput.FileName),
                                            Name = pathManagerFileOutput.FileName,
                                            Metadata = BuildMetadata(document),
                                            Version = document.Version.VersionLabel,
                                            FileSize = document.FileSize,
                                            InitializationVector = document.InitializationVector,
                                            CheckInComment = document.CheckInComment
                                        };

            return manifestArguments;
        }

        /// <summary>
        /// Builds the manifest entry for a folder path. The path is split into segments; an empty
        /// result throws SharePointImporterException. For "A/B/C" the parent path is "A/B" and the
        /// name is "C"; the parent's id is looked up in the item cache by that path, and a miss
        /// falls back to RootFolderId.
        /// </summary>
        private ManifestArguments CreateFolderManifestArguments(string folderName, KeyValuePair<string, InternalDocument> pathAndInternalDocument, InternalSharePointItemImport internalSharePointItemImport)
        {
            UserGroupDetailed author = null, modifiedBy = null;
            var parts = PathHelper.GetPathSegments(folderName);
            if (!parts.Any())
                throw new SharePointImporterException("Invalid folder path");
            // For a single-segment path such as "A" the parent path is empty, so the folder
            // resolves to the root unless the cache has an entry for the empty path.
            var parentFolder = string.Join("/", parts.Take(parts.Length - 1));
            var newName = parts.Last();

            var parentFolderDataAccess = InternalSharePointItemImportHelper.GetByPath(
                    this.ConfigurationResolver.Configuration,
                    this.UserConfiguration.ImportName,
                    this._documentListUniqueId,
                    parentFolder)
                ?.Id;

            // Folder authorship comes from the path-map document, through the same fallback rules
            // as files.
            var (modifiedByUser, createdBy) = ResolveCreatedModifiedBy(pathAndInternalDocument.Value);

            userGroupManager.TryGetAddUserGroup(createdBy, null, out author, false);
            userGroupManager.TryGetAddUserGroup(modifiedByUser, null, out modifiedBy, false);

            ResolveDeploymentAssignments(
                pathAndInternalDocument.Value,
                folderName,
                out var deploymentRoles,
                out var deploymentAssignments,
                out var deploymentAssignementsParent);

            var manifestArguments = new ManifestArguments
                                        {
                                            Id = internalSharePointItemImport?.Id ?? Guid.NewGuid().ToString(),
                                            ListItemUniqueId =
                                                                                    !string.IsNullOrEmpty(internalSharePointItemImport?.ListItemUniqueId)
                                                                                        ? internalSharePointItemImport.ListItemUniqueId
                                                                                        : Guid.NewGuid().ToString(),
                                            Path = folderName,
                                            TimeCreated = pathAndInternalDocument.Value.Created,
                                            TimeLastModified = pathAndInternalDocument.Value.LastModified,
                                            Name = newName,
                                            Author = author != null
                                                         ? new DeploymentAssignmentExtended
                                                               {
                                                                   PrincipalId = author.PrincipalId,
                                                                   Email = author.Email,
                                                                   DisplayName = author.DisplayName,
                                                                   UniqueId = author.UniqueId,
                                                                   Scope = author.Scope,
                                                                   Login = author.Login
                                                               }
                                                         : null,
                                            ModifiedBy = modifiedBy != null
                                                             ? new DeploymentAssignmentExtended
                                                                   {
                                                                       PrincipalId = modifiedBy.PrincipalId,
                                                                       Email = modifiedBy.Email,
                                                                       DisplayName = modifiedBy.DisplayName,
                                                                       UniqueId = modifiedBy.UniqueId,
                                                                       Scope = modifiedBy.Scope,
                                                                       Login = modifiedBy.Login
                                                                   }
                                                             : null,
                                            DeploymentAssignments = deploymentAssignments,
                                            ParentDeploymentAssignments = deploymentAssignementsParent,
                                            OriginalLocation = pathAndInternalDocument.Value.OriginalLocation,
                                            SourceFileHash = pathAndInternalDocument.Value.Hash,
                                            SpObjectType = SPObjectType.SPFolder,
                                            ParentFolderId = parentFolderDataAccess ?? this._migrationApiConfiguration.RootFolderId.ToString(),
                                            DeploymentRoles = deploymentRoles,
                                            ListItemId = internalSharePointItemImport?.ListItemId ?? Interlocked.Increment(ref this._currentListItemId),
                                            IsFolder = true,
                                            Description = SharePointOnlineValidation.ValidDescription(pathAndInternalDocument.Value.Description),
                                            Title = GetItemTitle(pathAndInternalDocument.Value.Title ?? string.Empty, newName),
                                            Metadata = BuildMetadata(pathAndInternalDocument.Value)
                                        };
            return manifestArguments;
        }

        /// <summary>
        /// Slack migrations use the item's title and every other platform uses its name; either
        /// value is stripped of characters invalid in XML and then XML-escaped, so "a&amp;b.txt"
        /// becomes "a&amp;amp;b.txt".
        /// </summary>
        private string GetItemTitle(string title, string name)
        {
            if (this.ConfigurationResolver.Configuration.MigrationPlatform == MigrationPlatformExport.Slack)
                return SecurityElement.Escape(StringUtil.RemoveInvalidXmlChars(title));
            return SecurityElement.Escape(StringUtil.RemoveInvalidXmlChars(name));
        }

        /// <summary>
        /// Keeps only metadata keys that the library manager knows as fields and normalises
        /// DateTime fields; document.Metadata must be a Dictionary&lt;string, object&gt; at run
        /// time for the cast to succeed.
        /// </summary>
        private Dictionary<string, object> BuildMetadata(InternalDocument document)
        {
            var spMetadata = new Dictionary<string, object>();
            foreach (var kv in (Dictionary<string, object>)document.Metadata)
            {
                // Keys unknown to the target library are dropped instead of being sent as
                // metadata.
                if (!this._sharePointLibraryManager.FieldNameType.ContainsKey(kv.Key)) continue;
                var fieldType = this._sharePointLibraryManager.FieldNameType[kv.Key] ?? string.Empty;

                if (!spMetadata.ContainsKey(kv.Key)) spMetadata.Add(kv.Key, kv.Value);

                // Fixes value to expected format.
                if (fieldType.Equals("DateTime"))
                {
                    var value = spMetadata[kv.Key];
                    // Values that parse as a date are rewritten in the round-trip "O" format; null
                    // or unparseable values are left as given.
                    if (
                        value != null
                        && DateTime.TryParse(value.ToString(), out var parsedDt))
                        spMetadata[kv.Key] = parsedDt.ToString("O");
                }
            }

            // OneNote notebook folders receive this fixed content type id unless the metadata
            // already sets one.
            if (document.IsFolder && document.IsOneNoteNotebook
                                  && !spMetadata.ContainsKey("ContentTypeId"))
                spMetadata.Add("ContentTypeId", "0x0120D520");
            return spMetadata;
        }

        /// <summary>
        /// Imports one document: validates it, routes email attachments separately, skips items
        /// already migrated unless the path manager forces migration, and otherwise uploads the
        /// content and its versions to a manifest container and records the item. Failures other
        /// than FailMigrationException are recorded as 500, logged and reported per version; they
        /// are rethrown only when throwException is true.
        /// </summary>
        private void ImportDocument(InternalDocument document, List<UploadedDocument> uploadedDocuments, DisposableStreamGetter streamGetter, bool isBatch, bool throwException)
        {
            InternalSharePointItemImport internalSharePointItem = null;
            SharePointPathManagerFileOutput pathManagerFileOutput;
            ManifestArguments manifestArguments;
            IProvisionedMigrationContainersInfo containerPair;
            // With no stream getter (the two-argument ImportFile), the document's own bytes are uploaded.
            streamGetter = streamGetter ?? (_ => new SourceStream((d, from, to) => new System.IO.MemoryStream(d.FileBytes)));
            try
            {
                // The lock is released in the inner finally, so it is held for validation, upload
                // and cache updates but not while failures are reported.
                var globalLock = this.LockManager.AquireLock(document, null, this.ConfigurationResolver.Configuration.MigrationPlatform);
                try
                {
                    // An invalid file is reported as a 500 result with the validation message and
                    // returns without throwing or recording anything in the manifest.
                    if (!SharePointOnlineValidation.IsValidFile(document, this.ConfigurationResolver.Configuration, out var invalidEx))
                    {
                        ProcessResult(
                            document.Id,
                            invalidEx,
                            document.FileSize,
                            (int)HttpStatusCode.InternalServerError,
                            document.Hash,
                            document.FailedItemRetry,
                            $"Filename: {document.FileName}");
                        return;
                    }

                    // Team channel archive attachments take the email path and ProcessAttachment,
                    // bypassing the manifest and blob upload entirely.
                    if (this.IsEmailAttachmentTeamChannelArchive(document))
                    {
                        var attachmentPathManagerOutput = this._sharePointPathManager.GetEmailPath(document);
                        this.ProcessAttachment(document, uploadedDocuments, attachmentPathManagerOutput, this.userGroupManager);
                        return;
                    }

                    pathManagerFileOutput = this._sharePointPathManager.GetFilePath(document, this.UserConfiguration);

                    // Checking before any new work stops further uploads as soon as a background
                    // component has failed.
                    ThrowIfAnyError();

                    // These initialisations run for every document; the fourth argument to
                    // jobManager.Initialise is false here and true in the folder pass.
                    this.messageQueueMonitor.Initialise(AzureMessageQueueMonitor.ImportRootQueueName, false);
                    this.manifestBuilder.Initialise(this.jobManager);
                    this.jobManager.Initialise(
                        this.manifestBuilder,
                        this.messageQueueMonitor,
                        this._migrationApiConfiguration,
                        false,
                        this.UserConfiguration.ExportObjectType,
                        this.UserConfiguration.ImportName);
                    this.resultsProcessor.Initialise(this._migrationApiConfiguration.ListUrl);

                    // An item already recorded at this original location is not uploaded again
                    // unless ForceMigration is set; in that forced case internalSharePointItem
                    // stays filled and its ids are reused below.
                    if (this._sharePointPathManager.TryGetFolderFileByOriginalLocation(document, out internalSharePointItem) && !pathManagerFileOutput.ForceMigration)
                    {
                        // With permission patching on, the cached record takes the document's
                        // current ACL, permissions are re-resolved for the item's path and
                        // patched, and sharing link parameters are applied; the existing Id must
                        // be a GUID string for new Guid to succeed.
                        if (this.ConfigurationResolver.Configuration.SharePointPatchPermissions)
                        {
                            internalSharePointItem.AclList = document.AclList;
                            internalSharePointItem.SetConfiguration(this.ConfigurationResolver.Configuration);
                            InternalSharePointItemImportHelper.AddUpdateCache(internalSharePointItem);
                            var path = $"{(!string.IsNullOrEmpty(pathManagerFileOutput.FolderPath) ? pathManagerFileOutput.FolderPath.EnsureStartsWithSlash() : string.Empty)}/{pathManagerFileOutput.FileName}";
                            var spSharewithEntities = this.permissionManager.ResolvePermissions(
                                document,
                                this._documentListUniqueId,
                                path,
                                true,
                                true,
                                _listAclItems);
                            if (spSharewithEntities != null)
                            {
                                this.permissionManager.PatchPermission(spSharewithEntities, document, path);
                            }

                            this.permissionManager.ApplySharingLinkParameters(
                                document.AclList,
                                new Guid(internalSharePointItem.Id),
                                internalSharePointItem.ListUniqueId,
                                document.Id);
                        }

                        // Reported as Migrated with size 0 and status 201 because no content was
                        // transferred.
                        this.ProcessResult(
                            document.Id,
                            "Migrated",
                            0,
                            (int)HttpStatusCode.Created,
                            document.Hash,
                            document.FailedItemRetry,
                            MigrationApiResultsProcessor.ExtraResultTemplate(false, internalSharePointItem.Path, internalSharePointItem.Id, internalSharePointItem.ListItemId));

                        var versions = this.FindDocumentVersions(document.OriginalLocation);
                        if (versions == null) return;

                        // Process #Versions. Sometimes there are no versions.
                        if (!versions.Any()) return;

                        // Each stored version at this location is reported as migrated under an id
                        // made of its original location, version and import name joined by ";#".
                        foreach (var version in versions)
                        {
                            // view only response
                            ProcessResult(
                                $"{version.Value.OriginalLocation};#{version.Value.Version.Version};#{this.UserConfiguration.ImportName}",
                                "Migrated",
                                0,
                                (int)HttpStatusCode.Created,
                                document.Hash,
                                document.FailedItemRetry,
                                MigrationApiResultsProcessor.ExtraResultTemplate(false, internalSharePointItem.Path, internalSharePointItem.Id, internalSharePointItem.ListItemId));
                        }

                        return;
                    }

                    // Reusing the existing id on a forced re-migration keeps the blob name and
                    // manifest id the same as for the earlier import.
                    var newInternalItemId = internalSharePointItem?.Id ?? Guid.NewGuid().ToString();
                    containerPair = this.manifestBuilder.GetCreateManifestContainer(document.IsFolder, document.FileSize, document.OriginalLocation, isBatch);
                    manifestArguments = CreateFileManifestArguments(document, internalSharePointItem, pathManagerFileOutput, newInternalItemId);
                    try
                    {
                        // The main blob is named after the item id and encrypted with the
                        // container's key; version blobs added by AddVersions use other names in
                        // the same container.
                        this.containerQueueManager.UploadFile(
                            containerPair.DataContainer.GetBlockBlobReference(newInternalItemId),
                            streamGetter,
                            containerPair.EncryptionKey,
                            document);
                        if (PlatformHelper.ShouldMigrateVersions(this.ConfigurationResolver.Configuration))
                        {
                            AddVersions(document, streamGetter, containerPair, manifestArguments, pathManagerFileOutput);
                        }

                        // Status 200 is recorded only after the main blob and any version blobs
                        // uploaded without error.
                        this.manifestBuilder.RecordItem(manifestArguments.OriginalLocation, 200);
                    }
                    catch (Exception)
                    {
                        // Recorded here and rethrown; the outer catch then records 500 again and
                        // reports the failure.
                        this.manifestBuilder.RecordItem(document.OriginalLocation, 500);
                        throw;
                    }
                    finally
                    {
                        // The finally also runs after a failed upload, so the cache record and the
                        // package wrapper are added even then, after the 500 was recorded.
                        var internalSharePointItemImport = CreateFileItemImport(document, manifestArguments);
                        internalSharePointItemImport.FailedItemRetry = document.FailedItemRetry;
                        InternalSharePointItemImportHelper.AddUpdateCache(internalSharePointItemImport);
                        this.manifestBuilder.Containers.Add(new PackageWrapper
                                                                  {
                                                                      ManifestArguments = manifestArguments,
                                                                      Container = containerPair
                                                                  });
                        if (m_logger.IsTraceEnabled)
                        {
                            m_logger.Trace(
                                "Processing complete for {0} `{1}' in folder `{2}' in container `{3}'",
                                document.Id,
                                manifestArguments.AzureId,
                                manifestArguments.ListItemUniqueId,
                                containerPair.ContainerId);
                        }
                    }
                }
                finally
                {
                    globalLock?.Dispose();
                }
            }
            catch (FailMigrationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                this.manifestBuilder.RecordItem(document.OriginalLocation, 500);
                m_logger.Warn(ex, "Document import failed with exception `{0}'.", ex.Message);
                ReportImportFailure(document, ex);
                // Only the two-argument ImportFile passes true, so only that path sees the
                // exception after it has been reported.
                if (throwException) throw;
            }
        }

        /// <summary>
        /// Reports a failed import against every stored version sharing the document's original
        /// location. With no versions, only the document gets the exception message. If a
        /// SharePointVersionException names a stored version, that version gets the message and the
        /// others and the document get a generic version status; otherwise the document gets the
        /// message and every version the generic status.
        /// </summary>
        private void ReportImportFailure(InternalDocument document, Exception ex)
        {
            // Since originalLocation remains same throughout all the migration batches and all the versions.
            // so, get versions and failed versions which are not processed via this method must be also marked as failed. 
            var versions = this.FindDocumentVersions(document.OriginalLocation);

            // FindDocumentVersions returns an empty dictionary rather than null, so calling Any
            // here is valid.
            if (versions.Any() == false)
            {
                this.ProcessResult(
                    document.Id,
                    ex.GetBaseException().Message,
                    document.FileSize,
                    (int)HttpStatusCode.InternalServerError,
                    null,
                    document.FailedItemRetry,
                    $"Filename: {document.FileName}");
            }
            else
            {
                var sxx = ex as SharePointVersionException;

                // Example: versions v1, v2, v3 where v2's upload threw: v2 gets the exception
                // text, while v1, v3 and the document get "Version: " plus v2's label and the
                // generic error text.
                if (sxx != null && versions.TryGetValue(sxx.DocumentId, out var internalDocument))
                {
                    this.ProcessResult(
                        internalDocument.Id,
                        ex.GetBaseException().Message,
                        internalDocument.FileSize,
                        (int)HttpStatusCode.InternalServerError,
                        null,
                        null,
                        $"Filename: {internalDocument.FileName}");

                    var itemStatus = $"Version: {internalDocument.Version?.VersionLabel}, " + "Error during the processing version of document";
                    foreach (var failedVersion in versions.Where(xx => xx.Key != sxx.DocumentId))
                        this.ProcessResult(
                            failedVersion.Value.Id,
                            itemStatus,
                            failedVersion.Value.FileSize,
                            (int)HttpStatusCode.InternalServerError,
                            null,
                            null,
                            $"Filename: {failedVersion.Value.FileName}");

                    this.ProcessResult(
                        document.Id,
                        itemStatus,
                        document.FileSize,
                        (int)HttpStatusCode.InternalServerError,
                        null,
                        internalDocument.FailedItemRetry,
                        $"Filename: {document.FileName}");
                }
                else
                {
                    this.ProcessResult(
                        document.Id,
                        ex.GetBaseException().Message,
                        document.FileSize,
                        (int)HttpStatusCode.InternalServerError,
                        null,
                        document.FailedItemRetry,
                        $"Filename: {document.FileName}");

                    var itemStatus = $"Version: {document.Version.VersionLabel}, " +
                                     "Error during the processing version of document";
                    foreach (var version in versions)
                        this.ProcessResult(
                            version.Value.Id,
                            itemStatus,
                            version.Value.FileSize,
                            (int)HttpStatusCode.InternalServerError,
                            null,
                            null,
                            $"Filename: {version.Value.FileName}");
                }
            }
        }

        /// <summary>
        /// Adds the version history to a file's manifest entry. It returns without changes when
        /// there are no stored versions or the current label does not parse as System.Version. The
        /// current version is added first, reusing the main blob; each stored version with a
        /// parseable label is uploaded as its own blob. All entries are then appended in ascending
        /// version order.
        /// </summary>
        private void AddVersions(InternalDocument document, DisposableStreamGetter streamGetter, IProvisionedMigrationContainersInfo containers, ManifestArguments manifestArguments, SharePointPathManagerFileOutput pathManagerFileOutput)
        {
            // Check if this has versions to import.
            UserGroupDetailed author = null, modifiedBy = null;
            var versions = this.FindDocumentVersions(document.OriginalLocation);
            if (versions == null) return;

            if (versions.Any() == false) return;

            // System.Version needs at least two numeric parts, so "1.0" parses while "1" does not.
            if (!Version.TryParse(manifestArguments.Version, out var _)) return;
            var mawl = new List<ManifestArgumentsVersion>();
            try
            {
                mawl.Add(
                    new ManifestArgumentsVersion
                        {
                            Id = manifestArguments.Id,
                            ListItemUniqueId = manifestArguments.ListItemUniqueId,
                            Path = manifestArguments.Path,
                            TimeCreated = document.Created,
                            TimeLastModified = document.LastModified,
                            Author = manifestArguments.Author,
                            ModifiedBy = manifestArguments.ModifiedBy,
                            ParentFolderId = pathManagerFileOutput.ParentFolderUniqueId.Equals("/")
                                                 ? this._migrationApiConfiguration.RootFolderId.ToString()
                                                 : pathManagerFileOutput.ParentFolderUniqueId,
                            AzureId = manifestArguments.AzureId,
                            ListItemId = manifestArguments.ListItemId,
                            Name = pathManagerFileOutput.FileName,
                            Version = manifestArguments.Version,
                            CheckInComment = manifestArguments.CheckInComment,
                            FileSize = manifestArguments.FileSize,
                            InitializationVector = manifestArguments.InitializationVector
                        });
            }
            catch (Exception ex)
            {
                // Wrapping with the document's own id lets ReportImportFailure pick out the
                // failing entry.
                throw new SharePointVersionException(document.Id, $"Error processing version {document.Version?.VersionLabel}", ex);
            }

            // Versions with labels System.Version cannot parse are skipped, which is what allows
            // Version.Parse in the final sort to run without failing.
            foreach (var sortedVersion in versions.Where(version => Version.TryParse(version.Value.Version.VersionLabel, out _)))
                try
                {
                    var (versionModifiedBy, versionCreatedBy) = ResolveCreatedModifiedBy(sortedVersion.Value);
                    // author and modifiedBy are reassigned on every iteration by the out
                    // parameters, so a failed lookup leaves null rather than the previous
                    // version's user.
                    this.userGroupManager.TryGetAddUserGroup(versionCreatedBy, null, out author, false);
                    this.userGroupManager.TryGetAddUserGroup(versionModifiedBy, null, out modifiedBy, false);

                    // Version blobs are named by applying StringUtil.SHA1 to the version's id, and
                    // AzureId below carries the same value, so each manifest entry points at the
                    // blob just uploaded.
                    var containerItemId = StringUtil.SHA1(sortedVersion.Value.Id);
                    this.containerQueueManager.UploadFile(
                        containers.DataContainer.GetBlockBlobReference(containerItemId),
                        streamGetter,
                        containers.EncryptionKey,
                        sortedVersion.Value);

                    mawl.Add(
                        new ManifestArgumentsVersion
                            {
                                Id = manifestArguments.Id,
                                ListItemUniqueId = manifestArguments.ListItemUniqueId,
                                Path = manifestArguments.Path,
                                TimeCreated = sortedVersion.Value.Created,
                                TimeLastModified = sortedVersion.Value.LastModified,

                                Author = author != null
                                             ? new DeploymentAssignmentExtended
                                                   {
                                                       PrincipalId = author.PrincipalId,
                                                       Email = author.Email,
                                                       DisplayName = author.DisplayName,
                                                       UniqueId = author.UniqueId,
                                                       Scope = author.Scope,
                                                       Login = author.Login
                                                   }
                                             : null,
                                ModifiedBy = modifiedBy != null
                                                 ? new DeploymentAssignmentExtended
                                                       {
                                                           PrincipalId = modifiedBy.PrincipalId,
                                                           Email = modifiedBy.Email,
                                                           DisplayName = modifiedBy.DisplayName,
                                                           UniqueId = modifiedBy.UniqueId,
                                                           Scope = modifiedBy.Scope,
                                                           Login = modifiedBy.Login
                                                       }
                                                 : null,
                                ParentFolderId = pathManagerFileOutput.ParentFolderUniqueId.Equals("/")
                                                     ? this._migrationApiConfiguration.RootFolderId.ToString()
                                                     : pathManagerFileOutput.ParentFolderUniqueId,
                                AzureId = containerItemId,
                                ListItemId = manifestArguments.ListItemId,
                                Name = pathManagerFileOutput.FileName,
                                CheckInComment = sortedVersion.Value.CheckInComment,
                                Version = sortedVersion.Value.Version.VersionLabel,
                                FileSize = sortedVersion.Value.FileSize,
                                InitializationVector = sortedVersion.Value.InitializationVector
                            });
                }
                catch (Exception ex)
                {
                    // Carries the failing version's id so the failure report can mark that version
                    // separately from the rest.
                    throw new SharePointVersionException(sortedVersion.Value.Id, $"Error processing version {document.Version?.VersionLabel}", ex);
                }

            // No null value in the string version!
            manifestArguments.Versions.AddRange(mawl.OrderBy(path => Version.Parse(path.Version)).ToList());
        }

        /// <summary>
        /// Loads every stored InternalDocument with this import name and original location, keyed
        /// by document id. Each call queries the store and loads each entry; when two entries load
        /// with the same id, the first is kept and the second only logged. No match yields an empty
        /// dictionary, never null.
        /// </summary>
        private Dictionary<string, InternalDocument> FindDocumentVersions(string originalLocation)
        {
            var dataAccess = DbAccessFactory.Create(
                this.ConfigurationResolver.Configuration,
                typeof(InternalDocument),
                this.UserConfiguration.ImportName,
                true,
                false,
                false);

            var searchValues = new Dictionary<string, object>
                                   {
                                       { "ImportName", this.UserConfiguration.ImportName },
                                       { "OriginalLocation", originalLocation }
                                   };

            var docArray = (from entry in dataAccess.GetEntries(
                                    searchValues,
                                    false)
                            select entry.Id).ToList();

            var dict = new Dictionary<string, InternalDocument>();

            if (docArray.Any() == false) return new Dictionary<string, InternalDocument>();
            foreach (var dbId in docArray)
            {
                var item = new InternalDocument(
                    this.ConfigurationResolver.Configuration,
                    this.UserConfiguration.ImportName,
                    null);
                item.Load(dbId);
                if (dict.ContainsKey(item.Id))
                {
                    // Never process the same item twice in Sqlite.
                    m_logger.Debug("Item with original location {item.OriginalLocation} already exist in sqlite.", item.OriginalLocation);
                }
                else
                {
                    dict.Add(item.Id, item);
                }
            }

            return dict;
        }

        /// <summary>
        /// Imports the whole folder map as manifest entries, then waits for all jobs and clears the
        /// folder state so the next map starts afresh. Folders are ordered by the length of "first
        /// folder name alphabetically / FileName", longest first. For FolderNames Zeta and Alpha
        /// with FileName Docs the key is "Alpha/Docs", length 10; with no folder names the null
        /// joins as empty, giving "/Docs", length 5.
        /// </summary>
        private void ImportFolderMap()
        {
            var sw = Stopwatch.StartNew();

            this.messageQueueMonitor.Initialise(AzureMessageQueueMonitor.ImportRootQueueName, false);
            this.manifestBuilder.Initialise(this.jobManager);
            this.jobManager.Initialise(
                this.manifestBuilder,
                this.messageQueueMonitor,
                this._migrationApiConfiguration,
                true,
                this.UserConfiguration.ExportObjectType,
                this.UserConfiguration.ImportName);
            this.resultsProcessor.Initialise(this._migrationApiConfiguration.ListUrl);
            // A background error already recorded stops the folder pass before any folder is
            // processed.
            ThrowIfAnyError();

            // The ordering is stable, so folders with equal key lengths keep the map's enumeration
            // order.
            var sortedFolders = from o in this._folderMap.Values
                                orderby string.Join("/", o.FolderNames.OrderBy(name => name).FirstOrDefault(), o.FileName).Length descending
                                select o;

            m_logger.Debug("ListServerRelativePath:{0}", this._migrationApiConfiguration.ListServerRelativePath);

            ImportFolderDocuments(sortedFolders);

            // The folder for items whose truncation failed is imported after the main folders, and
            // the flag is reset so it is not created again until the path manager sets it.
            if (this._sharePointPathManager.ShouldCreateFailedTruncateFolder)
            {
                ImportFolderDocuments(this._sharePointPathManager.GetFailedTruncateFolder(this.UserConfiguration));
                this._sharePointPathManager.ShouldCreateFailedTruncateFolder = false;
            }

            // All folder jobs must finish before the manifest is reset and the folder state
            // cleared below.
            WaitForPendingJobs();

            // Covered folders, then reset the manifest. Every file should be in its own Azure folder.
            this.manifestBuilder.ResetManifest();
            // This clears the dictionary originally passed to FolderMap, since only its reference
            // was stored.
            this._folderMap.Clear();
            // Clearing the processed set lets a later folder map import the same locations again.
            this.ProcessedFoldersIds.Clear();
            this.resultsProcessor.Clear();

            sw.Stop();
            m_logger.Debug("ImportFiles complete in {0}", sw.Elapsed);
        }

        /// <summary>
        /// Prepares the shared components for the current library: leftover jobs are processed, the
        /// library's existing items are loaded, and new user group, permission, results and
        /// queue-monitor objects are built in dependency order. Each call replaces the previous
        /// instances, so their caches start empty.
        /// </summary>
        private void InitialiseMigrationInfrastructure()
        {
            m_logger.Debug(StaticMessages.SharePointOnlineCreateLibrary, "Migration API", this._migrationApiConfiguration.SiteUrl);
            this.UserStatistics.UpdateStatus(StaticMessages.StatusInfraBuild, MigrationState.InProgress);

            // Import loop can fail if there are unprocessed jobs sitted in the queue.
            this.jobManager.ProcessExistingJobs();

            // Processed document libraries passed from API
            this.UserStatistics.UpdateStatus(StaticMessages.DocsImportStarted + this._migrationApiConfiguration.ListServerRelativePathLastSegment, MigrationState.InProgress);
            base.DocumentLibraryItems(this._migrationApiConfiguration.ListId);
            this.UserStatistics.UpdateStatus(StaticMessages.DocsCommittingLast + this._migrationApiConfiguration.ListServerRelativePathLastSegment, MigrationState.InProgress);

            // Logged after the library items are loaded, showing the list item counter that the
            // next Interlocked.Increment will advance.
            m_logger.Debug("Starting file upload, current list item id `{0}'", this._currentListItemId);
            // Built first because the permission manager below takes it as a dependency.
            this.userGroupManager = new MicrosoftGraphSharePointUserGroupManager(
                this.GraphServiceReader,
                this.ConfigurationResolver,
                this.OneDriveCsom,
                this.UserStatistics,
                this.UserConfiguration.ImportName);
            this.userGroupManager.SetAuthenticateUrl(this._oneDriveConfig.AuthenticateUrl);
            this.permissionManager = new SharePointPermissionManager(
                this.ConfigurationResolver,
                this._oneDriveConfig,
                this.OneDriveCsom,
                this.userGroupManager,
                this.OneDriveRest,
                this.UserConfiguration.ImportName);

            this.manifestBuilder.SetConfiguration(this._migrationApiConfiguration);
            // The results processor needs the permission manager and the library id current at
            // this moment, so it has to be rebuilt whenever the library changes.
            this.resultsProcessor = new MigrationApiResultsProcessor(
                this.ConfigurationResolver,
                this.permissionManager,
                this.containerQueueManager,
                this.UserStatistics,
                this.DocumentLoader,
                this.jobManager,
                this._documentListUniqueId,
                this.UserConfiguration.ImportName,
                this.UserConfiguration);
            // Created last because it takes the results processor and the job manager it feeds.
            this.messageQueueMonitor = new AzureMessageQueueMonitor(
                this.ConfigurationResolver,
                this.jobManager,
                this.resultsProcessor,
                this.containerQueueManager);
        }

        /// <summary>
        /// Drains outstanding jobs before resetting the manifest and clearing the permission, user
        /// group and manifest caches; the folder map and processed-folder set are left as they are.
        /// </summary>
        private void CompleteImport()
        {
            m_logger.Debug("CloudDeploymentagent -> BeginPostExecute");
            this.WaitForPendingJobs();

            // Covered folders, commit pending containers, but flush and keep the same container. Every file should be in its own Azure folder.
            this.manifestBuilder.ResetManifest();
            this.permissionManager.Clear();
            this.userGroupManager.Clear(false);
            this.manifestBuilder.Clear(false);
            m_logger.Debug("CloudDeploymentagent -> BeginPostExecute DONE");
        }

        /// <summary>
        /// Creates manifest entries for every folder reached from the given roots; folders get no
        /// blob upload, only a cache record, a 200 status and a package wrapper. A root whose path
        /// cannot be resolved is reported as a 500 result with the orphan folder name and skipped,
        /// and each original location is imported at most once per pass.
        /// </summary>
        private void ImportFolderDocuments(IEnumerable<InternalDocument> sortedFolders)
        {
            foreach (var rootFolder in sortedFolders)
            {
                this.ThrowIfAnyError();
                // can be new unique id
                if (this.ProcessedFoldersIds.Contains(rootFolder.OriginalLocation)) continue;

                var paths = this._sharePointPathManager.GetFolderPath(rootFolder);
                if (paths is null)
                {
                    ProcessResult(
                        rootFolder.Id,
                        "Top folder cannot be imported.",
                        rootFolder.FileSize,
                        (int)HttpStatusCode.InternalServerError,
                        null,
                        rootFolder.FailedItemRetry,
                        "Error occurred during finding file path. " + SharePointPathManager.GetOrphanFolderName(this.ConfigurationResolver.Configuration, this.UserConfiguration));
                    continue;
                }

                foreach (var folder in paths.PathDocuments)
                {
                    // Surrounding slashes are removed, so "/A/B/" becomes "A/B" before it is used
                    // in URLs, cache lookups and the manifest path.
                    var path = folder.Key.Trim('/');
                    if (this.ProcessedFoldersIds.Contains(folder.Value.OriginalLocation))
                        continue; // some paths have multiple internal documents/folder with same original location
                    // List-level ACL entries are appended to the folder document's own ACL list,
                    // which the manifest and cache record read later.
                    if (this._listAclItems != null) folder.Value.AclList.AddRange(this._listAclItems);

                    // The lookup is the first operand, so internalData is filled even when
                    // permission patching is off; the reset and sharing-link steps run only when
                    // patching is enabled.
                    if (this._sharePointPathManager.TryGetFolderFileByOriginalLocation(folder.Value, out var internalData) && !this.ProcessedFoldersIds.Contains(folder.Value.OriginalLocation)
                        && this.ConfigurationResolver.Configuration.SharePointPatchPermissions)
                    {
                        // Reset inheritance for files and folders with broken ACLs
                        try
                        {
                            // The item URL is the library's server-relative URL plus "/" and the
                            // trimmed path; a failure in either step is logged and the folder is
                            // still imported.
                            this.OneDriveCsom.ResetRoleInheritance(this._oneDriveConfig.AuthenticateUrl, $"{this._oneDriveConfig.ServerRelativeUrl}/{path}", true);
                            this.permissionManager.ApplySharingLinkParameters(
                                folder.Value.AclList,
                                new Guid(internalData.Id),
                                this._documentListUniqueId,
                                folder.Value.Id);
                        }
                        catch (Exception ex)
                        {
                            m_logger.Error(ex, "Failed {action} {message}", "Resetting role inheritance", ex.Message);
                        }
                    }

                    // create missing folder entries, only first folder entry needs to be created - because we inherit attributes from existing item.
                    if (this.UserConfiguration.ExportObjectType == UserType.Flickr && internalData == null)
                        internalData = InternalSharePointItemImportHelper.GetByPath(
                            this.ConfigurationResolver.Configuration,
                            this.UserConfiguration.ImportName,
                            this._documentListUniqueId,
                            path);
                    else if (internalData == null)
                        if (folder.Value.IsDestinationFolderPath || folder.Value.IsTopLevelFolder)
                            internalData = InternalSharePointItemImportHelper.GetByPath(
                                this.ConfigurationResolver.Configuration,
                                this.UserConfiguration.ImportName,
                                this._documentListUniqueId,
                                path);
                    // Marked before the manifest is built, so a later path entry with the same
                    // original location is skipped.
                    this.ProcessedFoldersIds.Add(folder.Value.OriginalLocation);

                    var folderArgs = CreateFolderManifestArguments(path, folder, internalData);
                    var containerPair = this.manifestBuilder.GetCreateManifestContainer(folderArgs.IsFolder, folderArgs.FileSize, folderArgs.OriginalLocation, false);
                    // Descriptive fields come from the sorted folder whose Id equals this path
                    // entry's original location, falling back to the root being processed; if
                    // sortedFolders is a deferred query, this search re-enumerates it.
                    var sourceDocument = sortedFolders.FirstOrDefault(d => d.Id == folder.Value.OriginalLocation) ?? rootFolder;

                    // save interim result
                    InternalSharePointItemImportHelper.AddUpdateCache(
                        this.GetFolderInternalSharePointItemImport(folderArgs, folder, internalData, sourceDocument));
                    this.manifestBuilder.RecordItem(folderArgs.OriginalLocation, 200);

                    if (m_logger.IsTraceEnabled) m_logger.Trace("Processing complete for {0} in container `{1}'", rootFolder.Id, containerPair.MetadataContainer.Name);
                    this.manifestBuilder.Containers.Add(
                        new PackageWrapper
                            {
                                ManifestArguments = folderArgs,
                                Container = containerPair
                            });
                }
            }
        }

        /// <summary>
        /// Points the service at another document library. If the library id does not change
        /// nothing else happens; otherwise outstanding jobs for the old library are drained first,
        /// then the folder map, manifest, caches, path manager, path truncator and migration API
        /// configuration are rebuilt for the new library, and the shared components are re-created.
        /// </summary>
        private void SwitchLibrary(SharePointDocumentLibrary libraryIdTitle)
        {
            // Checks if required libraries exists
            var siteInternalSharePointList = this._sharePointLibraryManager.SetUpLibrary(libraryIdTitle, this._teamSiteDocumentLibraryTitle);
            if (this._documentListUniqueId == siteInternalSharePointList.Id) return;
            // Pending jobs belong to the old library, so they must finish before the library id
            // and configuration change.
            this.WaitForPendingJobs();

            // empty folder map, or we will try to import then using new library.
            this._folderMap.Clear();
            // Covered folders, commit pending containers, but flush and keep the same container. Every file should be in its own Azure folder.
            this.manifestBuilder.ResetManifest();

            this._documentListUniqueId = siteInternalSharePointList.Id;
            this._oneDriveConfig.ListTitle = libraryIdTitle.Name;
            this._oneDriveConfig.ServerRelativeUrl = siteInternalSharePointList.ServerRelativeUrl;
            // The path limit shrinks by the library URL length plus one; for a URL of 25
            // characters MaxPath is 389 - 25 - 1 = 363.
            this._truncatePath = new PathTruncator(this.ConfigurationResolver.Configuration, this.UserConfiguration.ImportName)
                                       {
                                           MaxPath = 389 - this._oneDriveConfig.ServerRelativeUrl.Length - 1
                                       };
            // The new configuration is validated before the manifest builder receives it.
            this._migrationApiConfiguration = this.OneDriveCsom.GetMigrationApiConfiguration(this._oneDriveConfig.AuthenticateUrl, this._oneDriveConfig.ListTitle, 0);
            this._migrationApiConfiguration.Validate();

            // Replace migrationApi configuration for a new document library .
            this.manifestBuilder.SetConfiguration(this._migrationApiConfiguration);

            // Empty cache for current library - they are invalid for new library - entries list should be same - otherwise we can't restart migration in other document library.
            this.userGroupManager.Clear(false);
            this.permissionManager.Clear();

            // The path manager is re-initialised with the now empty folder map and the new library
            // id, so a later FolderMap call is needed before folders can be imported.
            this._sharePointPathManager.Clear();
            this._sharePointPathManager.Initialise(this._folderMap, this._documentListUniqueId);

            // check required fields, create user defined fields to the current library
            this._sharePointLibraryManager.CheckCreateRequiredFields(this._migrationApiConfiguration.ListId);

            // Runs last so the new components are built with the new library id and configuration.
            this.InitialiseMigrationInfrastructure();
        }
        /// <summary>
        /// Explicit interface implementations that return the base class values unchanged.
        /// </summary>
        System.Guid ISharePointOnlineService.DocumentListUniqueId => base.DocumentListUniqueId;
        Dictionary<Guid, InternalSharePointList> ISharePointOnlineService.SiteLists => base.SiteLists;
    } // class
} // namespace

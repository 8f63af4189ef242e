using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.DeploymentManifest;
using mireza.Migration.SharePoint.DeploymentRequirements;
using mireza.Migration.SharePoint.DeploymentSystemData;
using mireza.Migration.SharePoint.DeploymentUserGroup;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using mireza.Migration.SharePoint.MigrationApi.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace mireza.Migration.SharePoint.MigrationApi
{
    /// <summary>
    /// This class is process manifest files and make sure generated Manifest is valid.
    /// </summary>
    public class MigrationApiManifestBuilder : IMigrationApiManifestBuilder
    {
        private readonly IAzureContainerQueueManager _azureContainerManager;
        private readonly ConcurrentHashSet<Guid> _providedContainerIds = new ConcurrentHashSet<Guid>();
        private readonly ConcurrentDictionary<Guid, IProvisionedMigrationContainersInfo>? _provisionedMigrationContainers = new ConcurrentDictionary<Guid, IProvisionedMigrationContainersInfo>();
        private readonly string _exportToolVersion;
        private readonly ConcurrentDictionary<string, int> _uploadStateTracker = new ConcurrentDictionary<string, int>();
        private readonly int _maxPackageItems;
        private readonly long _maxPackageSize;
        private readonly ConcurrentHashSet<DeploymentRole> _roles = new ConcurrentHashSet<DeploymentRole>();
        private readonly ConcurrentDictionary<string, DeploymentAssignmentExtended> _userGroupTracker = new ConcurrentDictionary<string, DeploymentAssignmentExtended>();
        private readonly XmlWriterSettings _xmlSettings = new XmlWriterSettings
        {
            Indent = true,
            Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false),
            OmitXmlDeclaration = true
        };

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(nameof(MigrationApiManifestBuilder));
        private static readonly object LockObject = new object();
        private static readonly object PackageLockObject = new object();

        private Guid? _currentContainerId;
        private AutoResetEvent? _locker;
        private bool _locked;
        private IMigrationApiConfiguration _migrationApiConfiguration;
        private Guid _parentContainerId;
        private Task? _task;

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationApiManifestBuilder"/> class.
        /// </summary>
        /// <param name="azureContainerManager">The Azure container manager.</param>
        /// <param name="maxPackageSize">The maximum size of a package.</param>
        /// <param name="maxPackageItems">The maximum number of items per package</param>
        public MigrationApiManifestBuilder(IAzureContainerQueueManager azureContainerManager, long maxPackageSize, int maxPackageItems)
        {
            _azureContainerManager = azureContainerManager;
            _maxPackageSize = maxPackageSize;
            _maxPackageItems = maxPackageItems;
            _exportToolVersion = VersionHelper.GetAppVersionString();
        }

        public BlockingCollection<PackageWrapper> Containers { get; set; } = new BlockingCollection<PackageWrapper>();

        public void Clear(bool disposeContainerTracker = false)
        {
            _uploadStateTracker?.Clear();

            if (disposeContainerTracker)
            {
                _provisionedMigrationContainers.Clear();
            }
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close(Action checkExceptions)
        {
            Logger.Debug("Wait for {0} containers to complete. Task Status {1}", Containers.Count, _task?.Status);

            if (_task == null)
            {
                Logger.Warn("Close called on a MigrationApiManifestBuilder who's Task was null.");
                return;
            }

            if (Containers == null)
            {
                Logger.Warn("Close called on a MigrationApiManifestBuilder who's Containers was null.");
                return;
            }

            // When the task has already finished, for example after it has faulted or completed,
            // nothing consumes the collection: it is completed and _locked reset without waiting,
            // so the next Initialise starts a new task.
            if (_task.IsCompleted)
            {
                Logger.Debug("Close called when task is in state: {0}. Skipping.", _task.Status);
                Containers.CompleteAdding();
                _locked = false;
                return;
            }
            
            Logger.Debug("Wait for {0} containers to complete.", Containers.Count);

            // CompleteAdding lets GetConsumingEnumerable in LockingTask finish once the queue is
            // empty. After this call any further Add on the collection throws.
            Containers.CompleteAdding();

            while (!Containers.IsCompleted)
            {
                Logger.Trace("Thread waiting for {0} Containers to finish processing.", Containers.Count);

                // Something might have happened?
                checkExceptions();

                // Join on the current thread never completes, so this call is simply a 100 ms
                // pause between polls.
                Thread.CurrentThread.Join(100);
            }

            Logger.Debug("Processing of containers is complete. Moving onto creating manifest.", nameof(MigrationApiManifestBuilder));

            // WaitOne blocks until LockingTask's finally block sets the event, so the final drain
            // and the job manager submissions are finished before Close returns.
            _locker?.WaitOne();
            _locker?.Close();
            _locked = false;

            Logger.Debug("Closed SharePoint Api Migration Builder.");
        }

        /// <summary>
        /// Closes the sp objects file.
        /// </summary>
        /// <param name="provisionedMigrationContainersInfo">The provisioned migration containers information.</param>
        public void CloseSpObjectsFile(IProvisionedMigrationContainersInfo provisionedMigrationContainersInfo)
        {
            SpObjectsFileClose(provisionedMigrationContainersInfo);
        }

        /// <summary>
        /// Creates a <see cref="PackageWrapper"/>.
        /// </summary>
        /// <param name="manifestArguments">The manifest arguments.</param>
        /// <param name="container">The container.</param>
        public void CreateItem(IManifestArguments manifestArguments, IProvisionedMigrationContainersInfo container)
        {
            CreateProvisionItem(manifestArguments, container);
        }

        public Stream ExportSettings(MigrationApiExportSettings migrationApiExportSettings)
        {
            ThrowIf.Argument.IsNull(migrationApiExportSettings, nameof(migrationApiExportSettings));
            ThrowIf.Argument.IsEmpty(migrationApiExportSettings.ApiSourceType, nameof(migrationApiExportSettings.ApiSourceType));
            return ExportSettingsImpl(migrationApiExportSettings);
        }

        /// <summary>
        /// Gets the create manifest container.
        /// </summary>
        /// <param name="isFolder">if set to <c>true</c> [is folder].</param>
        /// <param name="fileSize">Size of the file.</param>
        /// <param name="originalLocation">The original location of the source file/folder </param>
        /// <param name="isBatch">A value indicating whether to create a new package for this item.</param>
        /// <returns></returns>
        public IProvisionedMigrationContainersInfo GetCreateManifestContainer(bool isFolder, long fileSize, string originalLocation, bool isBatch)
        {
            return GetCreateProvisionedMigrationContainersInfo(isFolder, fileSize, originalLocation, isBatch);
        }

        /// <summary>
        /// Gets the item status.
        /// </summary>
        /// <param name="documentId">The document ID to get the status for.</param>
        /// <returns>The status code of the item identified by <paramref name="documentId"/>.</returns>
        public int GetItemStatus(string documentId)
        {
            ThrowIf.Argument.IsEmpty(documentId, nameof(documentId));

            // An unknown id returns 0, which matches neither the 200 success check nor the 500
            // removal check.
            if (_uploadStateTracker.TryGetValue(documentId, out var status))
            {
                return status;
            }

            Logger.Warn("Document ID {0} is unrecognised by the tracking system.", documentId);
            return 0;
        }

        /// <summary>
        /// Initialises this instance.
        /// </summary>
        /// <param name="migrationApiJobManager">The migration API job manager.</param>
        public void Initialise(IMigrationApiJobManager migrationApiJobManager)
        {
            IMigrationApiJobManager jobManager = migrationApiJobManager;

            // This check runs without the lock as a fast path, and it is repeated inside the lock
            // so that two callers cannot both start a task.
            if (_locked && !Containers.IsCompleted)
            {
                return;
            }

            lock (LockObject)
            {
                if (_locked && !Containers.IsCompleted)
                {
                    return;
                }

                // A fresh collection, event and task are created together; the previous collection
                // has already completed, so nothing pending is lost when it is replaced.
                Containers = new BlockingCollection<PackageWrapper>();

                _locker = new AutoResetEvent(false);

                _task = Task.Run(() => LockingTask(jobManager));

                _locked = true;

                Logger.Debug("{1} {0}d.", nameof(Initialise), nameof(MigrationApiManifestBuilder));
            }
        }

        /// <summary>
        /// Determines whether container with the specified identifier is closed.
        /// </summary>
        /// <param name="containerId">The container identifier.</param>
        /// <returns>True if the container is closed, otherwise false.</returns>
        public bool IsContainerClosed(Guid containerId)
        {
            return _providedContainerIds.Contains(containerId);
        }

        /// <summary>
        /// Returns Manifest stream
        /// </summary>
        /// <param name="filePath">File path for the saved manifest file.</param>
        /// <returns>MemoryStream of Manifest</returns>
        public Stream Manifest(string filePath)
        {
            return File.OpenRead(filePath);
        }

        /// <summary>
        /// Records an item against the local tracker.
        /// </summary>
        /// <param name="documentId">The document ID to track.</param>
        /// <param name="status">The status of the document.</param>
        public void RecordItem(string documentId, int status)
        {
            ThrowIf.Argument.IsEmpty(documentId, nameof(documentId));
            // Status must be positive, so 0 never stands for a recorded item and is safe to use as
            // the "unknown" result.
            ThrowIf.Argument.IsNegativeOrZero(status, nameof(status));

            // The first status recorded for an id is kept. A second RecordItem with the same id
            // does not change it and only logs a warning.
            if (!_uploadStateTracker.TryAdd(documentId, status))
            {
                Logger.Warn("Document {0} was already present in the tracking system.", documentId);
            }
        }

        /// <summary>
        /// Remove items from the Upload State Tracker.
        /// </summary>
        /// <param name="documentIds">The document IDs to remove.</param>
        public void RemoveItems(List<string> documentIds)
        {
            foreach (var documentId in documentIds.Where(s => !string.IsNullOrEmpty(s)))
            {
                // A failed removal logs the default status 0, because the out value is unset when
                // the id is missing.
                if (!_uploadStateTracker.TryRemove(documentId, out int status))
                {
                    Logger.Warn("Document {0} with status {1} could not be removed from the tracker.", documentId, status);
                    continue;
                }
            }
        }

        /// <summary>
        /// Returns Requirements stream
        /// </summary>
        /// <returns>MemoryStream of Requirements</returns>
        public Stream Requirements()
        {
            var xmlSettings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false) };
            var value = new SPImportRequirements();
            var xmlAttributes = (XmlAttributeOverrides)null;
            return SerializeToStream(typeof(SPImportRequirements), value, SchemaNamespace.SiteManifestSchemaV400, xmlSettings, xmlAttributes);
        }

        /// <summary>
        /// Resets the current Container ID, allowing the next <see cref="CreateItem"/> call to obtain a new one.
        /// </summary>
        public void ResetManifest()
        {
            _currentContainerId = null;
        }

        /// <summary>
        /// Sets the configuration.
        /// </summary>
        /// <param name="migrationApiConfiguration">The migration API configuration.</param>
        public void SetConfiguration(IMigrationApiConfiguration migrationApiConfiguration)
        {
            ThrowIf.Argument.IsNull(migrationApiConfiguration, nameof(migrationApiConfiguration));
            _migrationApiConfiguration = migrationApiConfiguration;
        }

        /// <summary>
        /// Returns System Data
        /// </summary>
        /// <returns>MemoryStream of System Data</returns>
        public Stream SystemData()
        {
            var spSystemData = new SPSystemData
            {
                SchemaVersion = new SPSchemaVersion
                {
                    Build = "15.0.4962",
                    DatabaseVersion = "11552",
                    SiteVersion = "150",
                    ObjectsProcessedSpecified = true,
                    Version = MigrationApiConstants.Version160
                },
                RootWebOnlyLists = System.Array.Empty<SPRootWebOnlyList>(),
                SystemObjects = System.Array.Empty<SPSystemObject>()
            };

            var man = new List<SPManifestFile> { new SPManifestFile { Name = MigrationApiConstants.ManifestFileName } };
            spSystemData.ManifestFiles = man.ToArray();
            var systemDataSettings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false) };

            return SerializeToStream(typeof(SPSystemData), spSystemData, SchemaNamespace.SiteManifestSchemaV303, systemDataSettings, null);
        }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        /// <returns></returns>
        public void ThrowIfError()
        {
            if (this._task != null && this._task.IsFaulted)
            {
                // Only the base exception's message is carried over; the original exception and
                // stack trace are not kept.
                throw new FailMigrationException(this._task?.Exception?.GetBaseException().Message ?? "An unexpected error occurred.");
            }
        }

        /// <summary>
        /// Returns UserGroupMap stream
        /// </summary>
        /// <param name="filePath">File path for the saved user group map file.</param>
        /// <returns>MemoryStream of user group map</returns>
        public Stream UserGroupMap(string filePath)
        {
            return File.OpenRead(filePath);
        }

        /// <summary>
        /// Closes the container.
        /// </summary>
        /// <returns>True if a container was available and closed, otherwise false if not container was available.</returns>
        public bool CloseContainer()
        {
            if (!_currentContainerId.HasValue)
            {
                return false;
            }

            // The container is marked closed so that FlushQueue can release it. Clearing the id
            // makes the next request open a new container.
            _providedContainerIds.Add(_currentContainerId.Value);
            _currentContainerId = null;
            return true;
        }

        /// <summary>
        /// Creates the shared with event.
        /// </summary>
        /// <param name="authorId">The author ID. When not a valid ID, no event will be created.</param>
        /// <param name="sharedWithMembers">The shared with members.</param>
        /// <returns></returns>
        private static SPSharedWithEventCollection? CreateSharedWithEvent(string authorId, List<SPSharedWithMember> sharedWithMembers)
        {
            ThrowIf.Argument.IsNull(sharedWithMembers, nameof(sharedWithMembers));

            // An empty member list returns null, and a null list has already been rejected by
            // ThrowIf above.
            if (sharedWithMembers != null && !sharedWithMembers.Any())
            {
                return null;
            }

            // An author id that is not an integer gives no sharing event. For example, "12"
            // becomes SharedById 12, while a value with letters in it is dropped.
            if (int.TryParse(authorId, out int parsedAuthorId))
            {
                return new SPSharedWithEventCollection
                {
                    SharedWithEvent = new SPSharedWithEvent
                    {
                        SharedById = parsedAuthorId,
                        SharedTime = DateTime.Now.ToUniversalTime(),
                        SharingInitiatorId = parsedAuthorId,
                        SharedWithMembers = sharedWithMembers?.ToArray() ?? System.Array.Empty<SPSharedWithMember>()
                    }
                };
            }

            return null;
        }

        /// <summary>
        /// Converts an object into XMl and returns a Stream
        /// </summary>
        /// <typeparam name="T">Object Type to serialize</typeparam>
        /// <param name="type">Object Type to serialize</param>
        /// <param name="value">Object to serialize</param>
        /// <param name="nameSpace">Namespace of xml</param>
        /// <param name="xmlSettings">Xml writer settings</param>
        /// <param name="xmlAttributes">Xml serialization attributes</param>
        /// <returns>MemoryStream of object</returns>
        private static MemoryStream SerializeToStream<T>(System.Type type, T value, string nameSpace, XmlWriterSettings xmlSettings, XmlAttributeOverrides xmlAttributes)
        {
            var ms = new MemoryStream();

            // Overrides are optional. With null, the type's own serialization attributes apply
            // unchanged.
            var serializer = xmlAttributes != null
                ? new XmlSerializer(type, xmlAttributes)
                : new XmlSerializer(type);

            XmlSerializerNamespaces? ns;
            if (!string.IsNullOrEmpty(nameSpace))
            {
                ns = new XmlSerializerNamespaces();
                // The given namespace becomes the default namespace. With none given, the empty
                // qualified name suppresses the xsi and xsd declarations.
                ns.Add(string.Empty, nameSpace);
            }
            else
            {
                ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            }

            using (var xw = XmlWriter.Create(ms, xmlSettings))
            {
                serializer.Serialize(xw, value, ns);
            }

            ms.Flush();
            // The stream is rewound so the caller reads from the start. The caller owns the stream
            // and must dispose it.
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }

        /// <summary>
        /// Creates a <see cref="SPGenericObject"/> object preset with values from <paramref name="manifestArguments"/>.
        /// </summary>
        /// <param name="spObjectType">Type of the sp object.</param>
        /// <param name="manifestArguments">The manifest arguments.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="parentId">The parent identifier.</param>
        /// <returns></returns>
        private SPGenericObject CreateGenericObject(SPObjectType spObjectType, IManifestArguments manifestArguments, string id, string parentId)
        {
            ThrowIf.Argument.IsNull(manifestArguments, nameof(manifestArguments));

            var newSpObject = new SPGenericObject();
            newSpObject.ObjectType = spObjectType;
            newSpObject.ObjectTypeSpecified = true;
            newSpObject.Id = id;
            newSpObject.ParentId = parentId;
            newSpObject.ParentWebId = _migrationApiConfiguration.WebId.ToString();
            newSpObject.ParentWebUrl = _migrationApiConfiguration.ParentWebUrl;
            // Leading and trailing slashes are trimmed after joining. For example, "/sites/a/Docs"
            // and "f/x.txt" give "sites/a/Docs/f/x.txt".
            newSpObject.Url = (_migrationApiConfiguration.ListServerRelativePath + "/" + manifestArguments.Path).Trim('/');

            return newSpObject;
        }

        /// <summary>
        /// Flushes the sp objects file.
        /// </summary>
        /// <param name="provisionedMigrationContainersInfo">The provisioned migration containers information.</param>
        private void SpObjectsFileClose(IProvisionedMigrationContainersInfo provisionedMigrationContainersInfo)
        {
            ThrowIf.Argument.IsNull(provisionedMigrationContainersInfo, nameof(provisionedMigrationContainersInfo));

            // The closing element matches the opening text that GetCreateProvisionedMigrationContainersInfo
            // wrote when the manifest file was created.
            File.AppendAllText(provisionedMigrationContainersInfo.ManifestTempFile, "</SPObjects>");
            // Write the UserGroupMap file out as well.
            CreateUserGroupMapFile(provisionedMigrationContainersInfo.UserGroupMapTempFile);
        }

        private void CreateProvisionItem(IManifestArguments manifestArguments, IProvisionedMigrationContainersInfo container)
        {
            ThrowIf.Argument.IsNull(manifestArguments, nameof(manifestArguments));
            ThrowIf.Argument.IsNull(container, nameof(container));

            // The first record seen for a principal id is the one kept; later records with the
            // same id do not change the stored details.
            if (manifestArguments.Author != null && !this._userGroupTracker.ContainsKey(manifestArguments.Author.PrincipalId))
            {
                this._userGroupTracker.TryAdd(manifestArguments.Author.PrincipalId, manifestArguments.Author);
            }

            if (manifestArguments.ModifiedBy != null && !this._userGroupTracker.ContainsKey(manifestArguments.ModifiedBy.PrincipalId))
            {
                this._userGroupTracker.TryAdd(manifestArguments.ModifiedBy.PrincipalId, manifestArguments.ModifiedBy);
            }

            if (manifestArguments.DeploymentAssignments != null && manifestArguments.DeploymentAssignments.Any())
            {
                List<DeploymentAssignmentExtended> deploymentAssignmentsNoDupicates = new List<DeploymentAssignmentExtended>();
                foreach (var deploymentAssignment in manifestArguments.DeploymentAssignments)
                {
                    if (!this._userGroupTracker.ContainsKey(deploymentAssignment.PrincipalId))
                    {
                        this._userGroupTracker.TryAdd(deploymentAssignment.PrincipalId, deploymentAssignment);
                    }

                    // Ensure we use a fresh DeploymentAssignmentExtended object that has the Title property as null to avoid serialzation of Title for for role assignments.
                    deploymentAssignmentsNoDupicates.Add(new DeploymentAssignmentExtended()
                    {
                        PrincipalId = deploymentAssignment.PrincipalId,
                        RoleId = deploymentAssignment.RoleId,
                        ShowInSharedWithMe = deploymentAssignment.ShowInSharedWithMe
                    });
                }

                // The arguments are changed in place, so later steps for this item only see the
                // trimmed copies.
                manifestArguments.DeploymentAssignments = deploymentAssignmentsNoDupicates;
            }

            IEnumerable<SPGenericObject> items = SerializeManifestSpObject(manifestArguments);

            var xmlSerializerNamespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            var xmlSerializer = new XmlSerializer(typeof(SPGenericObject));

            using (var manifestFs = new System.IO.FileStream(container.ManifestTempFile, FileMode.Append))
            {
                foreach (var item in items)
                {
                    // A separate XmlWriter for each object makes every element a standalone
                    // fragment appended to the same file. Disposing the writer flushes it, but the
                    // FileStream stays open until the outer using ends.
                    using (var xmlWriter = XmlWriter.Create(manifestFs, _xmlSettings))
                    {
                        try
                        {
                            xmlSerializer.Serialize(xmlWriter, item, xmlSerializerNamespaces);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Failed to create SPGenericObject entry for {path}. {message}", manifestArguments?.OriginalLocation, ex.Message);
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Create the roleAssignment xml for deploymentAssignments.
        /// </summary>
        /// <param name="args">The <see cref="IManifestArguments"/> containing the deployment details.</param>
        /// <param name="type">The <see cref="SPObjectType"/> of the item that we are creating the role assignments for.</param>
        /// <returns>The role assignment object to be written to the manifest.</returns>
        private DeploymentRoleAssignments CreateRoleAssignment(IManifestArguments args, SPObjectType type)
        {
            ThrowIf.Argument.IsNull(args, nameof(args));

            // The role assignments element specifies a list of RoleAssignment elements,
            // and each element specifies the permissions and the security principals to which the permissions are assigned.
            DeploymentRoleAssignments roleAssignments = new DeploymentRoleAssignments();

            List<DeploymentRoleAssignment> roleAssignmentLists = new List<DeploymentRoleAssignment>();
            List<DeploymentAssignment> assignments = new List<DeploymentAssignment>();

            // append parent deployment assignments
            if (args.ParentDeploymentAssignments != null)
            {
                foreach (var p_roleAssignment in args.ParentDeploymentAssignments)
                {
                    assignments.Add(new DeploymentAssignment()
                    {
                        PrincipalId = p_roleAssignment.PrincipalId,
                        RoleId = p_roleAssignment.RoleId
                    });
                }
            }

            // append deployment assignments

            if (args.DeploymentAssignments != null)
            {
                foreach (var roleAssignment in args.DeploymentAssignments)
                {
                    // An assignment is skipped if the parent list already has the same principal
                    // (ignoring case) with the same RoleId. Parent entries are added without any
                    // duplicate check.
                    if (!assignments.Any(s => s.PrincipalId.Equals(roleAssignment.PrincipalId, StringComparison.OrdinalIgnoreCase)
                        && s.RoleId.Equals(roleAssignment.RoleId)))
                    {
                        assignments.Add(new DeploymentAssignment()
                        {
                            PrincipalId = roleAssignment.PrincipalId,
                            RoleId = roleAssignment.RoleId
                        });
                    }
                }
            }

            var deploymentRoleAssignment = new DeploymentRoleAssignment
            {
                ObjectId = args.Id,
                AnonymousPermMask = "0000000000",
                ObjectType = ((int)type).ToString(),
                ObjectUrl = _migrationApiConfiguration.ListServerRelativePath + "/" + args.Path,
                RoleDefWebId = _migrationApiConfiguration.WebId.ToString(),
                RoleDefWebUrl = _migrationApiConfiguration.ParentWebUrl,
                ScopeId = Guid.NewGuid().ToString(),
                Assignment = assignments.ToArray()
            };
            roleAssignmentLists.Add(deploymentRoleAssignment);
            roleAssignments.RoleAssignment = roleAssignmentLists.ToArray();

            return roleAssignments;
        }

        /// <summary>
        /// Create the export settings xml stream
        /// </summary>
        /// <param name="migrationApiExportSettings">Configurable settings to be saved to manifest.xml</param>
        /// <returns>MemoryStream of settings</returns>
        private Stream ExportSettingsImpl(MigrationApiExportSettings migrationApiExportSettings)
        {
            var spExportSettings = new Migration.SharePoint.DeploymentExportSettings.SPExportSettings
            {
                SiteUrl = migrationApiExportSettings.SiteUrl,
                IncludeSecurity = Migration.SharePoint.DeploymentExportSettings.SPIncludeSecurity.All
            };

            // Only the source type "OneDrive" (case-sensitive) also writes DetailedSource from
            // ItemType.
            if ("OneDrive".Equals(migrationApiExportSettings.ApiSourceType))
            {
                spExportSettings.SourceType = migrationApiExportSettings.ApiSourceType;
                spExportSettings.DetailedSource = migrationApiExportSettings.ItemType;
            }
            else
            {
                spExportSettings.SourceType = migrationApiExportSettings.ApiSourceType;
            }

            XmlAttributeOverrides attributeOverrides = new XmlAttributeOverrides();
            XmlAttributes emptyAttribute = new XmlAttributes() { XmlIgnore = true };
            // These four properties are marked XmlIgnore so they are left out of the export
            // settings XML.
            attributeOverrides.Add(typeof(Migration.SharePoint.DeploymentExportSettings.SPExportSettings), "IncludeFileVersions", emptyAttribute);
            attributeOverrides.Add(typeof(Migration.SharePoint.DeploymentExportSettings.SPExportSettings), "ExcludeDependencies", emptyAttribute);
            attributeOverrides.Add(typeof(Migration.SharePoint.DeploymentExportSettings.SPExportSettings), "NoLogFile", emptyAttribute);
            attributeOverrides.Add(typeof(Migration.SharePoint.DeploymentExportSettings.SPExportSettings), "NoFileCompression", emptyAttribute);

            var xmlManifestSettings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };

            return SerializeToStream(typeof(Migration.SharePoint.DeploymentExportSettings.SPExportSettings), spExportSettings, SchemaNamespace.SiteManifestSchemaV400, xmlManifestSettings, attributeOverrides);
        }

        /// <summary>
        /// Creates a <see cref="SPFieldCollection"/> object and populates it based on <paramref name="manifestArguments"/>.
        /// </summary>
        /// <param name="manifestArguments">The manifest arguments used to populate the object.</param>
        /// <returns>A new and populated <see cref="SPFieldCollection"/>.</returns>
        private SPFieldCollection CreateSpFieldCollection(IManifestArguments manifestArguments)
        {
            ThrowIf.Argument.IsNull(manifestArguments, nameof(manifestArguments));

            List<SPField> metaDataList = new List<SPField> {
                new SPField()
                {
                    Name = "vti_x005f_sourcepath", Value = manifestArguments.OriginalLocation
                },
                new SPField()
                {
                    Name = "_Source", Value = _exportToolVersion
                },
                new SPField()
                {
                    Name = "vti_x005f_sourcefilehash", Value = manifestArguments.SourceFileHash
                },
                new SPField()
                {
                  Name = "vti_x005f_description", Value = manifestArguments.Description
                },

                new SPField()
                {
                    Name = "Title", Value = manifestArguments.Title?.Truncate(255)
                },
            };

            if (manifestArguments.Metadata != null)
            {
                // Metadata fields are appended after the fixed fields, and a null value is written
                // as a null Value.
                metaDataList.AddRange(manifestArguments.Metadata.Select(kvp => new SPField()
                {
                    Name = kvp.Key,
                    Value = kvp.Value?.ToString()
                }));
            }

            return new SPFieldCollection
            {
                Field = metaDataList.ToArray()
            };

        }

        /// <summary>
        /// Creates a <see cref="SPFile"/> object and populates it based on <paramref name="manifestArguments"/>.
        /// </summary>
        /// <param name="manifestArguments">The manifest arguments used to populate the object.</param>
        /// <returns>A new and populated </returns>
        private SPFile CreateSpFile(IManifestArguments manifestArguments)
        {
            ThrowIf.Argument.IsNull(manifestArguments, nameof(manifestArguments));

            var newSpFile = new SPFile
            {
                Id = manifestArguments.Id,
                ListItemIntIdSpecified = true,
                ListItemIntId = manifestArguments.ListItemId,
                Author = manifestArguments.Author == null ? "0000000000" : manifestArguments.Author.PrincipalId,
                ModifiedBy = manifestArguments.ModifiedBy == null ? "0000000000" : manifestArguments.ModifiedBy.PrincipalId,
                Name = manifestArguments.Name,
                MD5Hash = manifestArguments.Md5Hash,
                InitializationVector = manifestArguments.InitializationVector,
                FileValue = manifestArguments.AzureId,
                Properties = new SPFieldCollection { Field = new List<SPField>().ToArray() },
                ParentWebId = _migrationApiConfiguration.WebId.ToString(),
                ParentWebUrl = _migrationApiConfiguration.ParentWebUrl,
                Url = (_migrationApiConfiguration.ListServerRelativePathLastSegment + "/" + manifestArguments.Path).Trim('/'),
                ParentId = manifestArguments.ParentFolderId,
                CheckinComment = manifestArguments.CheckInComment,
                Version = manifestArguments.Version,
                ListId = _migrationApiConfiguration.ListId.ToString(),
                TimeCreatedSpecified = true,
                TimeCreated = manifestArguments.TimeCreated,
                TimeLastModifiedSpecified = true,
                TimeLastModified = manifestArguments.TimeLastModified
            };

            // Versions must not be null; an empty list leaves Versions unset on the file.
            if (manifestArguments.Versions.Any())
            {
                newSpFile.Versions = CreateSpFileVersionArray(manifestArguments.Versions).ToArray();
            }

            return newSpFile;
        }

        private List<SPFile> CreateSpFileVersionArray(List<ManifestArgumentsVersion> versions)
        {
            List<SPFile> manifestFiles = new List<SPFile>();

            foreach (var version in versions)
            {
                manifestFiles.Add(new SPFile()
                {
                    Name = version.Name,
                    Author = version.Author == null ? "0000000000" : version.Author.PrincipalId,
                    CheckinComment = version.CheckInComment,
                    Version = version.Version,
                    Id = version.Id,
                    InitializationVector = version.InitializationVector,
                    FileValue = version.AzureId,
                    TimeCreated = version.TimeCreated,
                    TimeCreatedSpecified = true,
                    Url = (_migrationApiConfiguration.ListServerRelativePathLastSegment + "/" + version.Path).Trim('/'),
                    ParentWebId = _migrationApiConfiguration.WebId.ToString()
                });
            }
            return manifestFiles;
        }

        private SPListItemVersionCollection CreateSpListItemVersionCollection(List<ManifestArgumentsVersion> versions, SPFieldCollection metadata)
        {
            var manifestListItemVersions = new List<SPListItem>();
            foreach (var version in versions)
            {
                var items = new List<object>();
                items.Add(metadata);
                var manifestListItemVersion = new Migration.SharePoint.DeploymentManifest.SPListItem
                {
                    Id = version.ListItemUniqueId,
                    Name = version.Name,
                    ParentWebId = _migrationApiConfiguration.WebId.ToString(),
                    FileUrl = (_migrationApiConfiguration.ListServerRelativePathLastSegment + "/" + version.Path).Trim('/'),
                    DocId = version.Id,
                    ParentFolderId = version.ParentFolderId,
                    ModerationStatus = SPModerationStatusType.Approved,
                    Version = version.Version,
                    Author = version.Author == null ? "0000000000" : version.Author.PrincipalId,
                    ModifiedBy = version.ModifiedBy == null ? "0000000000" : version.ModifiedBy.PrincipalId,
                    Order = 3000.0f,
                    IntIdSpecified = true,
                    IntId = version.ListItemId,
                    ParentListId = _migrationApiConfiguration.ListId.ToString(),
                    DirName = _migrationApiConfiguration.ListServerRelativePath.EnsureStartsWithSlash(),
                    Items = items.ToArray(),
                    TimeCreatedSpecified = true,
                    TimeCreated = version.TimeCreated,
                    TimeLastModifiedSpecified = true,
                    TimeLastModified = version.TimeLastModified
                };

                manifestListItemVersions.Add(manifestListItemVersion);
            }

            return new SPListItemVersionCollection()
            {
                ListItem = manifestListItemVersions.ToArray()
            };
        }

        /// <summary>
        /// Creates a <see cref="SPFolder"/> object and populates it based on <paramref name="manifestArguments"/>.
        /// </summary>
        /// <param name="manifestArguments">The manifest arguments.</param>
        /// <returns>A new and populated <see cref="SPFolder"/> instance.</returns>
        private SPFolder CreateSpFolder(IManifestArguments manifestArguments)
        {
            ThrowIf.Argument.IsNull(manifestArguments, nameof(manifestArguments));

            return new SPFolder
            {
                Id = manifestArguments.Id,
                Url = (_migrationApiConfiguration.ListServerRelativePathLastSegment + "/" + manifestArguments.Path).Trim('/'),
                ListItemIntId = manifestArguments.ListItemId,
                ListItemIntIdSpecified = true,
                Name = manifestArguments.Name,
                ParentWebId = _migrationApiConfiguration.WebId.ToString(),
                ParentWebUrl = _migrationApiConfiguration.ParentWebUrl.EnsureStartsWithSlash(),
                ContainingDocumentLibrary = _migrationApiConfiguration.ListId.ToString(),
                Author = manifestArguments.Author == null ? "0000000000" : manifestArguments.Author.PrincipalId,
                ModifiedBy = manifestArguments.ModifiedBy == null ? "0000000000" : manifestArguments.ModifiedBy.PrincipalId,
                ParentFolderId = manifestArguments.ParentFolderId,
                TimeCreatedSpecified = true,
                TimeCreated = manifestArguments.TimeCreated,
                TimeLastModifiedSpecified = true,
                TimeLastModified = manifestArguments.TimeLastModified
            };
        }

        /// <summary>
        /// Serializes the manifest SP object.
        /// </summary>
        /// <param name="manifestArguments">The manifest arguments.</param>
        /// <returns></returns>
        private IEnumerable<SPGenericObject> SerializeManifestSpObject(IManifestArguments manifestArguments)
        {
            ThrowIf.Argument.IsNull(manifestArguments, nameof(manifestArguments));

            var manifestItems = new List<SPGenericObject>();

            var mainObject = CreateGenericObject(manifestArguments.SpObjectType, manifestArguments, manifestArguments.Id, manifestArguments.ParentFolderId);

            object item;
            var officeFileType = ListItemDocType.File;
            if (manifestArguments.SpObjectType == SPObjectType.SPFolder)
            {
                item = CreateSpFolder(manifestArguments);
                officeFileType = ListItemDocType.Folder;
            }
            else
            {
                item = CreateSpFile(manifestArguments);
            }

            mainObject.Item = item;
            manifestItems.Add(mainObject);

            var spListItemObject = CreateGenericObject(SPObjectType.SPListItem, manifestArguments, manifestArguments.ListItemUniqueId, manifestArguments.ParentFolderId);
            spListItemObject.Item = CreateSpListItem(manifestArguments, officeFileType);
            manifestItems.Add(spListItemObject);

            if (manifestArguments.DeploymentRoles?.Role != null)
            {
                foreach (var role in manifestArguments.DeploymentRoles.Role)
                {
                    _roles.Add(role);
                }
            }

            // Create a Role Definitions element since there could be one or more roles we want to add.
            var defsGenericObject = CreateGenericObject(SPObjectType.SPRoleDefinitions, manifestArguments, Guid.NewGuid().ToString(), _migrationApiConfiguration.WebId.ToString());
            // The role definitions element lists every role collected so far by this instance, so
            // each item repeats the accumulated set and not only its own roles.
            defsGenericObject.Item = new DeploymentRoles { Role = _roles.ToArray() };

            manifestItems.Add(defsGenericObject);

            if (manifestArguments.DeploymentAssignments != null && manifestArguments.DeploymentAssignments.Any())
            {
                // A role assignment is written only when the item itself has assignments. The
                // parent assignments are then merged inside CreateRoleAssignment.
                var genericObject = CreateGenericObject(SPObjectType.SPRoleAssignment, manifestArguments, Guid.NewGuid().ToString(), _migrationApiConfiguration.ListId.ToString());
                genericObject.Item = CreateRoleAssignment(manifestArguments, SPObjectType.SPListItem);

                manifestItems.Add(genericObject);
            }

            return manifestItems;
        }

        /// <summary>
        /// Creates a <see cref="SPListItem"/> instance using <paramref name="manifestArguments"/> and <paramref name="docType"/>
        /// to preset it's value.
        /// </summary>
        /// <param name="manifestArguments">The manifest arguments used to set values.</param>
        /// <param name="docType">Type of the doc.</param>
        /// <returns></returns>
        private SPListItem CreateSpListItem(IManifestArguments manifestArguments, ListItemDocType docType)
        {
            ThrowIf.Argument.IsNull(manifestArguments, nameof(manifestArguments));

            var newListItem = new SPListItem
            {
                Id = manifestArguments.ListItemUniqueId,
                Name = manifestArguments.Name,
                ParentWebId = _migrationApiConfiguration.WebId.ToString(),
                DocType = docType,
                FileUrl = (_migrationApiConfiguration.ListServerRelativePathLastSegment + "/" + manifestArguments.Path).Trim('/'),
                DocId = manifestArguments.Id,
                ParentFolderId = manifestArguments.ParentFolderId,
                ModerationStatus = SPModerationStatusType.Approved,
                Version = manifestArguments.Version,
                Author = manifestArguments.Author == null ? "0000000000" : manifestArguments.Author.PrincipalId,
                ModifiedBy = manifestArguments.ModifiedBy == null ? "0000000000" : manifestArguments.ModifiedBy.PrincipalId,
                Order = 3000.0f,
                IntIdSpecified = true,
                IntId = manifestArguments.ListItemId,
                ParentListId = _migrationApiConfiguration.ListId.ToString(),
                DirName = _migrationApiConfiguration.ListServerRelativePath.EnsureStartsWithSlash(),
                TimeCreatedSpecified = true,
                TimeCreated = manifestArguments.TimeCreated,
                TimeLastModifiedSpecified = true,
                TimeLastModified = manifestArguments.TimeLastModified
            };

            var items = new List<object>() { CreateSpFieldCollection(manifestArguments) };

            List<SPSharedWithMember> sharedWithMembers = new List<SPSharedWithMember>();
            if (manifestArguments.DeploymentAssignments != null && manifestArguments.DeploymentAssignments.Any())
            {

                foreach (var deploymentAssignment in manifestArguments.DeploymentAssignments)
                {
                    // Only assignments whose principal id parses as an integer and that have
                    // ShowInSharedWithMe set are added as shared-with members.
                    if (int.TryParse(deploymentAssignment.PrincipalId, out int parsedPrincipalId) && deploymentAssignment.ShowInSharedWithMe)
                    {
                        sharedWithMembers.Add(new SPSharedWithMember() { SharedWithId = parsedPrincipalId });
                    }
                }

                if (manifestArguments.Author != null && sharedWithMembers.Any())
                {
                    var sharedWithEvent = CreateSharedWithEvent(manifestArguments.Author.PrincipalId, sharedWithMembers);

                    if (sharedWithEvent != null)
                    {
                        items.Add(sharedWithEvent);
                    }
                }
            }

            if (manifestArguments.Versions.Any())
            {
                // Every version entry gets the current item's field values, not values taken from
                // that version.
                items.Add(CreateSpListItemVersionCollection(manifestArguments.Versions, CreateSpFieldCollection(manifestArguments)));
            }

            newListItem.Items = items.ToArray();
            return newListItem;
        }

        /// <summary>
        /// Creates a new instance of <see cref="IProvisionedMigrationContainersInfo"/> to track
        /// underlying package data including name, path and location.
        /// <para>It'll return such instance whilst respecting the
        /// Maximum package item (including empty folders in case) and byte size, as such 
        /// it may return a new instance of tracking data if thresholds are exceeded.</para>
        /// </summary>
        /// <param name="isFolder">if set to <c>true</c> [is folder].</param>
        /// <param name="fileSize">The size of the file, in bytes.</param>
        /// <param name="originalLocation">The original location of the source file/folder.</param>
        /// <param name="isBatch">A value indicating whether the size limits are skipped for this item.</param>
        /// <returns>A <see cref="IProvisionedMigrationContainersInfo"/> to track information for the package.</returns>
        private IProvisionedMigrationContainersInfo GetCreateProvisionedMigrationContainersInfo(bool isFolder, long fileSize, string originalLocation, bool isBatch)
        {
            // One static lock covers every instance, so container rollover, counters and
            // _currentContainerId change together across all threads that request a container.
            lock (PackageLockObject)
            {
                IProvisionedMigrationContainersInfo containerInfo;

                if (this._currentContainerId.HasValue && this._provisionedMigrationContainers.ContainsKey(this._currentContainerId.Value))
                {
                    containerInfo = this._provisionedMigrationContainers[this._currentContainerId.Value];

                    //Check to see if we should force a check for current container data sizes
                    bool checkContainerSize = false;

                    // Batch requests skip the item and byte limits, so a batch keeps adding to the
                    // current container even after it has reached _maxPackageItems or
                    // _maxPackageSize.
                    if (!isBatch)
                    {
                        // Check the size of the current Container.
                        if (containerInfo.PackageCount >= this._maxPackageItems || containerInfo.PackageSize >= this._maxPackageSize)
                        {
                            //remove the container
                            if (this._provisionedMigrationContainers.TryRemove(this._currentContainerId.Value, out IProvisionedMigrationContainersInfo deletedContainer))
                            {
                                Logger.Debug("{1} items and {2} bytes consumed in container {0}.",
                                    deletedContainer.ContainerId,
                                    deletedContainer.PackageCount,
                                    deletedContainer.PackageSize);

                            }

                            // Adding the id to _providedContainerIds marks the container as
                            // closed; FlushQueue only hands a container to the job manager once
                            // IsContainerClosed returns true for it.
                            this._providedContainerIds.Add(this._currentContainerId.Value);

                            checkContainerSize = true;

                            this._currentContainerId = null;
                        }
                    }

                    // Create a new container if the previous has exceeded our maximums.
                    if (checkContainerSize)
                    {

                        containerInfo = _azureContainerManager.CreateRefreshContainers();

                        // Each new manifest temp file starts with the container opening text
                        // before any SPGenericObject element is appended to it by
                        // CreateProvisionItem.
                        File.AppendAllText(containerInfo.ManifestTempFile, MigrationApiConstants.XmlManifestContainer);

                        this._currentContainerId = containerInfo.ContainerId;

                        // Set the previous container's id to the current id as the parent id.
                        containerInfo.ParentContainerId = this._parentContainerId;

                        // Set the _parentContainerId variable to the current id for the next container.
                        this._parentContainerId = containerInfo.ContainerId;

                    }
                }
                else
                {
                    // This path runs when no container is current, either on the first call, after
                    // ResetManifest or CloseContainer, or when the current id is no longer in the
                    // dictionary. The new container gets no ParentContainerId here, so a chain
                    // restarts at this point.
                    containerInfo = _azureContainerManager.CreateRefreshContainers();

                    File.AppendAllText(containerInfo.ManifestTempFile, MigrationApiConstants.XmlManifestContainer);

                    this._currentContainerId = containerInfo.ContainerId;

                    // Set the _parentContainerId variable to the current id for the next container.
                    this._parentContainerId = containerInfo.ContainerId;
                }

                // IsFolder is overwritten on every call, so it reflects only the most recent item
                // given to this container.
                containerInfo.IsFolder = isFolder;

                // Track file info.
                containerInfo.PackageCount++;
                containerInfo.PackageSize += fileSize;
                containerInfo.DocumentIdsResults.Add(originalLocation);

                // The item is added to the stored container's counters only after the size check,
                // so the check sees totals that do not yet include this item. With a limit of 100
                // items, the 101st request finds PackageCount at 100 and opens a new container,
                // while the 100th request still lands in the old one.
                this._provisionedMigrationContainers.AddOrUpdate(
                    containerInfo.ContainerId,
                    containerInfo,
                    (id, oldData) => containerInfo);

                Logger.Debug("{1} items and {2} bytes consumed in container {0}.",
                    containerInfo.ContainerId, containerInfo.PackageCount, containerInfo.PackageSize);

                return containerInfo;
            }
        }

        /// <summary>
        /// IMigration Service are the two Main Tasks that look after the Manifest output. The second Method is a single event Trigger
        /// </summary>
        /// <param name="jobManager"></param>
        private void LockingTask(IMigrationApiJobManager jobManager)
        {
            try
            {
                Logger.Debug("Running new {0} task for package builder.", nameof(LockingTask));

                var containerProcessingQueue = new ConcurrentDictionary<Guid, IProvisionedMigrationContainersInfo>();
                var containerProcessingQueueDocIds = new ConcurrentDictionary<Guid, List<string>>();

                foreach (PackageWrapper package in Containers.GetConsumingEnumerable())
                {
                    Logger.Debug("Processing container for: {0}. There are {1} containers remaining.", nameof(LockingTask), Containers.Count);

                    bool containerFound = false;

                    // An item whose OriginalLocation is already recorded for this container is not
                    // written a second time. Its container is still re-queued and the flush check
                    // still runs.
                    if (containerProcessingQueueDocIds.ContainsKey(package.Container.ContainerId))
                    {
                        if (containerProcessingQueueDocIds[package.Container.ContainerId].Contains(package.ManifestArguments.OriginalLocation))
                        {
                            containerFound = true;
                        }

                        if (!containerFound)
                        {
                            CreateItemForContainer(package, containerProcessingQueueDocIds);
                        }
                    }
                    else
                    {
                        CreateItemForContainer(package, containerProcessingQueueDocIds);
                    }

                    containerProcessingQueue.AddOrUpdate(
                        package.Container.ContainerId,
                        package.Container,
                        (id, oldData) => package.Container);

                    // The flush check runs after every package, so a container is released as soon
                    // as its written ids match its tracked ids and it has been closed, without
                    // waiting for the collection to finish.
                    FlushQueue(jobManager, ref containerProcessingQueue, ref containerProcessingQueueDocIds);
                }

                Logger.Debug("Gathering {0} remaining packages for the queue.", containerProcessingQueue.Count);

                // Empty remaining items.
                foreach (var provisionedMigrationContainer in containerProcessingQueue)
                {
                    Logger.Debug("Generating manifest for a container for: {0}. CorrelationId: {1}. There are {2} items in the manifest.", nameof(LockingTask), provisionedMigrationContainer.Key, provisionedMigrationContainer.Value.DocumentIdsResults.Count);

                    CloseSpObjectsFile(provisionedMigrationContainer.Value);
                    // Ids whose status is 500 are dropped from the container before the empty
                    // check, so a container whose items all ended in 500 is not handed to the job
                    // manager.
                    this.RemoveMissingItemsFromManifest(provisionedMigrationContainer);

                    // Process only containers that have posted at least one item
                    if (provisionedMigrationContainer.Value.DocumentIdsResults.Any())
                    {
                        jobManager.Add(provisionedMigrationContainer.Value);
                    }

                    // Remove the items from any tracking.
                    RemoveItems(provisionedMigrationContainer.Value.DocumentIdsResults);
                }

                Logger.Debug("Task completed for package processing.");
            }
            catch (Exception ex)
            {
                ExceptionHelper.LogThrowException(ex, nameof(LockingTask));
            }
            finally
            {
                // Dump the containers in the event of an exception.
                Logger.Debug("Emptying Containers collection in {0}.", nameof(LockingTask));

                // Anything left in the collection, including packages left behind after an
                // exception stopped the loop, is discarded without being written.
                while (Containers.TryTake(out var container))
                {
                    Logger.Warn("Removing container {0}. Remaining {1}.", container.Container.ContainerId, Containers.Count);
                }

                // Release the lock.
                _locker?.Set();
                Logger.Debug("{0} task self-terminating.", nameof(LockingTask));
            }
        }

        private void CreateItemForContainer(PackageWrapper package, ConcurrentDictionary<Guid, List<string>> containerProcessingQueueDocIds)
        {
            var pkg = package;

            ThrowIf.Argument.IsNull(pkg, nameof(package));
            ThrowIf.Argument.IsNull(containerProcessingQueueDocIds, nameof(containerProcessingQueueDocIds));

            // Only status 200 gets written into the manifest. Any other value, including 0 for an
            // untracked id, removes the id from the container's expected list so the flush
            // comparison can still match.
            if (GetItemStatus(pkg.ManifestArguments.OriginalLocation) != 200)
            {
                Logger.Trace($"Document ID {pkg.ManifestArguments.OriginalLocation} has errored and will not be included in the Manifest output for container {pkg.Container.ContainerId}.");
                pkg.Container.DocumentIdsResults.Remove(pkg.ManifestArguments.OriginalLocation);
            }
            else
            {
                // remove the urls and create a memory system that remembers what we have already included in the xml and then can remove them as part of the validation. 
                // the only thing we have to remember here is the container and the url names.
                containerProcessingQueueDocIds.AddOrUpdate(
                    pkg.Container.ContainerId,
                    new List<string> { pkg.ManifestArguments.OriginalLocation },
                    (id, oldData) =>
                    {
                        oldData.Add(pkg.ManifestArguments.OriginalLocation);
                        return oldData;
                    });

                // Create the item against the current container.
                CreateItem(pkg.ManifestArguments, pkg.Container);
            }
        }

        /// <summary>
        /// Evaluates whether a container in the queue is done. We rely on a dictionary that maintains
        /// a list of document IDs against a particular container. Once we've received processing information on all containers,
        /// we can finalise (write the associated xml element and queue up the message for the azure function to push to
        /// the validation queue).
        /// </summary>
        /// <param name="jobManager">Job manager instance</param>
        private void FlushQueue(IMigrationApiJobManager jobManager, ref ConcurrentDictionary<Guid, IProvisionedMigrationContainersInfo> containerProcessingQueue, ref ConcurrentDictionary<Guid, List<string>> containerProcessingQueueDocIds)
        {
            try
            {
                // loop the collection of container ids and see which ones we need to process.
                foreach (var queueItem in containerProcessingQueue)
                {
                    try
                    {
                        if (!containerProcessingQueueDocIds.ContainsKey(queueItem.Key))
                        {
                            continue;
                        }

                        if (!containerProcessingQueue.TryGetValue(queueItem.Key, out IProvisionedMigrationContainersInfo container))
                        {
                            continue;
                        }

                        if (!containerProcessingQueueDocIds.TryGetValue(queueItem.Key, out List<string> docIds))
                        {
                            continue;
                        }

                        // Ordered temp queue.
                        var queueList = new List<string>(container.DocumentIdsResults).OrderBy(x => x);

                        // ordered item list ids
                        var itemList = new List<string>(docIds).OrderBy(x => x);

                        // check if the two are equal and the container is both closed.
                        if (queueList.SequenceEqual(itemList) && IsContainerClosed(queueItem.Key))
                        {
                            // Commit the container
                            CloseSpObjectsFile(container);

                            Logger.Debug("Generating manifest for a container for: {0}. CorrelationId: {1}. There are {2} items in the manifest.", nameof(LockingTask), queueItem.Key, container.DocumentIdsResults.Count);

                            // Provision a new container which will be passed for export.
                            jobManager.Add(container);
                            RemoveItems(container.DocumentIdsResults);

                            // TryRemove while enumerating is allowed on ConcurrentDictionary; the
                            // enumeration does not throw and may or may not see the removal.
                            Logger.Debug(containerProcessingQueue.TryRemove(queueItem.Key, out IProvisionedMigrationContainersInfo containerRelease) ? string.Format("{0} task released container {1} with {2} items in the manifest.", nameof(LockingTask), containerRelease.ContainerId, containerRelease.DocumentIdsResults.Count) : string.Format("{0} task failed to release container {1}.", nameof(LockingTask), queueItem.Key));
                        }
                    }

                    catch (Exception aex)
                    {
                        Logger.Error(aex, "{0} with ID: {1} failed to flush a container. {2}", nameof(LockingTask), queueItem.Key, aex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "{0} failed to flush a container. {1}", nameof(LockingTask), ex.Message);
            }
        }

        private void RemoveMissingItemsFromManifest(KeyValuePair<Guid, IProvisionedMigrationContainersInfo> container)
        {
            //Check for any uncompleted/ timed out doc ids and remove from container
            for (var i = container.Value.DocumentIdsResults.Count - 1; i >= 0; i--)
            {
                var documentId = container.Value.DocumentIdsResults[i];
                // Only status 500 is removed here; other non-200 codes were already dropped by
                // CreateItemForContainer when the package was processed.
                if (GetItemStatus(documentId) == 500)
                {
                    container.Value.DocumentIdsResults.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Creates the user group map file.
        /// </summary>
        /// <param name="userGroupMapTempFile"></param>
        private void CreateUserGroupMapFile(string userGroupMapTempFile)
        {
            ThrowIf.Argument.IsEmpty(userGroupMapTempFile, nameof(userGroupMapTempFile));

            Logger.Trace("Trying to build a {0} and save the file {1}.", nameof(DeploymentUserGroupMap), userGroupMapTempFile);

            DeploymentUserGroupMap deploymentUserGroupMap = new DeploymentUserGroupMap();

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(DeploymentUserGroupMap));

            List<DeploymentUser> users = new List<DeploymentUser>();
            List<DeploymentGroup> groups = new List<DeploymentGroup>();

            foreach (var item in this._userGroupTracker)
            {
                // Entries whose principal id is not an integer are left out of the map entirely.
                if (int.TryParse(item.Key, out int parsedUserInfoId))
                {
                    // Principals with site scope are written as groups. All others are written as
                    // users, and any user whose scope is not the user scope is flagged as a domain
                    // group.
                    if (MigrationApiConstants.ScopeSite.Equals(item.Value.Scope))
                    {
                        groups.Add(new DeploymentGroup()
                        {
                            Name = item.Value.DisplayName,
                            Id = parsedUserInfoId
                        });
                    }
                    else
                    {
                        users.Add(new DeploymentUser()
                        {
                            Email = item.Value.Email,
                            Name = item.Value.DisplayName,
                            Login = item.Value.Login,
                            IsDomainGroup = (!MigrationApiConstants.ScopeUser.Equals(item.Value.Scope, StringComparison.OrdinalIgnoreCase)),
                            Id = parsedUserInfoId,

                            // Based on the information that the API team gave us, SystemId is better as a byte array that we convert to base64 than a string.
                            SystemId = !MigrationApiConstants.ScopeUser.Equals(item.Value.Scope, StringComparison.OrdinalIgnoreCase) ? Encoding.ASCII.GetBytes(item.Value.Login) : System.Array.Empty<byte>()
                        });
                    }
                }
            }

            deploymentUserGroupMap.Groups = groups.ToArray();
            deploymentUserGroupMap.Users = users.ToArray();

            Logger.Trace("Built a {0} with {1} Groups and {2} Users.", nameof(DeploymentUserGroupMap), groups.Count, users.Count);

            using (FileStream deploymentUserGroupMapFile = File.Create(userGroupMapTempFile))
            {
                xmlSerializer.Serialize(deploymentUserGroupMapFile, deploymentUserGroupMap);
            }
        }
    }
}

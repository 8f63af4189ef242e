/*
 * Base class for the Cloud Storage importers. It holds the per-user configuration, statistics,
 * storage service and a database accessor created for the importer's object type. Init prepares
 * the storage service once, under a lock. The two BuildContentReferences overloads build a JSON
 * metadata reference and, when the item has content, a file content reference; the "Content"
 * metadata entry of each names the other object. The other helpers check the storage service's
 * cache for an already uploaded item, delete unwanted uploads, set document location properties,
 * and publish item metadata, which happens only in MaaS deprovisioning runs.
 */
namespace mireza.Migration.Core.Storage
{
    using mireza.Common;
    using mireza.Common.DI;
    using mireza.Common.DI.MaaS;
    using mireza.Migration.Core.MaaS;
    using mireza.Migration.Core.MaaS.Interfaces;
    using Constants = mireza.Migration.Core.Constants;  // the Constants of the engine, not MaaS.Constants
    using Newtonsoft.Json;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>Handles the export of objects into Cloud Storage.</summary>
    public abstract class CloudStorageImporter
    {
        /// <summary>
        /// The import name. It is the target user used in object names, metadata and database
        /// queries.
        /// </summary>
        protected readonly string _userId;
        /// <summary>
        /// The export name, used as the publishing id when the source is a team drive.
        /// </summary>
        protected readonly string _userSourceId;
        protected readonly UserType _sourceItemType;
        protected readonly Configuration _configuration;
        protected readonly UserConfiguration _userConfiguration;
        protected readonly IUserStatistics _userStatistics;
        protected readonly CloudStorageService _storageService;
        protected readonly IDbAccess _dbAccess;
        /// <summary>
        /// A new GUID for each instance. During an initial backup it prefixes document content
        /// object names.
        /// </summary>
        private readonly string _heartBeatId;

        /// <summary>
        /// Read and written only under _sync.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Static, so it is shared by every importer in the process. Null means the value has not
        /// been decided yet.
        /// </summary>
        private static bool? maaSDeprovisioning;

        private readonly object _sync = new object();

        /// <summary>Initializes a new instance of the <see cref="CloudStorageImporter"/> class.</summary>
        protected CloudStorageImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService, StorageObjectType objectType, Type internalObjectType)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsNull(storageService, nameof(storageService));

            _configuration = configuration;
            _userConfiguration = userConfiguration;
            _userId = userConfiguration.ImportName;
            _userSourceId = userConfiguration.ExportName;
            _sourceItemType = userConfiguration.ExportObjectType;
            _userStatistics = userStatistics;
            _storageService = storageService;
            // For mail, pass 'useCache = false' because the backup SQLite DB is unique per user import.
            _dbAccess = (objectType == StorageObjectType.Mail) ? DbAccessFactory.Create(_configuration, internalObjectType, _userId, false, false) : DbAccessFactory.Create(_configuration, internalObjectType, _userId, true, false);
            _heartBeatId = Guid.NewGuid().ToString();
        }

        private static readonly Logger _log = LogManager.GetLogger(nameof(CloudStorageImporter));

        /// <summary>Initializes this instance.</summary>
        public virtual void Init()
        {
            lock (_sync)
            {
                // _initialized is set in the finally block, so a failing storage Init is not
                // retried by later calls. The exception still reaches the first caller, and the
                // previous status is restored either way.
                if (!_initialized)
                {
                    var previousStatus = _userStatistics.Status;
                    try
                    {
                        _userStatistics.Status = "Initializing Cloud Storage";
                        _storageService.Init();
                    }
                    finally
                    {
                        _userStatistics.Status = previousStatus;
                        _initialized = true;
                    }
                }
            }
        }

        /// <summary>Checks if an item has already been uploaded.</summary>
        /// <returns>True if file already exists</returns>
        protected bool DoesItemAlreadyExist(DateTime? date, string id, StorageObjectType objectType, StorageFileObjectType fileObjectType = StorageFileObjectType.None)
        {
            // This is the same name builder the JSON references use. The names only match when the
            // caller passes the id in the same form used at upload time (BuildContentReferences
            // uses the SHA1 hash), together with the same date and file type.
            var name = _storageService.BuildMetadataObjectName(_userId, _configuration.ImportDomain, objectType, date, id, fileObjectType);

            // Search the cache if possible.
            var existingFile = _storageService.GetCloudStorageObjectFromCache(name, id);

            // Only the cache is consulted. The result is true only when the cache lookup returns
            // an object.
            return existingFile != null;
        }

        protected void MaybeCleanupUploadedObjects(string id, List<string> objectNames)
        {
            // A null or empty list does nothing.
            if (objectNames != null && objectNames.Count > 0)
            {
                _log.Warn("There were {0} unwanted object(s) uploaded for item Id=[{1}], removing: {2}.", objectNames.Count, id, string.Join(Environment.NewLine, objectNames));
                foreach (var objectName in objectNames)
                {
                    try
                    {
                        _storageService.DeleteObject(objectName);
                    }
                    catch (Exception ex)
                    {
                        // Each failed delete is logged and skipped, so the remaining objects are
                        // still removed.
                        _log.Warn(ex, "Error trying to remove unwanted object {0} for item Id=[{1}]:{2}", objectName, id, ex.Message);
                    }
                }
            }
        }

        /// <summary>Builds the Cloud Storage content references for a Document that will be uploaded.</summary>
        /// <param name="document">The document.</param>
        protected CloudStorageContentReferences BuildContentReferences(InternalDocument document)
        {
            ThrowIf.Argument.IsNull(document, nameof(document));

            string hashedId = document.Id.SHA1();
            var fileObjectType = StorageFileObjectType.Doc;
            // The folder check comes first. A folder is typed as Folder even if its MIME type is
            // the shortcut type.
            if (document.IsFolder)
            {
                fileObjectType = StorageFileObjectType.Folder;
            }
            else if (document.MimeType == Constants.TeamDriveShortcutGoogleMimeType)
            {
                fileObjectType = StorageFileObjectType.Shortcut;
            }
            // Folders are dated by creation time and files by last modification. This date becomes
            // part of the JSON object name.
            var fileDate = document.IsFolder ? document.Created : document.LastModified;
            var jsonObjectName = _storageService.BuildMetadataObjectName(_userId, _configuration.ImportDomain, StorageObjectType.Documents, fileDate, hashedId, fileObjectType);
            var jsonMetadata = new Dictionary<string, string>
            {
                { "Exporter", _configuration.ExportDomain },
                { "User", _userId },
                { nameof(document.Id), document.Id },
                { nameof(document.Hash), document.Hash },
                { nameof(document.TargetFileHash), document.TargetFileHash },
                { "Content", string.Empty },
                { "IsDeleted", false.ToString() },
                { Constants.CloudStorageTargetFootprintId, string.Empty }
            };
            var fileContentObjectName = BuildDocumentContentObjectName(document.Id);
            var fileMetadata = new Dictionary<string, string>
            {
                { "Exporter", _configuration.ExportDomain },
                { "User", _userId },
                { nameof(document.Id), document.Id },
                { nameof(document.Hash), document.Hash },
                { "Content", jsonObjectName },
                { "IsDeleted", false.ToString() },
                { Constants.CloudStorageTargetFootprintId, string.Empty }
            };
            // Links the two objects: the JSON metadata's Content names the file object, and the
            // file metadata's Content names the JSON object.
            jsonMetadata["Content"] = fileContentObjectName;
            jsonMetadata.Add(nameof(document.FileName), document.FileName);
            jsonMetadata.Add(nameof(document.FileSize), document.FileSize.ToString());
            jsonMetadata.Add(nameof(document.IsFolder), document.IsFolder.ToString());
            jsonMetadata.Add(nameof(document.Extension), document.Extension);
            // The stored MIME type, and the file reference's ContentType below, use the sanitized
            // value, so a Google shortcut type is replaced.
            jsonMetadata.Add(nameof(document.MimeType), SanitizedContentType(document.MimeType));
            jsonMetadata.Add(nameof(document.OwnerEmail), document.OwnerEmail);
            jsonMetadata.Add(nameof(document.Created), document.Created.ToString(Constants.DateFormat));
            jsonMetadata.Add(nameof(document.LastModified), document.LastModified.ToString(Constants.DateFormat));
            return new CloudStorageContentReferences
            {
                HashedId = hashedId,
                Json = new CloudStorageContentReference { ObjectName = jsonObjectName, Uri = _storageService.GetCloudStorageContentUrl(jsonObjectName), ContentType = Constants.JsonContentType, MetaData = jsonMetadata },
                File = new CloudStorageContentReference { ObjectName = fileContentObjectName, Uri = _storageService.GetCloudStorageContentUrl(fileContentObjectName), ContentType = SanitizedContentType(document.MimeType), MetaData = fileMetadata }
            };
        }

        /// <summary>Builds the content references.</summary>
        /// <param name="hasContent">flag to determine if item has content</param>
        /// <param name="id">The id.</param>
        /// <param name="objectType">Type of the storage object.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <exception cref="ArgumentEmptyException">id</exception>
        /// <exception cref="ArgumentNullException">id</exception>
        protected CloudStorageContentReferences BuildContentReferences(bool hasContent, string id, StorageObjectType objectType, string contentType = null, DateTime? date = default, string hash = "", StorageFileObjectType fileObjectType = StorageFileObjectType.None, Dictionary<string, string> extraJsonMetadata = null, string sourceId = "")
        {
            // Throws on an empty id, before any name is built.
            ThrowIf.Argument.IsEmpty(id, nameof(id));
            string fileContentObjectName = null;
            string jsonObjectName;
            var fileMetadata = new Dictionary<string, string>();
            string hashedId = id.SHA1();
            CloudStorageContentReferences csContentReferences;

            // Ensure JSON content object names are unique across multiple source accounts into the same destination account.
            var savedHashedId = _configuration.IsInitialBackup && !string.IsNullOrEmpty(sourceId) ? $"{sourceId}{Constants.IdSeperatorBetweenAccounts}{id}".SHA1() : hashedId;
            jsonObjectName = _storageService.BuildMetadataObjectName(_userId, _configuration.ImportDomain, objectType, date, savedHashedId, fileObjectType);
            var jsonMetadata = new Dictionary<string, string>
            {
                { "Exporter", _configuration.ExportDomain },
                { "User", _userId },
                { nameof(InternalDocument.Id), id },
                { nameof(InternalDocument.Hash), hash },
                { "Content", string.Empty },
                { "IsDeleted", false.ToString() },
                { Constants.CloudStorageTargetFootprintId, string.Empty }
            };
            // Extra keys are added with Add, so one that repeats a default key throws an
            // ArgumentException.
            if (extraJsonMetadata != null)
            {
                foreach (var key in extraJsonMetadata.Keys)
                {
                    jsonMetadata.Add(key, extraJsonMetadata[key]);
                }
            }
            if (hasContent)
            {
                // The same account-qualified string is used here, but it is not hashed before the
                // content name is built.
                var fileId = _configuration.IsInitialBackup && !string.IsNullOrEmpty(sourceId) ? $"{sourceId}{Constants.IdSeperatorBetweenAccounts}{id}" : id;
                fileContentObjectName = _storageService.BuildContentObjectName(fileId);
                fileMetadata = new Dictionary<string, string>
                {
                    { "Exporter", _configuration.ExportDomain },
                    { "User", _userId },
                    { nameof(InternalDocument.Id), id },
                    { nameof(InternalDocument.Hash), hash },
                    { "Content", jsonObjectName },
                    { "IsDeleted", false.ToString() },
                    { Constants.CloudStorageTargetFootprintId, string.Empty }
                };
                jsonMetadata["Content"] = fileContentObjectName;
            }
            csContentReferences = new CloudStorageContentReferences
            {
                HashedId = hashedId,
                Json = new CloudStorageContentReference { ObjectName = jsonObjectName, Uri = _storageService.GetCloudStorageContentUrl(jsonObjectName), ContentType = Constants.JsonContentType, MetaData = jsonMetadata }
            };
            // File stays null when hasContent is false, so callers must not use refs.File for
            // content-less items.
            if (hasContent)
            {
                csContentReferences.File = new CloudStorageContentReference { ObjectName = fileContentObjectName, Uri = _storageService.GetCloudStorageContentUrl(fileContentObjectName), ContentType = contentType, MetaData = fileMetadata };
            }
            return csContentReferences;
        }

        private string SanitizedContentType(string contentType)
        {
            // Only the Google shortcut type is mapped. Every other value, including null, is
            // returned unchanged.
            return contentType == Constants.TeamDriveShortcutGoogleMimeType ? Constants.TeamDriveShortcutMimeType : contentType;
        }

        /// <summary>Publishes the specific item progress metadata to the metadata service through the messaging interface.</summary>
        /// <param name="item">Either a migrated Cloud Storage item.</param>
        /// <param name="importedId">The id of the imported item.</param>
        /// <param name="messageType">The message type of metadata(Mail, File, GroupMember, Group, Contact).</param>
        protected void PublishItemMetadata(object item, string importedId, MessageType messageType)
        {
            try
            {
                if (ShouldPublishItemMetadata(_configuration))
                {
                    // Team drive items are published under the export name, and all other items
                    // under the import name.
                    var added = _sourceItemType == UserType.TeamDrive ? _userSourceId : _userId;
                    var migrationCompletedEventPublisher = DIProvider.Resolve<IMigrationCompletedEventPublisher>();
                    // If no publisher is registered and Resolve returns null, nothing is published
                    // and no error is raised.
                    migrationCompletedEventPublisher?.MigrationItemCompleted(_configuration, added, item, importedId, messageType, _sourceItemType);
                }
            }
            catch (Exception ex)
            {
                _log.Warn("Cound not publish migration metadata! {0}", ex.Message);
                // A failed publish is logged as a warning and then rethrown, so it still fails the
                // caller.
                throw;
            }
        }

        /// <summary>Sets the document location properties.</summary>
        /// <param name="document">The document.</param>
        protected void SetDocumentLocationProperties(InternalDocument document)
        {
            ThrowIf.Argument.IsNull(document, nameof(document));
            _storageService.SetDocumentLocationProperties(document);
        }

        private static bool ShouldPublishItemMetadata(Configuration configuration)
        {
            // Both must hold: the process-wide MaaS deprovisioning flag and the
            // deprovisioning-archive flag of this configuration.
            return IsMaaSMigrationAndDeprovisioning() && configuration.IsDeprovisioningArchive;
        }

        /// <summary> Is this a Migration as a Service (MaaS) migration and a deprovisioning operation.</summary>
        private static bool IsMaaSMigrationAndDeprovisioning()
        {
            // The value is cached only for MaaS migrations. For any other migration it stays null,
            // the check runs again on every call, and the method returns false.
            if (maaSDeprovisioning == null)
            {
                //Controls whether a specific item is published to gdrive metadata service
                var isMaasMigration = DIProvider.Resolve<IMigrationMode>()?.MaasMigration;
                if (isMaasMigration == true)
                {
                    var maaSDeprovisioningStr = System.Environment.GetEnvironmentVariable(MaaS.Constants.EnvironmentVariables.MAAS_DEPROVISIONING_EXPORT);

                    // "true" or "True" gives true. A value that does not parse, such as "yes", or
                    // a missing variable gives false.
                    if (!string.IsNullOrEmpty(maaSDeprovisioningStr) && bool.TryParse(maaSDeprovisioningStr, out var maaSDeprovisioningValue))
                    {
                        maaSDeprovisioning = maaSDeprovisioningValue;
                    }
                    else
                    {
                        maaSDeprovisioning = false;
                    }
                    _log.Trace("IsMaaSMigrationAndDeprovisioning maaSDeprovisioning set to: {0} ", maaSDeprovisioning);
                }
            }
            return maaSDeprovisioning.GetValueOrDefault();
        }

        private string BuildDocumentContentObjectName(string id)
        {
            if (_configuration.IsInitialBackup)
            {
                // During an initial backup the content name includes this instance's GUID, so two
                // importer instances uploading the same document id create different content
                // objects. Otherwise the name depends on the id alone.
                return _storageService.BuildContentObjectName($"{_heartBeatId}{Constants.IdSeperatorBetweenAccounts}{id}");
            }
            return _storageService.BuildContentObjectName(id);
        }
    }
}

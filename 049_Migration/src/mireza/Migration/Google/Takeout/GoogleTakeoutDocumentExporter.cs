using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using Google.Apis.Drive.v2.Data;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace mireza.Migration.Google.Takeout
{
    /// <summary>
    /// Google Takeout Document Exporter
    /// </summary>
    public class GoogleTakeoutDocumentExporter : ItemExporterBase, IGoogleTakeoutDocumentExporter
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>Separator of the folder paths inside a Takeout archive.</summary>
        private const string TAKEOUT_PATH_SEPARATOR = "/";

        /// <summary>Id given to the archive's root path ("/"): the user's Drive root.</summary>
        private const string TOP_LEVEL_FOLDER = "root";

        /// <summary>End of a bucket object's URL that is a folder placeholder rather than a file.</summary>
        private const string GOOGLE_TAKEOUT_FOLDER_ID_SUFFIX = "/";

        /// <summary>Roles of the Drive access list read from Takeout.</summary>
        private const string TAKEOUT_ACL_OWNER = "owner";
        private const string GTAKEOUT_ACCESS_ROLE_ORGANISER = "organizer";

        // folderId => parentId
        // store top level folder ids for onw which we don't have a folder in the archive
        private Dictionary<string, string> _processedFolderIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { TAKEOUT_PATH_SEPARATOR, TOP_LEVEL_FOLDER } };

        /// <summary>
        /// Google Takeout Document Exporter
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="userConfiguration"></param>
        /// <param name="messageId">Unique ID of the message</param>
        public GoogleTakeoutDocumentExporter(Configuration configuration, UserConfiguration userConfiguration, string messageId) : base(configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(messageId, nameof(messageId));

            this._messageId = messageId;
            this._messageType = MessageType.Document;

            this._user = userConfiguration;
            this._userId = this._user.ImportName;
        }

        /// <summary>
        /// Process ALL Folder For Migration user
        /// </summary>
        /// <param name="statistics">IUserStatistics</param>
        /// <param name="directories">All Directories</param>
        /// <param name="importMonitor">Import Monitior</param>
        /// <param name="zipDateTime">File creation Time in UTC</param>
        /// <param name="topLevelFolder">Top Level Folder</param>
        /// <param name="previouslyProcessedFolderIds">Folders already created during previous imports</param>
        /// <returns>Processed Folder Id, Parent Folder Id</returns>
        public Dictionary<string, string> ProcessFolders(IUserStatistics statistics, IEnumerable<string> directories, IImportMonitor importMonitor,
            DateTime zipDateTime, InternalDocument topLevelFolder, Dictionary<string, string> previouslyProcessedFolderIds)
        {
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));
            ThrowIf.Argument.IsNull(directories, nameof(directories));

            // An empty listing returns a fresh empty map, not the current folder map. The caller
            // gets no folder ids back, even previously known ones.
            if (directories.Count() == 0) // no ZIP -> Push Notification method -> create top level folder document
            {
                Logger.Info("No directories in ZIP -> Creating New Folder");
                return new Dictionary<string, string>();
            }

            // We don't need to lookup mapping between old -> new folder IDs
            // as Google Drives does not allow duplicate IDs.
            // With google takeout, there is a possibility we would re-export the same folder structure.
            // Hence, we need to know which folders were previously exported
            // so we do not end up with multiple copies of the same folder 
            // with the same ID.

            if (previouslyProcessedFolderIds != null
                && previouslyProcessedFolderIds.Any())
            {
                // This replaces the map rather than merging into it. From here on, the caller's
                // dictionary is the one mutated, and the seeded separator entry survives only if
                // the caller's map already holds it.
                this._processedFolderIds = previouslyProcessedFolderIds;
            }

            HashSet<String> processedFolders = new HashSet<string>();

            foreach (string directory in directories)
            {
                if (String.IsNullOrEmpty(directory))
                {
                    continue;
                }

                String directoryWithoutTrailingSlash = this.RemoveTrailingSlash(directory);
                var parent_folders = this.SplitFilePath(directoryWithoutTrailingSlash);

                string parentFolderTree;
                if (topLevelFolder == null) // no top level folder
                {
                    parentFolderTree = parent_folders.Item2 ?? string.Empty;
                }
                else
                {
                    // This tree is built only for the log line below. The ids actually sent are
                    // computed from the directory itself.
                    parentFolderTree = string.Join(TAKEOUT_PATH_SEPARATOR, new string[] { topLevelFolder.FileName }) + TAKEOUT_PATH_SEPARATOR + parent_folders.Item2;
                }

                Logger.Debug("directory : {parentFolderTree}", parentFolderTree);

                var folderZipPath = this.GetFolderId(directoryWithoutTrailingSlash.TrimEnd(TAKEOUT_PATH_SEPARATOR.ToCharArray()));
                // The SHA-1 of the folder id serves as the folder's hash. A folder's hash changes
                // only when its id changes.
                var hash = StringUtil.SHA1(folderZipPath);

                // The lookup uses the raw directory string, trailing separator included, because
                // that is the form later stored as the key. A directory already mapped, from this
                // run or a previous one, is never sent again.
                if (this._processedFolderIds.ContainsKey(directory)) // same directory processed several times?
                {
                    Logger.Debug("Skipping : {parentFolderTree}", parentFolderTree); // found duplicate folder in zip file?
                }
                else
                {
                    // Item1 is the last path segment and becomes the folder title. Item2 is the
                    // containing path and is used to resolve the parent id. The zip modified time
                    // serves as both the created and the modified date.
                    if (this.ProcessFolder(statistics, folderZipPath, parent_folders.Item1, parent_folders.Item2, hash, zipDateTime, zipDateTime, false, topLevelFolder))
                    {
                        processedFolders.Add(folderZipPath);
                        // Only folders saved in this call are recorded. A folder skipped as
                        // already migrated returns false, so it is neither queued for the import
                        // monitor nor added to the map.
                        this._processedFolderIds.Add(directory, folderZipPath);
                    }
                }
            }

            // write folder to last migration runs -> but only when folders have been send to 
            // migration API
            if (processedFolders.Count == 0)
            {
                Logger.Info("No Only Preexisting Folders -> Not Adding New Folder To Active Migration List");
                // The map is still returned when nothing new was saved, so the caller keeps the
                // ids from earlier runs.
                return this._processedFolderIds;
            }

            // Add folders to argument only on succeffuly process
            foreach (string item in processedFolders)
            {
                // Each newly saved folder is registered with the monitor before the stored ids are
                // processed, so they are included in that pass.
                importMonitor?.CheckImport(item, 0, statistics, MessageType.Document, null);
            }

            if (importMonitor != null)
            {
                importMonitor.ProcessFolders = true;
                importMonitor.ProcessStoredIds(statistics, MessageType.Document, null);
            }

            Logger.Warn("FOLDER IDS - {userId}", this._userId);
            foreach (KeyValuePair<string, string> folderId in this._processedFolderIds)
            {
                Logger.Warn("FOLDER IDS - {folderId}", folderId);
            }

            Logger.Warn("FOLDER IDS - COUNT - {userId} : {count}", this._userId, this._processedFolderIds.Count());
            return this._processedFolderIds;
        }

        private string CreateSHA1HashForFolderPath(string message)
        {
            return StringUtil.SHA1(message);
        }
        private string CreateMD5Hash2(long message)
        {
            using (SHA1 md5 = SHA1.Create())
            {
                string messageString = message.ToString();

                // Even-length digit strings are hashed as they are. Odd-length ones get one
                // leading zero first, so a CRC of 12345 is hashed as "012345". The value is hashed
                // as its decimal digits, not as raw bytes.
                if (messageString.Length % 2 == 0)
                {
                    return StringUtil.ByteArrayToString(md5.ComputeHash(StringUtil.StringToByteArray(messageString)));
                }

                // pad with leading zero to make it an EVEN LENGTH STRING
                string paddedMessage = "0" + messageString;
                byte[] hash = md5.ComputeHash(StringUtil.StringToByteArray(paddedMessage));
                string hashString = StringUtil.ByteArrayToString(hash);

                return hashString;
            }
        }
        // Compute the file's hash.
        private string CreateSHA1Hash2(string filename)
        {
            using (BufferedStream bufferedStream = new BufferedStream(System.IO.File.OpenRead(filename), 10000))
            {
                using (SHA1 md5 = SHA1.Create())
                {
                    byte[] hash = md5.ComputeHash(bufferedStream);
                    return StringUtil.ByteArrayToString(hash);
                }
            }
        }

        private string RemoveTrailingSlash(String path)
        {
            // Only the platform directory separator is trimmed. A trailing takeout path separator
            // is left in place when it differs from it.
            if (path.EndsWith(Path.DirectorySeparatorChar))
            {
                return path.TrimEnd(Path.DirectorySeparatorChar);
            }

            return path;
        }

        /// <summary>
        /// Process a Folder
        /// </summary>
        /// <param name="statistics">IUserStatistics</param>
        /// <param name="id">Item unique Identifier</param>
        /// <param name="folderName">folder Path</param>
        /// <param name="parents">Parent Folder</param>
        /// <param name="thisHash">Folder Hash</param>
        /// <param name="creationTimeUtc">Folder creation Date</param>
        /// <param name="lastWriteTime">folder last write time</param>
        /// <param name="forceRemigration">Force Remigration</param>
        /// <param name="topLevelFolder">Top Level Folder</param>
        /// <returns>If folder processed successfully then true , otherwise false</returns>
        public bool ProcessFolder(IUserStatistics statistics, string id, string folderName, string parents, string thisHash, DateTime creationTimeUtc, DateTime lastWriteTime,
             bool forceRemigration, InternalDocument topLevelFolder)
        {
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));
            ThrowIf.Argument.IsNull(id, nameof(id));
            ThrowIf.Argument.IsNull(folderName, nameof(folderName));


            // with google takeout, if we want to maintain hisotyr of folder , then ID should be Hash of 
            // path of Google Takeout SIP file, otherwise ID is always just file path - which would never change from
            // version to version
            if (IsExportRequired(id, 0, thisHash, statistics, out forceRemigration))
            {
                Logger.Debug("Folder skipped - {messageId}", this._messageId);
                ItemResult.SaveAlreadyMigratedResult(this._configuration, statistics, this._messageId, this._user.ImportName, MessageType.Document,
                    true, true, "successful import in previous execution");
                return false;
            }

            AddFolderToProcessDetails(id, folderName, true, thisHash, creationTimeUtc, lastWriteTime,
                parents, 0, topLevelFolder, 0, false, null, null, null);

            // Save sends the document built by the call above, so the two steps must stay in this
            // order.
            bool success = base.Save(statistics);

            if (success == true)
            {
                Logger.Trace("Document : {doc}", this._document);
                ItemResult.SaveDocumentExportResult(this._configuration, statistics, id, this._userId, "Google Takeout Document Exported - name : " + folderName, null, 200, null);
            }

            return success;
        }

        /// <summary>
        /// Process a document for migration user
        /// </summary>
        /// <param name="statistics">IUserStatistics</param>
        /// <param name="id">Item unique Identifier</param>
        /// <param name="zipFile">Zip File</param>
        /// <param name="entry">Document</param>
        /// <param name="topLevelFolder">Top Level Folder</param>
        /// <returns>If document is processed successfully then true , otherwise false</returns>
        public bool ProcessDocument(IUserStatistics statistics, string id, ZipFile zipFile, ZipEntry entry, InternalDocument topLevelFolder)
        {
            ThrowIf.Argument.IsNull(zipFile, nameof(zipFile));
            ThrowIf.Argument.IsNull(entry, nameof(entry));
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));


            // The entry's CRC is the change detector for zip items. Content changed under an equal
            // CRC is treated as unchanged.
            var hash = CreateMD5Hash2(entry.Crc);
            var fileName = ZipHelper.StripEntryPrefix(entry.Name);

            var mimeType = StringUtil.GetMimeTypeFromExtension(StringUtil.GetExtensionSafe(fileName));

            // apply document filter
            var documentToFilter = DocumentFilter.GetDocumentToFilter( id, this._user.ImportName, true, fileName, entry.DateTime, entry.DateTime, mimeType);
            // Filtering runs before the history lookup. Excluded items are not recorded as already
            // migrated.
            if (!DocumentFilter.CheckDocumentRules(this._configuration, documentToFilter))
            {
                Logger.Debug("document skipped {id}", id);
                return false;
            }


            Tuple<string, string> parent_folders = this.SplitFilePath(fileName);
            Logger.Debug("Document title : {name}, Parent Folder: {parent}", parent_folders.Item2, parent_folders.Item1);

            // Items outside any folder are dropped unless top-level documents are enabled.
            if (this._configuration.DocumentsTopLevelFolder == false && string.IsNullOrEmpty(parent_folders.Item2))
            {
                return false;
            }


            bool forceRemigration;
            if (this.IsExportRequired(id, entry.Size, hash, statistics, out forceRemigration))
            {
                return false;
            }
            AddFolderToProcessDetails(id, parent_folders.Item1, false, hash, entry.DateTime, entry.DateTime,
                parent_folders.Item2, entry.ZipFileIndex, topLevelFolder, entry.Size, forceRemigration, null, null, null);

            bool success = base.Save(statistics);

            if (success == true)
            {
                Logger.Trace("Document : {doc}", this._document);
                ItemResult.SaveDocumentExportResult(this._configuration, statistics, id, this._userId, "Google Takeout Document Exported - name : " + fileName, null, 200, null);
            }

            return success;

        }

        /// <summary>
        /// Process a document for migration user
        /// </summary>
        /// <param name="statistics">IUserStatistics</param>
        /// <param name="id">Item unique Identifier</param>
        /// <param name="item">TakeoutUserBucketFilesManifestItem</param>
        /// <param name="topLevelFolder">Top Level Folder</param>
        /// <returns>If document is processed successfully then true , otherwise false</returns>
        public bool ProcessDocument(IUserStatistics statistics, string id, GoogleTakeoutUserBucketFilesManifestItem item, InternalDocument topLevelFolder)
        {
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));
            ThrowIf.Argument.IsNull(item, nameof(item));

            var hash = item.ContentHash;
            var fileName = ZipHelper.StripEntryPrefix(item.LocalFileName);

            var mimeType = StringUtil.GetMimeTypeFromExtension(StringUtil.GetExtensionSafe(fileName));
            // Manifest entries whose source URL carries the folder suffix describe folders, not
            // files, and are not exported as documents.
            if (item.SourceURL.EndsWith(GOOGLE_TAKEOUT_FOLDER_ID_SUFFIX) )
            {
                Logger.Debug("document skipped {id}", id);
                return false;
            }

            // apply document filter
            var documentToFilter = DocumentFilter.GetDocumentToFilter( id, this._user.ImportName, true, fileName, DateTime.UtcNow, DateTime.UtcNow, mimeType);
            if (!DocumentFilter.CheckDocumentRules(this._configuration, documentToFilter))
            {
                Logger.Debug("document skipped {id}", id);
                return false;
            }


            Tuple<string, string> parent_folders = this.SplitFilePath(fileName);
            Logger.Debug("Document title : {name}, Parent Folder: {parent}", parent_folders.Item2, parent_folders.Item1);

            if (this._configuration.DocumentsTopLevelFolder == false && string.IsNullOrEmpty(parent_folders.Item2))
            {
                return false;
            }

            // A missing size counts as zero for the history comparison and for the document.
            var ItemSize = (long)(item.Size ?? 0);

            bool forceRemigration;
            if (this.IsExportRequired(id, ItemSize, hash, statistics, out forceRemigration))
            {
                return false;
            }
            // The manifest's file name becomes the stream location, where zip items use their
            // entry index. The local file name becomes the title.
            AddFolderToProcessDetailsForSCP(id, item.LocalFileName, hash, DateTime.UtcNow, DateTime.UtcNow,
                parent_folders.Item2, topLevelFolder, item.FileName, forceRemigration, ItemSize);

            bool success = base.Save(statistics);

            if (success == true)
            {
                Logger.Trace("Document : {doc}", this._document);
                ItemResult.SaveDocumentExportResult(this._configuration, statistics, id, this._userId, "Google Takeout Document Exported - name : " + fileName, null, 200, null);
            }

            return success;
        }


        private string CreateTemporaryLocalFilePath()
        {
            return Path.Combine(this._configuration.GoogleTakeoutTemporaryLocalStorageExport, Guid.NewGuid().ToString());
        }
        private void SaveStreamToFile(Stream stream, string path)
        {
            // A 65536-byte copy buffer (16 * 4096).
            byte[] buffer = new byte[16 * 0x1000];

            // CreateNew throws if the file exists. Paths from CreateTemporaryLocalFilePath are
            // unique per call.
            using (FileStream file = new FileStream(path, FileMode.CreateNew))
            {
                Int32 bytes;
                while ((bytes = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    file.Write(buffer, 0, bytes);
                }

                file.Flush();
                file.Close();
            }
        }

        /// <summary>
        /// Read entire stream
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <returns>Byte Array</returns>
        public static byte[] ReadStream(Stream stream)
        {
            byte[] buffer = new byte[16 * 0x1000];
            using (MemoryStream ms = new MemoryStream())
            {
                // The stream is rewound first, so it must support seeking. The whole stream is
                // read regardless of its current position.
                stream.Seek(0, SeekOrigin.Begin);

                Int32 bytes;
                while ((bytes = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, bytes);
                }
                return ms.ToArray();
            }
        }


        // firstInChain (if null - then this is first doc in chain)

        private void AddFolderToProcessDetails(String id, String title, bool isFolder, String hash,
            DateTime creationTimeUtc, DateTime lastWriteTime, String parents, long zipFileIndex, InternalDocument firstInChain,
            long size, bool forceRemigration, byte[] fileBytes, String mime, String extenation)
        {
            this._document = new InternalDocument(this._configuration, this._user.ImportName)
            {
                Id = id,
                Title = title,
                IsFolder = isFolder,
                MimeType = (isFolder) ? string.Empty : mime ?? "application/octet-stream",
                Hash = hash,
                FileName = title,
                Extension = extenation ?? string.Empty,
                FileSize = size,
                OriginalLocation = id,
                IsGoogleDocument = false,

                StreamType = DocumentLocationType.InternalBucket,

                StreamLocation = (isFolder) ? string.Empty : zipFileIndex.ToString(),

                LastModified = lastWriteTime,
                Created = creationTimeUtc,
                FileBytes = fileBytes ?? new byte[0],
                ForceRemigration = forceRemigration,
            };

            // The document must be assigned before this call, because resolving a top-level parent
            // clears the document's parent list as a side effect.
            var parentFolderIdWithUser = this.GetParentFolderId(parents, firstInChain);

            if (!String.IsNullOrEmpty(parentFolderIdWithUser))
            {
                this._document.ParentFolders = new List<string>() { parentFolderIdWithUser };
            }

            // Parent ids are adjusted only after the parent list is final. With no parent this
            // receives the emptied or default list.
            InternalDocument.SetParentFolderIds(this._configuration, this._document.ParentFolders, this._user);
            this._document.FolderNames = InternalDocument.SetFolderNames(this._configuration, new List<string>() { parents }, this._user);


            // Set owner from ACL
            var aclOwner = this._document.AclList.FirstOrDefault(k => k.Role.Equals(TAKEOUT_ACL_OWNER));

            if (aclOwner != null)
            {
                this._document.OwnerEmail = aclOwner.User;

                // With this setting the owner address is cleared, and the owner entry is given the
                // organiser role in its place.
                if (this._configuration.DocumentsSetMigratingUserAsOwner)
                {
                    // reset the owner email, can use service account to migrate data
                    this._document.OwnerEmail = string.Empty;

                    // Set ownership to MigratingUser account
                    aclOwner.Role = GTAKEOUT_ACCESS_ROLE_ORGANISER;
                }
            }
        }

        private void AddFolderToProcessDetailsForSCP(string id, string title,
            string hash, DateTime creationTimeUtc, DateTime lastWriteTime, string parents, InternalDocument firstInChain,
            string urlFilePath, bool forceRemigration, long itemSize)
        {
            this._document = new InternalDocument(this._configuration, this._user.ImportName)
            {
                Id = id,
                Title = title,
                IsFolder = false,
                MimeType = "application/octet-stream",
                Hash = hash ?? string.Empty,
                FileName = title,
                Extension = string.Empty,
                FileSize = itemSize,
                OriginalLocation = id,
                IsGoogleDocument = false,

                StreamType = DocumentLocationType.InternalBucket,
                StreamLocation = urlFilePath,

                LastModified = lastWriteTime,
                Created = creationTimeUtc,
                FileBytes = new byte[] { },
                ForceRemigration = forceRemigration,
            };

            var parentFolderIdWithUser = this.GetParentFolderId(parents, firstInChain);

            if (!String.IsNullOrEmpty(parentFolderIdWithUser))
            {
                this._document.ParentFolders = new List<string>() { parentFolderIdWithUser };
            }

            InternalDocument.SetParentFolderIds(this._configuration, this._document.ParentFolders, this._user);
            this._document.FolderNames = InternalDocument.SetFolderNames(this._configuration, new List<string>() { parents }, this._user);

            // Set owner from ACL
            var aclOwner = this._document.AclList.FirstOrDefault(k => k.Role.Equals(TAKEOUT_ACL_OWNER));

            if (aclOwner != null)
            {
                this._document.OwnerEmail = aclOwner.User;

                if (this._configuration.DocumentsSetMigratingUserAsOwner)
                {
                    // reset the owner email, can use service account to migrate data
                    this._document.OwnerEmail = string.Empty;

                    // Set ownership to MigratingUser account
                    aclOwner.Role = GTAKEOUT_ACCESS_ROLE_ORGANISER;
                }
            }
        }

        private bool IsExportRequired(string id, long fileSize, string hash, IUserStatistics statistics, out bool forceRemigration)
        {
            // The history lookup yields a stored value that is compared with the hash and size to
            // decide on re-migration.
            var migrationWorkerManager = global::mireza.Common.DI.DIProvider.Resolve<IMigrationHistoryWorkerManager>();
            migrationWorkerManager.HadHistoryResult(this._configuration, this._user.ImportName, id, out var timeStamp);

            // A false result means the stored history matches. The item is recorded as already
            // migrated and skipped.
            forceRemigration = FileUtils.ForceRemigration(this._configuration, id, timeStamp, hash, fileSize, false, false, false);

            if (forceRemigration == false)
            {
                Logger.Debug("Document previously exported - skipping item {filePath}", id);
                ItemResult.SaveAlreadyMigratedResult(this._configuration, statistics, id, this._user.ImportName, MessageType.Document,
                    true, true, "successful import in previous execution");
                return true;
            }

            Logger.Debug("Document being re-migration - {filePath},{hash},{historyHash}", id, hash, timeStamp);

            return false;
        }

        /// <summary>
        /// Splits a path into its last segment and the joined remainder, so a path of segments A,
        /// B, C gives (C, A + separator + B). A path without the separator gives (path, empty
        /// string).
        /// </summary>
        private Tuple<string, string> SplitFilePath(String path)
        {
            var splitpath = this.ToSplitArray(path, TAKEOUT_PATH_SEPARATOR);
            if (splitpath.Length > 1)
            {
                IEnumerable<string> file = splitpath.Take(splitpath.Length - 1);

                // Item1 = file name
                // Item2 = containing folders
                return new Tuple<string, string>(splitpath[splitpath.Length - 1], String.Join(TAKEOUT_PATH_SEPARATOR, file));
            }

            // Item1 = file name
            // Item2 = containing folders
            return new Tuple<string, string>(path, string.Empty);
        }

        private string GetFolderId(string folderPath)
        {
            if (this._processedFolderIds.ContainsKey(folderPath))
            {
                Logger.Trace("Using Parrent in processed folder list - {parentFolder},{parentFolderId}", folderPath, this._processedFolderIds[folderPath]);
                return this._processedFolderIds[folderPath];
            }

            // Unknown folders get the path followed by the separator and the import name as their
            // id. Ids are therefore unique per user.
            return folderPath + TAKEOUT_PATH_SEPARATOR + this._user.ImportName;
        }

        private string GetParentFolderId(string parentFolder, InternalDocument firstInChain)
        {
            if (this._processedFolderIds.ContainsKey(parentFolder))
            {
                Logger.Trace("Using Parrent in processed folder list - {parentFolder},{parentFolderId}", parentFolder, this._processedFolderIds[parentFolder]);
                return this._processedFolderIds[parentFolder];
            }

            // if no parent provided and we are exporting a folder -
            // then it is first in the chain and hence is top level
            if (firstInChain != null && String.IsNullOrEmpty(parentFolder))
            {
                Logger.Trace("Parrent Folder is Top Level - {parentFolder}", firstInChain.Id);
                return firstInChain.Id;
            }
            else
            {
                var parentFolderId = string.Empty;
                if (!string.IsNullOrEmpty(parentFolder))
                {
                    parentFolderId = parentFolder + TAKEOUT_PATH_SEPARATOR + this._user.ImportName;
                }
                else // if no hashed otherParentFolder, then it is top level
                {
                    // No parent at all means top level. The document's parent list is emptied
                    // here, not returned.
                    this._document.ParentFolders = new List<string>(0);
                }

                return parentFolderId;
            }
        }


        private string[] ToSplitArray(string path, string splitString)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new string[0];
            }

            if (!(path.Contains(splitString)))
            {
                // there is no path so just return the log/mailbox name
                return new string[] { path };
            }

            // Empty segments are dropped, so leading, trailing or doubled separators vanish, and a
            // rejoined path can differ from the input.
            return path.Split(new string[] { splitString }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}

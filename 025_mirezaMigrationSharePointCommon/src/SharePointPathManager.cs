/*
 * Turns source documents into SharePoint destination paths that stay within a 400-character limit,
 * counted together with the site's server-relative URL. Initialise hands in the folder map and
 * list id; GetFailedTruncateFolder and AssignForceMigrationFolders read and change that map, so
 * Initialise must run first. GetFolderPath gets a folder's parent path, fits it through
 * GetExistingValidPathForFolder, and returns the adjusted set of existing parent folders. When a
 * path cannot fit and an orphaned-items folder is configured, GetFolderPath returns null and
 * raises ShouldCreateFailedTruncateFolder, and GetFailedTruncateFolder then registers an orphan
 * folder. GetEmailPath validates and truncates attachment paths the same way, and the length
 * checks run under a static lock that all instances share.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace mireza.Migration.SharePoint.Common
{
    public partial class SharePointPathManager : ISharePointPathManager
    {
        /// <summary>
        /// Limit on the length of the server-relative URL, without its leading slash, plus the item
        /// path; both the folder and the file length checks compare against it.
        /// </summary>
        private const int UriMaxPathLength = 400;
        private static readonly Logger log = LogManager.GetLogger(nameof(SharePointPathManager));
        /// <summary>
        /// Static, so every instance shares one lock; setting the truncator's MaxPath, truncating,
        /// the unique-name search and the length checks run under it.
        /// </summary>
        private static readonly object Locker = new object();
        private readonly Configuration configuration;
        private readonly IOneDriveConfig oneDriveConfig;
        private readonly ISharePointOnlinePathValidator validator;
        private readonly PathTruncator truncator;
        private readonly string userId;
        /// <summary>
        /// Holds the map passed to Initialise by reference, so dot-renames and the added orphan
        /// folder are visible to the caller; it is null until Initialise runs.
        /// </summary>
        private Dictionary<string, InternalDocument> destinationFolders;
        /// <summary>
        /// Original locations of folders whose truncated path still exceeded the limit and were
        /// sent to orphan handling.
        /// </summary>
        private readonly ConcurrentHashSet<string> forceMigrateFolders = new ConcurrentHashSet<string>();
        /// <summary>
        /// Paths already handed out by GenerateUniqueItemPath in this instance, so that method does
        /// not offer the same path twice even before either item is imported.
        /// </summary>
        private readonly HashSet<string> validatedPaths = new HashSet<string>();
        private Guid listUniqueId;
        /// <summary>
        /// Loaded only for Teams sites and null otherwise; IsChannelFolder checks for null.
        /// </summary>
        private readonly List<InternalChannelFileSystemInfo> channelsFileSystemInfo;
        private readonly bool IsMicrosoftTeam;
        private bool shouldCreateFailedTruncateFolder;

        /// <summary>
        /// Rejects a null configuration or OneDrive config and an empty user id or list id, then
        /// builds this user's validator and truncator.
        /// </summary>
        public SharePointPathManager(Configuration configuration, string userId, IOneDriveConfig oneDriveConfig, Guid listUniqueId, bool isMicrosoftTeam)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsNull(oneDriveConfig, nameof(oneDriveConfig));
            ThrowIf.Argument.IsEmpty(listUniqueId, nameof(listUniqueId));

            this.listUniqueId = listUniqueId;

            this.validator = new SharePointOnlinePathValidator(configuration, userId);
            this.configuration = configuration;
            this.userId = userId;
            this.truncator = new PathTruncator(configuration, userId);
            this.oneDriveConfig = oneDriveConfig;
            this.IsMicrosoftTeam = isMicrosoftTeam;

            if (this.IsMicrosoftTeam) {
                this.channelsFileSystemInfo = ChannelFileSystemInfoHelper.GetChannelsFileSystemInfo(this.configuration, this.userId);
            }
        }

        /// <summary>
        /// Set to true by GetExistingValidPathForFolder when a folder is sent to orphan handling;
        /// nothing in this class sets it back to false.
        /// </summary>
        public bool ShouldCreateFailedTruncateFolder
        {
            get => this.shouldCreateFailedTruncateFolder;
            set => this.shouldCreateFailedTruncateFolder = value;
        }

        #region IDisposable Methods

        /// <summary>
        /// Clears the path truncator.
        /// </summary>
        public void Clear()
        {
            this.truncator?.Clear();
        }

        /// <summary>
        /// Used by CreateOrphanedFolderDocument and MoveToOrphanFolder, so the orphan folder and
        /// documents moved into it take their id from the same source.
        /// </summary>
        public static string GetOrphanFolderId(Configuration configuration, UserConfiguration userConfiguration)
        {
            return FolderUtils.GenerateOrphanFolderId(configuration, userConfiguration);
        }

        public static string GetOrphanFolderName(Configuration configuration, UserConfiguration userConfiguration)
        {
            return MessageLabelHelper.GetReplacedOrphanFolder(configuration, userConfiguration);
        }

        /// <summary>
        /// Releases the current instance's unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.truncator?.Dispose();
        }

        #endregion IDisposable Methods

        /// <summary>
        /// Return full path for current attachment(email) based on settings and available information.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>SharePointStructureManager.SharePointEmailAttachmentOutput object with path depend on settings.</returns>
        /// <exception cref="InvalidOperationException">Email attachments are only supported by the email importer</exception>
        public SharePointPathManagerEmailAttachmentOutput GetEmailPath(InternalDocument document)
        {
            ThrowIf.Argument.IsNull(document, nameof(document));

            // Only email and conversation-email attachments are accepted; any other stream type
            // throws.
            if (document.StreamType != DocumentLocationType.EmailAttachment && document.StreamType != DocumentLocationType.ConversationsEmailAttachment)
            {
                throw new InvalidOperationException("Email attachments are only supported by the email importer");
            }

            // Splits the source path into folder names and drops empty segments, so leading,
            // trailing or doubled slashes do not produce blank folders.
            var parentFolders = SharePointHelper.GetPath(this.configuration, document).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var path = string.Empty;
            var outputPath = string.Empty;
            outputPath = string.Empty;
            // Each pass validates the raw prefix built so far and truncates it with flag true,
            // e.g. for "a/b" it handles "/a" and then "/a/b". Only the last result stays in
            // outputPath. With no folders, outputPath stays empty and the file ends up at "/" plus
            // its name.
            foreach (var folder in parentFolders)
            {
                path = path + "/" + folder;
                var validForderPath = this.validator.ValidPath(path);
                outputPath = this.truncator.Truncate(validForderPath, true);
            }

            // The name is validated against the final folder path. The joined path is then
            // truncated again with flag false, so the name itself may be shortened before it is
            // split back into folder and file.
            var outputFileName = this.validator.ValidFile(document.FileName, outputPath);
            outputPath = outputPath + "/" + outputFileName;
            outputPath = this.truncator.Truncate(outputPath, false);

            string outputFolderPath = null, outputFile = null;
            PathHelper.GetPathParts(outputPath, out outputFolderPath, out outputFile);

            return new SharePointPathManagerEmailAttachmentOutput
            {
                FileName = outputFile,
                FolderPath = outputFolderPath
            };
        }

        public List<InternalDocument> GetFailedTruncateFolder(UserConfiguration userConfiguration)
        {
            // The orphan folder's OriginalLocation equals its generated id, so the map gets it at
            // most once per id; later calls find the key and skip the add.
            var failedTruncationFolder = this.CreateOrphanedFolderDocument(userConfiguration);
            if (!this.destinationFolders.ContainsKey(failedTruncationFolder.OriginalLocation))
            {
                this.destinationFolders.Add(failedTruncationFolder.OriginalLocation, failedTruncationFolder);
            }

            // The returned document is a second instance built the same way, not the one stored in
            // the map.
            return new List<InternalDocument> { this.CreateOrphanedFolderDocument(userConfiguration) };
        }

        /// <summary>
        /// Return full path for current folder(document) based on settings and available information.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>SharePointStructureManager.SharePointFolderOutput object with path depend on settings.</returns>
        public SharePointPathManagerFolderOutput GetFolderPath(InternalDocument document)
        {
            ThrowIf.Argument.IsNull(document, nameof(document));

            // Only folders are accepted; file documents throw.
            if (!document.IsFolder)
            {
                throw new InvalidOperationException("Documents are only supported by the documents importer");
            }

            // Works out the re-migration flag, and the id of the imported item when one was found,
            // before any path work.
            var forceMigration = this.ShouldForceRemigration(document, out var listItemId, out var id);
            var existingDestinationFolder = new Dictionary<string, InternalDocument>(StringComparer.OrdinalIgnoreCase);
            var destinationParentFolderPathsToCheck = new List<string>();
            var parentFolders = new List<string>();
            // The three empty collections are handed to the parent lookup along with the document.
            // The returned path has its slashes trimmed at both ends.
            var forcedFolderPath = this.GetPathParentsForced(document, existingDestinationFolder, destinationParentFolderPathsToCheck, parentFolders)?.Trim('/');

            // The longest collected parent path is passed to the truncator as a hint; it is null
            // when none was collected.
            var forceMigrateFolderPath = parentFolders.OrderByDescending(p => p.Length).FirstOrDefault();

            // A null result means the path could not be made to fit and went to orphan handling,
            // or no parent path was available.
            var destinationParentFolderPath = this.GetExistingValidPathForFolder(forcedFolderPath, forceMigrateFolderPath, document);

            // With no orphaned-items folder configured there is nowhere to put such a folder, so a
            // null path is an error here.
            if (string.IsNullOrEmpty(this.configuration.OrphanedItemsFolder) && destinationParentFolderPath is null)
            {
                throw new SharePointImporterException("Documents folder do not support Top Level Folder maximum length is 400 characters.");
            }

            // If the destination parent folder path is null, we don't need to migrate.
            if (destinationParentFolderPath is null)
            {
                return null;
            }

            var replacePath = new Dictionary<string, string>();
            // Each recorded parent path is checked again on its own, longest first. Changed paths
            // are collected first and applied after the loop, because a dictionary cannot be
            // modified while it is being enumerated.
            foreach (var existing in existingDestinationFolder.OrderByDescending(p => p.Key.Length))
            {
                var existingPath = existing.Key;
                // No truncation hint is passed here; this call can also throw, or send the folder
                // to orphan handling, when the path is too long.
                var path = this.GetExistingValidPathForFolder(existing.Key, null, document);
                if (!existingPath.Equals(path)) replacePath.Add(existing.Key, path);
            }

            foreach (var replace in replacePath)
            {
                // Moves the document to its adjusted key; a null adjusted path drops the entry.
                if (existingDestinationFolder.ContainsKey(replace.Key))
                {
                    var doc = existingDestinationFolder[replace.Key];
                    existingDestinationFolder.Remove(replace.Key);

                    if (replace.Value != null)
                        existingDestinationFolder.Add(replace.Value, doc);
                }
            }

            // PathDocuments is filled shortest key first, so parents come before their children.
            // ToDictionary uses the default case-sensitive comparer, not the ignore-case one used
            // while collecting.
            return new SharePointPathManagerFolderOutput()
            {
                Id = id,
                ForceMigration = forceMigration,
                Path = destinationParentFolderPath,
                PathDocuments = existingDestinationFolder.OrderBy(p => p.Key.Length).ToDictionary(p => p.Key, p => p.Value)
            };
        }

        /// <summary>
        /// Sets the shared folder map and replaces the constructor's list id. Unlike the
        /// constructor, it does not reject an empty list id.
        /// </summary>
        public void Initialise(Dictionary<string, InternalDocument> folderMap, Guid listUniqueId)
        {
            ThrowIf.Argument.IsNull(folderMap, nameof(folderMap));

            this.destinationFolders = folderMap;
            this.listUniqueId = listUniqueId;
        }
        /// <summary>
        /// Looks the document up among imported items of the current list, by original location or
        /// document id.
        /// </summary>
        public bool TryGetFolderFileByOriginalLocation(InternalDocument document, out InternalSharePointItemImport item)
        {
            return InternalSharePointItemImportHelper.TryGetFolderFileByOriginalLocationOrDocumentId(this.configuration, this.userId, this.listUniqueId, document, out item);
        }

        /// <summary>
        /// A null or empty id, or the path separator itself, counts as the root.
        /// </summary>
        private static bool IsParentFoldersUnsplittable(string s)
        {
            if (string.IsNullOrEmpty(s) || s.Equals(Resources.PathSeparator, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the parent folders in list order and builds each destination path under the one
        /// before. Every validated path is recorded with its folder document in
        /// existingDestinationFolder. On return, path holds the last validated path, or is
        /// unchanged when there were no parents.
        /// </summary>
        private void AssignForceMigrationFolders(Dictionary<string, InternalDocument> existingDestinationFolder, List<string> parentFoldersToCheck, ref string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                // Check to see whether the destination parent folder path exists
                this.validator.PathExistsInDestination(path.EnsureStartsWithSlash());
            }

            var currentPath = path;
            var validPath = string.Empty;
            foreach (var checkFolder in parentFoldersToCheck)
            {
                // Each key must exist in the folder map, or the indexer throws
                // KeyNotFoundException.
                var folder = this.destinationFolders[checkFolder];
                var parentFolderPath = currentPath + "/" + folder.FileName;
                validPath = this.validator.ValidPath(parentFolderPath);
                // Looks for an already imported item at the validated path, in the form without
                // leading or trailing slashes.
                var item = InternalSharePointItemImportHelper.GetByPath(this.configuration, this.userId, this.listUniqueId, validPath?.Trim('/'));

                // True when an item without an original location, or with a different one, already
                // holds that path.
                if (IsInValidDestinantionFolder(item, checkFolder))
                {
                    var folders = validPath?.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    var folderName = folders?.LastOrDefault();

                    var isMicrosoftTeam = false;
                    // Destination-path folders, top-level folders and Teams channel folders keep
                    // their names; any other folder that clashes is renamed.
                    if (!folder.IsDestinationFolderPath && !folder.IsTopLevelFolder)
                    {
                        isMicrosoftTeam = IsChannelFolder(folders, folderName);
                        if (!isMicrosoftTeam)
                        {
                            // Puts a dot before the name in the shared map and restarts the whole
                            // walk from the original path, so the new name is checked again. Each
                            // further clash adds another dot, e.g. "Docs", ".Docs", "..Docs".
                            // Paths recorded before the restart are kept, and the ContainsKey
                            // check stops them being added twice.
                            this.destinationFolders[checkFolder].FileName = "." + folderName;
                            log.Debug("Folder {0} already exists in target: '{1}' {2} '{3}'", item.Path, checkFolder, "CheckLocation", item.DocumentOriginalLocation);
                            this.AssignForceMigrationFolders(existingDestinationFolder, parentFoldersToCheck, ref path);
                            return;
                        }
                    }

                    if (isMicrosoftTeam)
                    {
                        log.Trace("Channel is verified, folderName = {0}", folderName);
                    }

                    if (folder.IsDestinationFolderPath)
                    {
                        log.Trace("Destination folder is verified, folderName = {0}", folderName);
                    }

                    if (folder.IsTopLevelFolder)
                    {
                        log.Trace("Top folder is verified, folderName = {0}", folderName);
                    }
                }
                // A null validated path is skipped, and a path already recorded, for example
                // before a rename, is not added again.
                if (validPath != null && !existingDestinationFolder.ContainsKey(validPath))
                {
                    log.Trace("Populate existing folder '{0}'", validPath);
                    existingDestinationFolder.Add(validPath, folder);
                }

                // currentPath moves forward for every parent, also one whose validated path was
                // already recorded by an earlier pass, so the next parent is built under it.
                currentPath = parentFolderPath;
            }

            if (!string.IsNullOrEmpty(validPath))
            {
                path = validPath;
            }
            log.Trace("Generated destination folder path '{0}' after assigning missing folders.", path);
        }

        /// <summary>
        /// False when no item exists at the path. Otherwise true, unless the item came from exactly
        /// this original location, compared case-sensitively.
        /// </summary>
        private static bool IsInValidDestinantionFolder(InternalSharePointItemImport importItem, string parenFolderValue)
        {
            return importItem is not null && (string.IsNullOrEmpty(importItem.DocumentOriginalLocation)
                    || !parenFolderValue.Equals(importItem.DocumentOriginalLocation));
        }

        /// <summary>
        /// True only on a Teams site with channel data loaded, when the path is a single segment
        /// whose name matches a channel display name ignoring case, e.g. "/General" against channel
        /// "general".
        /// </summary>
        private bool IsChannelFolder(string[] folders, string folderName)
        {
            return this.IsMicrosoftTeam && folders != null && this.channelsFileSystemInfo != null && folders.Length == 1 && this.channelsFileSystemInfo.Any(p => !string.IsNullOrEmpty(p.DisplayName) && p.DisplayName.Equals(folderName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Searches for a file name whose path is free: held by no imported item, or by one from
        /// parentFoldersHashKey, and not yet handed out by this method. Each clash adds an
        /// underscore before the extension, e.g. "report.docx", "report_.docx", "report__.docx".
        /// The path it settles on is recorded in validatedPaths.
        /// </summary>
        private string GenerateUniqueItemPath(string path, string parentFoldersHashKey)
        {
            var folderPath = path.EnsureStartsWithSlash();
            string parent = null, fileName = null;
            PathHelper.GetPathParts(folderPath, out parent, out fileName);
            var builder = new StringBuilder();
            // builder keeps the base name without its extension, and underscores build up on it
            // from pass to pass.
            _ = builder.Append(fileName.GetFileNameWithoutExtensionSafe());
            var extension = StringUtil.GetExtensionSafe(fileName);
            folderPath = folderPath.Trim('/');

            while (true)
            {
                var existingItem = InternalSharePointItemImportHelper.GetByPath(this.configuration, this.userId, this.listUniqueId, folderPath);
                if (existingItem is null && !this.validatedPaths.Contains(folderPath))
                {
                    fileName = builder + extension;
                    break;
                }

                // If this original location was imported before and the current path is held by an
                // item with a recorded origin, the earlier item's name is checked next instead.
                if (InternalSharePointItemImportHelper.TryGetItemByOriginalLocationOrDocumentId(this.configuration, this.userId, parentFoldersHashKey, this.listUniqueId, out var foundFolder))
                {
                    if (!string.IsNullOrEmpty(existingItem?.DocumentOriginalLocation))
                    {
                        fileName = foundFolder.Path.Split('/').LastOrDefault();
                        folderPath = parent + "/" + fileName;
                        folderPath = folderPath.Trim('/');
                    }
                }

                if ((existingItem is null || parentFoldersHashKey.Equals(existingItem.DocumentOriginalLocation, StringComparison.OrdinalIgnoreCase))
                    && !this.validatedPaths.Contains(folderPath))
                {
                    break;
                }

                _ = builder.Append('_');
                folderPath = parent + "/" + builder + extension;
                folderPath = folderPath.Trim('/');
            }

            this.validatedPaths.Add(folderPath);

            return fileName;
        }

        /// <summary>
        /// Acts only when delta drive migration is enabled; otherwise it returns false with
        /// listItemId 0 and id null. The query helper may set document.ForceRemigration itself when
        /// the hashes differ.
        /// </summary>
        private bool ShouldForceRemigration(
            InternalDocument document,
            out int listItemId,
            out string id)
        {
            listItemId = 0;
            id = null;

            if (this.configuration.DocumentsEnableDeltaDriveMigration)
            {
                var importedFile = this.ShouldForceRemigrationBySettingAndQuery(document);
                if (importedFile is not null)
                {
                    listItemId = importedFile.ListItemId;
                    id = importedFile.Id;
                }

                // A flagged file is re-migrated only when its imported item was found; without one
                // it falls through to false and is uploaded as new. Folders and unflagged files
                // return their own flag.
                if (!document.IsFolder && document.ForceRemigration)
                {
                    try
                    {
                        if (importedFile is not null)
                        {
                            log.Debug("File {0} is being re-migrated based on file hash {1}", document.OriginalLocation, document.Id);
                            listItemId = importedFile.ListItemId;
                            id = importedFile.Id;
                            return true;
                        }

                        log.Debug("File {0} does not exist in destination. It will be re-uploaded based on file hash", document.Id);
                    }
                    catch (Exception exception)
                    {
                        log.Warn("File {0}. Error {1}", document.Id, exception.Message);
                    }
                }
                else
                {
                    return document.ForceRemigration;
                }
            }

            return false;
        }

        /// <summary>
        /// Validates the file name under folderPath and checks the full path length.
        /// truncatedFolderPath is filled only when truncation is on and stays empty otherwise. With
        /// truncation on, an over-long path returns false or throws, as throwIfExceeded says; with
        /// truncation off it always throws.
        /// </summary>
        private bool TryGetValidFilePath(InternalDocument document, string folderPath, out string fileName, out string parentFolderPath, out string truncatedFolderPath, bool throwIfExceeded)
        {
            fileName = this.validator.ValidFile(document.FileName, folderPath);
            // The root "/" becomes an empty parent, so the joined path does not begin with two
            // slashes.
            parentFolderPath = folderPath.Equals("/") ? string.Empty : folderPath;
            truncatedFolderPath = string.Empty;

            if (this.configuration.SharePointTruncateFolder)
            {
                lock (Locker)
                {
                    // truncate path
                    this.truncator.MaxPath = UriMaxPathLength - this.oneDriveConfig.ServerRelativeUrl.Length - 1;
                    var truncatedPath = this.truncator.Truncate(parentFolderPath + "/" + fileName, false);
                    PathHelper.GetPathParts(truncatedPath, out truncatedFolderPath, out fileName);
                    // The truncated name is swapped for a unique one for this original location,
                    // and the length check below runs after that, since added underscores can push
                    // the path over again.
                    fileName = this.GenerateUniqueItemPath(truncatedPath, document.OriginalLocation);
                    // The URL loses its leading slash before joining, e.g. "/sites/hr", "/docs"
                    // and "a.txt" give "sites/hr/docs/a.txt".
                    var fullPath = this.oneDriveConfig.ServerRelativeUrl.TrimStart('/') + truncatedFolderPath + "/" + fileName;
                    if (fullPath.Length <= UriMaxPathLength)
                    {
                        return true;
                    }

                    if (!throwIfExceeded)
                    {
                        return false;
                    }

                    log.Warn("Full path {0} length {1} exceeded max length {2} after truncation", fullPath, fullPath.Length, UriMaxPathLength);
                    throw new SharePointImporterException($"Documents file path do not support maximum length, path is {fullPath.Length} characters.");
                }
            }

            lock (Locker)
            {
                var fullPath = this.oneDriveConfig.ServerRelativeUrl.TrimStart('/') + parentFolderPath + "/" + fileName;
                if (fullPath.Length <= UriMaxPathLength)
                {
                    return true;
                }

                log.Warn("Full path {0} length {1} exceeded max length {2}. Truncation not enabled", fullPath, fullPath.Length, UriMaxPathLength);
                throw new SharePointImporterException($"Documents file path do not support maximum length, path is {fullPath.Length} characters exceeded {UriMaxPathLength}.");
            }
        }

        /// <summary>
        /// Truncates a folder path, or takes it as is when truncation is off, and measures it
        /// together with the server-relative URL. Too long with truncation on: throws if no
        /// orphaned-items folder is set, otherwise records the folder, raises
        /// ShouldCreateFailedTruncateFolder and returns null. Too long with truncation off: always
        /// throws.
        /// </summary>
        private string GetExistingValidPathForFolder(string path, string forceMigrateFolderPath, InternalDocument document)
        {
            var originalFolderPath = path;
            var destinationParentFolderPath = string.Empty;

            if (this.configuration.SharePointTruncateFolder)
            {
                lock (Locker)
                {
                    // truncate path
                    destinationParentFolderPath = this.truncator.Truncate(originalFolderPath, true, forceMigrateFolderPath);
                    var length = this.oneDriveConfig.ServerRelativeUrl.TrimStart('/') + destinationParentFolderPath;
                    // Example: URL "sites/hr" (8 characters) with a 393-character path gives 401,
                    // which is over the limit.
                    if (length.Length > UriMaxPathLength)
                    {
                        log.Warn("Full path {0} length {1} exceeded max length {2}. Truncated path {3}", length, length.Length, UriMaxPathLength, originalFolderPath);

                        // We shove this folder into our orphaned account - only if the user properly setup a orphaned folder account
                        if (string.IsNullOrEmpty(this.configuration.OrphanedItemsFolder))
                        {
                            throw new SharePointImporterException($"Documents folder do not support Top Level Folder maximum length is {length.Length} characters.");
                        }

                        this.forceMigrateFolders.Add(document.OriginalLocation);
                        this.ShouldCreateFailedTruncateFolder = true;

                        return null;
                    }
                }
            }
            else
            {
                lock (Locker)
                {
                    var length = this.oneDriveConfig.ServerRelativeUrl.TrimStart('/') + originalFolderPath;
                    if (length.Length > UriMaxPathLength)
                    {
                        log.Warn("Full path {0} length {1} exceeded max length {2}. Truncation not enable for original path {3}", length, length.Length, UriMaxPathLength, originalFolderPath);
                        throw new SharePointImporterException($"Documents folder do not support Top Level Folder maximum length is {length.Length} characters exceeded {UriMaxPathLength}.");
                    }
                }
            }

            return this.configuration.SharePointTruncateFolder ? destinationParentFolderPath : originalFolderPath;
        }

        /// <summary>
        /// Builds an empty root-level folder document for orphaned items. Its id also serves as its
        /// original location, which is the key GetFailedTruncateFolder uses in the folder map.
        /// </summary>
        private InternalDocument CreateOrphanedFolderDocument(UserConfiguration userConfiguration)
        {
            var id = GetOrphanFolderId(this.configuration, userConfiguration);
            var folder = new InternalDocument(this.configuration, this.userId)
            {
                Title = GetOrphanFolderName(this.configuration, userConfiguration),
                FileName = GetOrphanFolderName(this.configuration, userConfiguration),
                ParentFolders = new List<string>() { Resources.PathSeparator },
                Id = id,
                OriginalLocation = id,
                OriginalUriLocation = "/",
                FileBytes = new byte[0],
                AclList = new List<AclItem>(),
                StreamType = DocumentLocationType.FakeJobSharePoint,
                IsFolder = true,
                SharePointDocumentLibraryTitle = new List<SharePointDocumentLibrary>(0),
                FolderNames = new List<string> { string.Empty }
            };
            _ = InternalDocument.SetFolderNames(this.configuration, folder.FolderNames, userConfiguration);
            _ = InternalDocument.SetParentFolderIds(this.configuration, folder.ParentFolders, userConfiguration);
            return folder;
        }

        /// <summary>
        /// Moves a document under the orphan folder: its folder names and parent ids become the
        /// single orphan entry. They then go through the same setters used for the orphan folder,
        /// and the results replace the lists.
        /// </summary>
        private void MoveToOrphanFolder(InternalDocument document, UserConfiguration userConfiguration)
        {
            document.FolderNames.Clear();
            document.ParentFolders.Clear();
            document.FolderNames.Add(GetOrphanFolderName(this.configuration, userConfiguration));
            document.ParentFolders.Add(GetOrphanFolderId(this.configuration, userConfiguration));
            document.FolderNames = InternalDocument.SetFolderNames(this.configuration, document.FolderNames, userConfiguration);
            document.ParentFolders = InternalDocument.SetParentFolderIds(this.configuration, document.ParentFolders, userConfiguration);
        }

        /// <summary>
        /// Returns the imported item, and marks the document for re-migration, only when that item
        /// has a non-empty hash that differs case-sensitively from the document's. A missing item,
        /// an equal or empty stored hash, or any exception gives null; exceptions are only logged.
        /// </summary>
        private InternalSharePointItemImport ShouldForceRemigrationBySettingAndQuery(InternalDocument document)
        {
            try
            {
                // Check if the document's original location already exists in Sharepoint and if the import file size is different (the hash isn't equal)
                _ = InternalSharePointItemImportHelper.TryGetItemByOriginalLocationOrDocumentId(this.configuration, this.userId, document.OriginalLocation, this.listUniqueId, out var existIt);

                if (!string.IsNullOrEmpty(existIt?.Hash) && !document.Hash.Equals(existIt.Hash))
                {
                    log.Debug("File {0} {1} is being re-migrated, file sizes differ (found in SharePoint setting). The type of this object is folder :{2}", document.Id, document.FileName, document.IsFolder ? "folder" : "document");
                    document.ForceRemigration = true;
                    return existIt;
                }
            }
            catch (Exception exception)
            {
                log.Debug("File {0} is being re-migrated, file sizes differ (error). Message: {1}", document.Id, exception.Message);
            }

            log.Debug("File {0} is being migrated, file sizes differ (otherwise)", document.Id);
            return null;
        }

        /// <summary>
        /// Get parent folder path for current folder(document)
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>SharePoint parents folder path</returns>
        private string GetPathParentsForced(InternalDocument document, Dictionary<string, InternalDocument> existingDestinationFolder, List<string> destinationParentFolderPathsToCheck, List<string> forceMigrateItem)
        {
            // Folders get their parents from GetFolderPathParents, which is handed the three
            // collections; the rest of this method handles files.
            if (document.IsFolder)
            {
                return this.GetFolderPathParents(document, existingDestinationFolder, destinationParentFolderPathsToCheck, forceMigrateItem);
            }

            // Files use the first parent in ParentFolders order that is either the root marker,
            // giving "/", or already imported, giving its stored path.
            foreach (var parentFolderId in document.ParentFolders)
            {
                if (IsParentFoldersUnsplittable(parentFolderId))
                {
                    return "/";
                }

                if (InternalSharePointItemImportHelper.TryGetItemByOriginalLocationOrDocumentId(this.configuration, this.userId, parentFolderId, this.listUniqueId, out var folderItem))
                {
                    log.Debug("Folder {0} is a a folder with shared id = {1} and has a path that is {2}", document.Id, document.IsFolder, folderItem.Path);
                    return folderItem.Path; // Get the first near Parent containing the destination path
                }
            }

            // Failing that, the alphabetically first non-empty folder name is looked up as the
            // path of an already migrated folder.
            var forceMigrate = string.Join("/", document.FolderNames.OrderBy(p => p).FirstOrDefault(p => !string.IsNullOrEmpty(p)));
            var nearParentFolder = InternalSharePointItemImportHelper.GetByPath(this.configuration, this.userId, this.listUniqueId, forceMigrate);
            if (nearParentFolder is not null)
            {
                log.Warn(
                    "{0} '{1}' inherits the path of an already migrated folder. Parent Folders '{2}', Destination '{3}'",
                    document.IsFolder ? "Folder" : "File",
                    document.Id,
                    string.Join(",", document.ParentFolders?.Select(p => p)),
                    nearParentFolder.Path);
                return nearParentFolder.Path;
            }

            log.Warn(
                "{0} '{1}' does not inherit the path of an already migrated folder. Parent Folders '{2}'",
                document.IsFolder ? "Folder" : "File",
                document.Id,
                string.Join(",", document.ParentFolders?.Select(p => p)));

            var configurationDestinationPath = this.configuration.UserConfigurations.Where(p => p.ImportName == this.userId).FirstOrDefault().DocumentsDestinationPath ?? string.Empty;
            var topLevelFolderDestinationPath = this.configuration.SharePointTopLevelFolder ?? string.Empty;

            // Last resort: the top-level folder and the user's documents destination path, trimmed
            // of spaces and slashes, e.g. " /Archive/" and "/hr" give "Archive/hr". Either one
            // alone is used by itself, and neither gives "/".
            if (!string.IsNullOrEmpty(configurationDestinationPath) && !string.IsNullOrEmpty(topLevelFolderDestinationPath))
            {
                return topLevelFolderDestinationPath.Trim(' ', '/') + "/" + configurationDestinationPath.Trim(' ', '/');
            }

            if (!string.IsNullOrEmpty(topLevelFolderDestinationPath))
            {
                return topLevelFolderDestinationPath.Trim(' ', '/');
            }
            if (!string.IsNullOrEmpty(configurationDestinationPath))
            {
                return configurationDestinationPath.Trim(' ', '/');
            }

            return "/";
        }
    }
}

/*
 * Abstract base for drive targets that builds a chain of destination folders from a
 * slash-separated path and rewrites a document's parent folder list so it lands under the chosen
 * destination. GetDestinationFolder picks the starting parent and calls ProcessExportPath, which
 * creates one folder per segment through the virtual CreateDestinationPathFolder and records the
 * first created folder in _destinationFolderRoot. SetParentFolders later reads that field together
 * with _topLevelFolderId, _topLevelFolderOrig and _destinationFolder to swap root or top-level
 * parent ids for destination ids. Of the protected fields, this class itself assigns only
 * _configuration, _user and _destinationFolderRoot.
 */
using mireza.Common;
using NLog;

using System;
using System.Collections.Generic;
using System.Linq;

using MelveVia.Grpc.Common.Models;

namespace mireza.Migration.Core
{
    public abstract class DriveBase : IDisposable
    {
        protected Configuration _configuration;

        protected string _userId;

        protected UserConfiguration _user;

        /// <summary>
        /// When non-empty, SetParentFolders moves children of the root or top-level folders under
        /// this folder id.
        /// </summary>
        protected string _destinationFolder;

        /// <summary>
        /// Id of the folder that ProcessExportPath created directly under the starting parent;
        /// SetParentFolders treats a document with this id as the top of the destination tree.
        /// </summary>
        protected string _destinationFolderRoot;

        /// <summary>
        /// When set, this is the starting parent instead of "root", and it replaces rootId or
        /// _topLevelFolderOrig in parent lists.
        /// </summary>
        protected string _topLevelFolderId;

        /// <summary>
        /// A parent id that SetParentFolders removes and replaces with _destinationFolder or
        /// _topLevelFolderId.
        /// </summary>
        protected string _topLevelFolderOrig;

        protected DriveBase(Configuration configuration, UserConfiguration user)
        {
            // Both arguments are checked before any field is assigned, so a constructed instance
            // never holds a null configuration or user.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(user, nameof(user));

            _configuration = configuration;
            _user = user;
        }

        private static readonly Logger logger = LogManager.GetLogger("DRIVE");

        #region Destination Folder

        /// <summary>
        /// Returns the id of the deepest folder created, or an empty string for an empty path or on
        /// any exception, which is logged. For example, "A/B" creates A under the starting parent
        /// and B under A, then returns B's id.
        /// </summary>
        public string GetDestinationFolder(string path)
        {
            try
            {
                // The same id goes in as parent and as root, so ProcessExportPath can recognise
                // the first level.
                var curFolderId = !string.IsNullOrEmpty(_topLevelFolderId)
                    ? _topLevelFolderId : "root";

                return ProcessExportPath(path, curFolderId, curFolderId);
            }
            catch (Exception e)
            {
                logger.Error(e, "Error getting the Google Destination folder {0} : {1}", path, e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Recursive: it creates the first segment under parentID, then recurses on the remaining
        /// segments with the new folder as parent. For example, "Exports/Mail/Inbox" creates
        /// Exports, then Mail, then Inbox, and returns Inbox's id.
        /// </summary>
        protected string ProcessExportPath(string path, string parentID, string rootFolderId)
        {
            if (path?.Length > 0)
            {
                var nextFolder = path.Split(new[] { '/' });
                // A fresh GUID serves as both Id and OriginalLocation of the folder document
                // passed to the creator.
                var uuid = Guid.NewGuid().ToString();
                var document = new InternalDocument
                {
                    Title = nextFolder[0],
                    FileName = nextFolder[0],
                    ParentFolders = new List<string> { parentID },
                    Id = uuid,
                    OriginalLocation = uuid,
                    IncrementItemStats = false,
                    IsFolder = true,
                    Created = DateTime.UtcNow,
                    LastModified = DateTime.UtcNow,
                    IsDestinationFolderPath = true,
                };

                var newFolderId = CreateDestinationPathFolder(document);

                // Only the first level matches, because deeper calls pass the newly created id as
                // parentID.
                if (string.Equals(parentID, rootFolderId))
                {
                    _destinationFolderRoot = newFolderId;
                }

                if (nextFolder.Length > 1)
                {
                    // The remaining segments are rejoined with "/" so the next call sees a shorter
                    // path.
                    return ProcessExportPath(string.Join("/", nextFolder.Skip(1)), newFolderId, rootFolderId);
                }

                return newFolderId;
            }

            return string.Empty;
        }

        /// <summary>
        /// The base implementation returns an empty string, which makes each deeper level's parent
        /// empty; derived classes override it to create the folder and return its id.
        /// </summary>
        protected virtual string CreateDestinationPathFolder(InternalDocument document)
        {
            return string.Empty;
        }

        #endregion

        /// <summary>
        /// Mutates the document's ParentFolders in place and returns the same instance. The checks
        /// run in order: the top-level folder is left as is, then the destination root, then the
        /// destination-folder swap, then the top-level swap and the "~" cleanup. For example, with
        /// only _destinationFolder set to "D", parents ["root"] become ["D"].
        /// </summary>
        public InternalDocument SetParentFolders(InternalDocument document, string rootId)
        {
            // The top-level folder itself keeps its parents unchanged.
            if (!string.IsNullOrEmpty(_topLevelFolderId)
            && document.Id.Equals(_topLevelFolderId))
            {
                return document;
            }

            var tld = string.Equals(document.Id, _destinationFolderRoot);

            // The destination root folder returns early; it is only moved from rootId to
            // _topLevelFolderId when a top-level id exists.
            if (tld)
            {
                if (!string.IsNullOrEmpty(_topLevelFolderId))
                {
                    document.ParentFolders.Remove(rootId);
                    document.ParentFolders.Add(_topLevelFolderId);
                }

                return document;
            }
            else if (!string.IsNullOrEmpty(_destinationFolder))
            {
                // Any of the three source ids is removed and _destinationFolder is added once.
                if (document.ParentFolders.Contains(rootId) ||
                    document.ParentFolders.Contains(_topLevelFolderId) ||
                    document.ParentFolders.Contains(_topLevelFolderOrig))
                {
                    document.ParentFolders.Remove(rootId);
                    document.ParentFolders.Remove(_topLevelFolderId);
                    document.ParentFolders.Remove(_topLevelFolderOrig);
                    document.ParentFolders.Add(_destinationFolder);
                }
            }

            if (string.IsNullOrEmpty(_destinationFolder)
            && !string.IsNullOrEmpty(_topLevelFolderId))
            {
                // Root in this situation represent the top folder in destination
                // We need to replace the Top Level Folder from Source with this top folder in Destiation
                if (document.ParentFolders.Contains(rootId) || document.ParentFolders.Contains(_topLevelFolderOrig))
                {
                    document.ParentFolders.Remove(rootId);
                    document.ParentFolders.Remove(_topLevelFolderOrig);
                    document.ParentFolders.Add(_topLevelFolderId);
                }
            }

            // With no top-level id, parent ids containing "~" are all dropped and one replacement
            // is added; for example, ["~a","x"] with no destination folder becomes ["x", rootId].
            // This step also runs after the destination-folder swap above.
            if (string.IsNullOrEmpty(_topLevelFolderId))
            {
                if (document.ParentFolders.Any(o => o.Contains("~")))
                {
                    document.ParentFolders.RemoveAll(o => o.Contains("~"));

                    if (!string.IsNullOrEmpty(_destinationFolder))
                    {
                        document.ParentFolders.Add(_destinationFolder);
                    }
                    else
                    {
                        // Root in this situation represent the top folder in destination
                        document.ParentFolders.Add(rootId);
                    }
                }
            }

            return document;
        }

        #region IDisposable Support

        /// <summary>
        /// Set once by Dispose(bool); later calls do nothing.
        /// </summary>
        private bool disposedValue;

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Derived classes that hold resources override this method; the base only records that
        /// disposal happened.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }
        #endregion

    }
}

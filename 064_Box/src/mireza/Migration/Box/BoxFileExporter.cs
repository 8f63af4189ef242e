using System;
using System.Collections.Generic;
using System.Text;
using mireza.Common;
using mireza.Migration.Box.Models;
using mireza.Migration.Core;
using NLog;

namespace mireza.Migration.Box
{
    /// <summary>
    /// Builds one InternalDocument per Box file or web link, with its collaborations as ACLs, and
    /// saves it for the import monitor. A file's content is read later through the exporter's
    /// stream getter; a web link carries an Internet shortcut to its address.
    /// </summary>
    internal sealed class BoxFileExporter : ItemExporterBase, IDisposable
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(BoxFileExporter));

        public BoxFileExporter(Configuration configuration, UserConfiguration user, string messageId, MessageType messageType) : base(configuration)
        {
            this._messageId = messageId;
            this._messageType = messageType;
            this._user = user;
            this._userId = this._user.ImportName;
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Saves the item and returns true; any exception is logged and rethrown, so the caller
        /// records the failure.
        /// </summary>
        public bool ExportItem(BoxItem item, BoxCollection<BoxCollaboration> collaboration, UserStatistics statistics, bool isBoxNote, string readerIdentifier, bool forceRemigration)
        {
            try
            {
                var parentPath = ParentPath(item);
                var fileName = item.Name ?? item.Id;
                byte[] content = new byte[0];
                if (isBoxNote)
                {
                    // A web link becomes an Internet shortcut file that opens its address.
                    content = Encoding.UTF8.GetBytes("[InternetShortcut]\r\nURL=" + ((item as BoxWebLink)?.Url ?? string.Empty) + "\r\n");
                    fileName += ".url";
                }

                var extension = StringUtil.GetExtensionSafe(fileName);
                this._document = new InternalDocument(_configuration, _user.ImportName)
                {
                    Id = _messageId,
                    Title = item.Name,
                    IsFolder = false,
                    Hash = readerIdentifier,
                    FileName = fileName,
                    FileSize = isBoxNote ? content.Length : item.Size.GetValueOrDefault(),
                    MimeType = StringUtil.GetMimeTypeFromExtension(extension),
                    Extension = extension,
                    OriginalLocation = item.Id,
                    OriginalUriLocation = "box:" + item.BuiltPath,
                    ParentFolders = new List<string>() { item.Parent?.Id ?? string.Empty },
                    StreamType = isBoxNote ? DocumentLocationType.ByteArray : DocumentLocationType.FileContents,
                    LastModified = item.ContentModifiedAt ?? item.ModifiedAt ?? DateTimeUtility.EpochTime,
                    Created = item.ContentCreatedAt ?? item.CreatedAt ?? DateTimeUtility.EpochTime,
                    FileBytes = content,
                    OwnerEmail = item.OwnedBy?.Login,
                    ForceRemigration = forceRemigration,
                    AclList = GetAclList(collaboration),
                    SourceContentHash = item.Sha1 ?? string.Empty,
                    FolderNames = InternalDocument.SetFolderNames(_configuration, new List<string>() { parentPath }, _user)
                };
                InternalDocument.SetParentFolderIds(_configuration, _document.ParentFolders, _user);

                this.Save(statistics, true, null);
                Log.Debug("Box item saved: {0}", this._document);
            }
            catch (Exception exception)
            {
                Log.Warn(exception, "Box item {0} could not be exported: {1}", item?.Id, exception.Message);
                throw;
            }

            return true;
        }

        /// <summary>
        /// The names of the item's parent folders below the root ("All Files"), joined by '/'.
        /// </summary>
        private static string ParentPath(BoxItem item)
        {
            var names = new List<string>();
            if (item.PathCollection?.Entries != null)
            {
                foreach (var folder in item.PathCollection.Entries)
                {
                    if (folder != null && folder.Id != "0")
                    {
                        names.Add(folder.Name);
                    }
                }
            }

            return string.Join("/", names);
        }

        /// <summary>
        /// One ACL per accepted collaboration: users by login (or invite email), groups by name.
        /// Editors and co-owners write, the viewing and uploading roles read.
        /// </summary>
        private static List<AclItem> GetAclList(BoxCollection<BoxCollaboration> collaboration)
        {
            var acls = new List<AclItem>();
            if (collaboration?.Entries == null)
            {
                return acls;
            }

            foreach (var entry in collaboration.Entries)
            {
                if (entry == null || (!string.IsNullOrEmpty(entry.Status) && entry.Status != "accepted"))
                {
                    continue;
                }

                var isGroup = entry.AccessibleBy?.Type == "group";
                var user = isGroup ? entry.AccessibleBy?.Name : (entry.AccessibleBy?.Login ?? entry.InviteEmail);
                if (string.IsNullOrEmpty(user))
                {
                    continue;
                }

                acls.Add(new AclItem
                {
                    Role = GetRole(entry.Role),
                    Scope = isGroup ? "group" : "user",
                    User = user
                });
            }

            return acls;
        }

        private static string GetRole(string boxRole)
        {
            switch (boxRole)
            {
                case "owner":
                    return "owner";
                case "editor":
                case "co-owner":
                    return "writer";
                default:
                    return "reader";
            }
        }
    }
}

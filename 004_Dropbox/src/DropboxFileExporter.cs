/*
 * Turns one listed Dropbox entry into an InternalDocument, runs it through the document filter
 * rules and, if it passes, saves it through the base exporter. The constructor fixes the batch id,
 * message type and user for every later call. ExportEntry builds the shared _document from the
 * entry, fills in folder names and parent folder ids, checks DocumentFilter and then calls Save.
 * GetAclListFromMembers turns the entry's users, groups and invitees into AclItems, using GetRole
 * to map each access tag. Because _document is replaced on each call, one exporter handles one
 * entry at a time.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Dropbox.Models.V2;

internal sealed class DropboxFileExporter : mireza.Migration.Core.ItemExporterBase, IDisposable
{


    /// <summary>
    /// Constructor.
    /// </summary>
    public DropboxFileExporter(Configuration config, UserConfiguration user, string batchId, MessageType type)
        : base(config)
    {
        // The batch id is used both as the document Id and as the MessageId of the filter model,
        // so documents and filter decisions share one identifier.
        _messageId = batchId;
        _messageType = type;
        _user = user;
        // The import name becomes the user id used for parent folder ids and for filtering.
        _userId = _user.ImportName;

    }

    public void Dispose()
    {
    }


    /// <summary>
    /// Returns false when the filter rejects the entry and true after it is saved. Any exception is
    /// logged and rethrown, so the caller never gets false for an error.
    /// </summary>
    public bool ExportEntry(DropboxListFolder.ListFolderEntry oEntry, UserStatistics userStats,
        bool isFolder, string userMail, string driveVersion, bool forceReMigration)
    {
        try
        {


            var ext = StringUtil.GetExtensionSafe(oEntry.Name);

            _document = new InternalDocument(_configuration, _user.ImportName)
            {
                Id = _messageId,
                Title = oEntry.Name,
                IsFolder = isFolder,
                Hash = driveVersion,
                FileName = oEntry.Name,
                FileSize = isFolder ? 0 : (oEntry.Size ?? 0),
                MimeType = isFolder ? string.Empty : StringUtil.GetMimeTypeFromExtension(ext),
                Extension = ext,
                OriginalLocation = isFolder ? oEntry.Id : oEntry.Id,
                OriginalUriLocation = isFolder
                    ? string.Format(StringTable.Get(-1059235093), StringTable.Get(-1059226068), oEntry.ParentPath, oEntry.Name)
                    : string.Format(StringTable.Get(-1059226025), StringTable.Get(-1059226068), oEntry.ParentPath, oEntry.Name),
                ParentFolders = new List<string> { oEntry.ParentFolderId },
                IsGoogleDocument = false,
                StreamType = DocumentLocationType.Drive,
                LastModified = oEntry.ServerModified ?? DateTimeUtility.EpochTime,
                Created = oEntry.ServerModified ?? DateTimeUtility.EpochTime,
                FileBytes = new byte[0],
                OwnerEmail = userMail,
                ForceRemigration = forceReMigration,
                AclList = GetAclListFromMembers(oEntry),
                SourceContentHash = oEntry.Hash ?? string.Empty
            };


            // Leading slashes are trimmed from the parent path, so "/Docs/Reports" becomes
            // "Docs/Reports". A null or empty parent path gives a one-item list holding an empty
            // string instead of an empty list.
            _document.FolderNames = InternalDocument.SetFolderNames(
                 _configuration,
                 string.IsNullOrEmpty(oEntry.ParentPath) ? new List<string> { string.Empty } : new List<string> { oEntry.ParentPath.TrimStart('/') },
                 _user);

            InternalDocument.SetParentFolderIds(_configuration, _document.ParentFolders, _userId);

            var df = new DocumentFilterModel()
            {
                MessageId = _messageId,
                UserId = _userId,
                Created = _document.Created,
                Extension = _document.Extension,
                IsFolder = _document.IsFolder,
                LastModified = _document.LastModified,
                MimeType = _document.MimeType,
                Title = _document.Title
            };

            // A rejected entry returns here, so Save is never reached for it.
            if (!DocumentFilter.CheckDocumentRules(_configuration, df))
            {
                return false;
            }


            Save(userStats, true);


            Log.Debug(String.Format("EE2 - {0}", _document.ToString()));
        }
        catch (Exception ex)
        {
            // The bare throw rethrows the original exception with its stack trace after the
            // warning is logged.
            Log.Warn(ex, "Error while processing drive item " + ex.Message);
            throw;
        }

        return true;
    }

    /// <summary>
    /// Returns an empty list when sharing is configured as None. Otherwise it adds users, then
    /// groups, then invitees, and skips any collection that is null. Users and invitees share one
    /// scope entry, while groups use another and are identified by group name.
    /// </summary>
    private List<AclItem> GetAclListFromMembers(DropboxListFolder.ListFolderEntry entry)
    {
        if (_configuration.DropboxDocumentSharingType == DocumentEmailSharingType.None)
        {
            return new List<AclItem>();
        }

        var aclItems = new List<AclItem>();

        if (entry.Users != null)
        {
            foreach (var user in entry.Users)
            {
                // GetRole throws for any unrecognised access tag. Because this runs inside
                // ExportEntry's try block, the error is logged and rethrown from there.
                var aclItem = new AclItem { Role = GetRole(user.AccessType.Tag), Scope = StringTable.Get(-1059227431), User = user.User.MemberEmail };
                aclItems.Add(aclItem);
            }
        }

        if (entry.Groups != null)
        {
            foreach (var group in entry.Groups)
            {
                var aclItem = new AclItem { Role = GetRole(group.AccessType.Tag), Scope = StringTable.Get(-1059229930), User = group.Group.GroupName };
                aclItems.Add(aclItem);
            }
        }

        if (entry.Invitees != null)
        {
            foreach (var invitee in entry.Invitees)
            {
                var aclItem = new AclItem { Role = GetRole(invitee.AccessType.Tag), Scope = StringTable.Get(-1059227431), User = invitee.Invitee.Email };
                aclItems.Add(aclItem);
            }
        }

        return aclItems;
    }

    /// <summary>
    /// Two source tags are mapped to other table entries, and the third is returned unchanged
    /// because it reads and returns the same entry. Any other tag, null included, throws
    /// ArgumentException.
    /// </summary>
    private string GetRole(string role)
    {
        switch (role)
        {
            case var @case when @case == StringTable.Get(-1059235185):
                return StringTable.Get(-1059225864);
            case var case1 when case1 == StringTable.Get(-1059235176):
                return StringTable.Get(-1059225873);
            case var case2 when case2 == StringTable.Get(-1059225996):
                return StringTable.Get(-1059225996);
            default:
                throw new ArgumentException("unexpected role", "role");
        }
    }


    private static NLog.Logger Log = NLog.LogManager.GetLogger(StringTable.Get(-1059235315));//private

}

/*
 * Turns one folder-listing entry into an InternalDocument, checks it against the document rules
 * and saves it through the base exporter. ProcessEntry builds the document from the entry and from
 * caller-supplied values, resolves parent folder ids, runs the rules, and calls Save only when
 * they pass. A rejected document returns false without being saved. GetAclList and GetRole turn
 * the entry's users, groups and invitees into ACL items unless sharing preservation is off. The
 * document is kept in the _document field, so each call replaces the previous one, and any
 * exception is logged and rethrown.
 */
using mireza.Migration.Core;
using mireza.Migration.Dropbox.Models.V2;
using NLog;
using System;
using System.Collections.Generic;
using mireza.Common;

internal sealed class DropboxFileExporter : ItemExporterBase, System.IDisposable
{
    /// <summary>
    /// _userId is the user's ImportName, the same value given to InternalDocument and passed to the
    /// document filter.
    /// </summary>
    public DropboxFileExporter(Configuration configuration, UserConfiguration user, string messageId, MessageType messageType) : base(configuration)
    {
        this._messageId = messageId;
        this._messageType = messageType;
        this._user = user;
        this._userId = this._user.ImportName;
    }

    public void Dispose()
    {
        base.Dispose();
    }

    public bool ProcessEntry(DropboxListFolder.ListFolderEntry entry, UserStatistics statistics, bool isFolder, string ownerEmail, string hash, bool forceRemigration, FailedItemRetry failedItemRetry)
    {
        try
        {
            // The extension comes from the entry name and feeds MimeType, Extension and the
            // filter's extension check.
            string extension = StringUtil.GetExtensionSafe(entry.Name);
            // Folders get size 0 and an empty MimeType, while files use entry.Size, with null
            // becoming 0. A null IsDownloadable gives IsGoogleDocument false, because the lifted !
            // yields null and ?? then supplies false. A missing ServerModified sets both dates to
            // the epoch. FolderNames gets the parent path with all leading slashes trimmed, or one
            // empty name when the path is null or empty. Folders never carry the retry object.
            this._document = new InternalDocument(_configuration, _user.ImportName)
            {
                Id = _messageId,
                Title = entry.Name,
                IsFolder = isFolder,
                Hash = hash,
                FileName = entry.Name,
                FileSize = isFolder ? 0 : entry.Size.GetValueOrDefault(),
                MimeType = isFolder ? string.Empty : StringUtil.GetMimeTypeFromExtension(extension),
                Extension = extension,
                OriginalLocation = entry.Id,
                OriginalUriLocation = isFolder ? StringLookup.GetString(-41333927) + entry.ParentPath + StringLookup.GetString(-41334650) + entry.Name : StringLookup.GetString(-41333927) + entry.ParentPath + StringLookup.GetString(-41331463) + entry.Name,
                ParentFolders = new List<string>() { entry.ParentFolderId },
                IsGoogleDocument = !entry.IsDownloadable ?? false,
                StreamType = DocumentLocationType.FileContents,
                LastModified = entry.ServerModified.HasValue ? entry.ServerModified.Value : DateTimeUtility.EpochTime,
                Created = entry.ServerModified.HasValue ? entry.ServerModified.Value : DateTimeUtility.EpochTime,
                FileBytes = new byte[0],
                OwnerEmail = ownerEmail,
                ForceRemigration = forceRemigration,
                AclList = GetAclList(entry),
                SourceContentHash = entry.Hash ?? string.Empty,
                FolderNames = InternalDocument.SetFolderNames(_configuration, string.IsNullOrEmpty(entry.ParentPath) ? new List<string>() { string.Empty } : new List<string>() { entry.ParentPath.TrimStart('/') }, _user),
                FailedItemRetry = isFolder ? null : failedItemRetry
            };
            // Must follow the initializer because it reads ParentFolders from the document that
            // was just built.
            InternalDocument.SetParentFolderIds(_configuration, _document.ParentFolders, _user);
            // The ACL list and folder names are already built by now, but nothing has been saved
            // when a rejection returns false.
            if (!DocumentFilter.CheckDocumentRules(this._configuration, new DocumentFilterModel()
            {
                MessageId = this._messageId,
                UserId = this._userId,
                Created = this._document.Created,
                Extension = this._document.Extension,
                IsFolder = this._document.IsFolder,
                LastModified = this._document.LastModified,
                MimeType = this._document.MimeType,
                Title = this._document.Title
            }))
            {
                return false;
            }
            this.Save(statistics, true, null);
            Logger.Debug(StringLookup.GetString(-41331479), this._document);
        }
        catch (System.Exception exception)
        {
            // A bare throw keeps the original stack trace for the caller after the message is
            // logged.
            Logger.Warn(exception, StringLookup.GetString(-41331520), exception.Message);
            throw;
        }
        return true;
    }

    private List<AclItem> GetAclList(DropboxListFolder.ListFolderEntry entry)
    {
        // An empty list rather than null is returned, so AclList is always a list.
        if (this._configuration.DropboxDocumentSharingType == DocumentEmailSharingType.DoNotPreserve)
        {
            return new List<AclItem>();
        }
        var aclList = new List<AclItem>();
        AclItem userItem;
        // Each of the three collections is optional, and a null one is skipped. Users and invitees
        // share one scope string and groups use another, while User holds the member email, group
        // name or invitee email.
        if (entry.Users != null)
        {
            foreach (var user in entry.Users)
            {
                userItem = new AclItem
                {
                    Role = this.GetRole(user.AccessType.Tag),
                    Scope = StringLookup.GetString(-41331626),
                    User = user.User.MemberEmail
                };
                aclList.Add(userItem);
            }
        }
        AclItem groupItem;
        if (entry.Groups != null)
        {
            foreach (var group in entry.Groups)
            {
                groupItem = new AclItem
                {
                    Role = this.GetRole(group.AccessType.Tag),
                    Scope = StringLookup.GetString(-41331572),
                    User = group.Group.GroupName
                };
                aclList.Add(groupItem);
            }
        }
        AclItem inviteeItem;
        if (entry.Invitees != null)
        {
            foreach (var invitee in entry.Invitees)
            {
                inviteeItem = new AclItem
                {
                    Role = this.GetRole(invitee.AccessType.Tag),
                    Scope = StringLookup.GetString(-41331626),
                    User = invitee.Invitee.Email
                };
                aclList.Add(inviteeItem);
            }
        }
        return aclList;
    }

    /// <summary>
    /// Compares the tag with looked-up constants, and the third tag maps to itself. Any other tag
    /// throws ArgumentException, which stops GetAclList and, through ProcessEntry's catch, is
    /// logged and rethrown.
    /// </summary>
    private string GetRole(string accessType)
    {
        if (accessType == StringLookup.GetString(-41330824))
        {
            return StringLookup.GetString(-41333995);
        }
        if (accessType == StringLookup.GetString(-41330825))
        {
            return StringLookup.GetString(-41333978);
        }
        if (accessType == StringLookup.GetString(-41334639))
        {
            return StringLookup.GetString(-41334639);
        }
        throw new ArgumentException(StringLookup.GetString(-41330846));
    }

    /// <summary>
    /// One static logger is shared by every instance.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetLogger(StringLookup.GetString(-41331681));
}

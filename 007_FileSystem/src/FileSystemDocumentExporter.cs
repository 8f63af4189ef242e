/*
 * Turns one file or folder from a scanned directory tree into an InternalDocument record and saves
 * it through the base exporter. ExportFile works out the item's folder path relative to the scan
 * root and reads its Windows ACL into owner, writer and reader entries, mapping accounts through
 * the optional Active Directory lookup. It then sets the parent group and folder names and calls
 * Save. Every call overwrites the shared _document field, so one instance handles one item at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Pri.LongPath;
using mireza.Common;
using mireza.Migration.Core;
using NLog;

internal sealed class FileSystemDocumentExporter : ItemExporterBase, IDisposable
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Lookup keyed by lower-case account name, because GetAclItem lower-cases before searching;
    /// may be null, in which case account names are used as they are.
    /// </summary>
    private readonly Dictionary<string, ActiveDirectoryPrincipal> _activeDirectory;

    public FileSystemDocumentExporter(Configuration configuration, UserConfiguration user, string messageId, Dictionary<string, ActiveDirectoryPrincipal> activeDirectory, MessageType messageType) :
        base(configuration)
    {
        _messageId = messageId;
        _messageType = messageType;
        _user = user;
        _userId = _user.ImportName;
        _activeDirectory = activeDirectory;
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Returns false without saving only when the item is the root itself and
    /// DocumentsTopLevelFolder is off; otherwise it saves and returns true. When isFolder is false,
    /// fsInfo must be a FileInfo because it is cast for Length and Directory.
    /// </summary>
    public bool ExportFile(FileSystemInfo fsInfo, UserStatistics userStatistics, FileSystemInfo root, bool isFolder, string hash, bool forceRemigration)
    {
        var relativeFolder = GetFolderPath(fsInfo, root, isFolder);
        Logger.Debug("relativeFolder: " + relativeFolder);

        // GetFolderPath returns null only for the root, so the root is exported only under the
        // top-level-folder option.
        if (!_configuration.DocumentsTopLevelFolder && relativeFolder == null)
        {
            return false;
        }

        // Folders get size 0, and OriginalLocation is the full path plus "#" plus the import name,
        // for example C:\Share\A#user1.
        _document = new InternalDocument(_configuration, _user.ImportName) {
                                                                               Id = _messageId,
                                                                               Title = fsInfo.Name,
                                                                               IsFolder = isFolder,
                                                                               Hash = hash,
                                                                               FileName = fsInfo.Name,
                                                                               Extension = StringUtil.GetExtensionSafe(fsInfo.Name),
                                                                               FileSize = isFolder ? 0 : ((FileInfo)fsInfo).Length,
                                                                               OriginalLocation = fsInfo.FullName + "#" + _user.ImportName,
                                                                               OriginalUriLocation = $"file://{fsInfo.FullName}",
                                                                               IsGoogleDocument = false,
                                                                               StreamLocation = fsInfo.FullName,
                                                                               StreamType = DocumentLocationType.File,
                                                                               LastModified = fsInfo.LastWriteTime,
                                                                               Created = fsInfo.CreationTime,
                                                                               FileBytes = new byte[0],
                                                                               AclList = GetPermissions(fsInfo, isFolder),
                                                                               ForceRemigration = forceRemigration
                                                                           };

        // Uses the same path#user format as OriginalLocation, so a file in C:\Share\A gets group
        // C:\Share\A#user1, matching the OriginalLocation of folder A's own document.
        var group = Directory.GetParent(fsInfo.FullName).FullName + "#" + _user.ImportName;
        // Items directly under the root have an empty relative path and are grouped under
        // root#user instead when SharePointTopLevelFolder is set.
        if (!string.IsNullOrEmpty(_configuration.SharePointTopLevelFolder) && string.IsNullOrEmpty(relativeFolder))
        {
            group = "root#" + _user.ImportName;
        }
        _document.ParentFolders = new List<string> { group };
        _document.FolderNames = InternalDocument.SetFolderNames(_configuration, new List<string> { relativeFolder }, _user);

        // GetPermissions adds the owner entry first when it resolves, so this finds it. If the
        // migrating user is to own the document, the owner is cleared and demoted to writer.
        var owner = _document.AclList.FirstOrDefault(a => a.Role == "owner");
        if (owner != null)
        {
            _document.OwnerEmail = owner.User;
            if (_configuration.DocumentsSetMigratingUserAsOwner)
            {
                _document.OwnerEmail = string.Empty;
                owner.Role = "writer";
            }
        }

        Save(userStatistics, true);
        Logger.Debug($"Document: {_document}");

        return true;
    }

    /// <summary>
    /// Yields an empty list when sharing is disabled. Otherwise the owner comes first, then one
    /// entry per Allow rule, explicit or inherited. Deny rules are skipped rather than subtracted,
    /// and an account with several rules gets several entries.
    /// </summary>
    private List<AclItem> GetPermissions(FileSystemInfo item, bool isFolder)
    {
        if (_configuration.DocumentFileSystemSharingType == DocumentEmailSharingType.Disable)
        {
            return new List<AclItem>();
        }

        var acls = new List<AclItem>();

        FileSystemSecurity acl;
        if (isFolder)
        {
            acl = Directory.GetAccessControl(item.FullName);
        }
        else
        {
            acl = File.GetAccessControl(item.FullName);
        }

        // Get the security identifier for the owner
        var owner = acl.GetOwner(typeof(SecurityIdentifier));

        var identityReferenceOwner = string.Empty;
        // Falls back to the current process user when the owner SID cannot be translated. The
        // result is null only if both translations fail.
        var ntAccountOwner = GetIdentityReference(item, owner);
        if (ntAccountOwner != null)
        {
            identityReferenceOwner = ntAccountOwner.Value;
            var aclItem = GetAclItem(ntAccountOwner, null, true);
            if (aclItem != null)
            {
                acls.Add(aclItem);
            }
        }

        // Rules are returned as NTAccount names so they can be compared with the owner name and
        // the exclusion list as strings, ignoring case.
        foreach (FileSystemAccessRule rule in acl.GetAccessRules(true, true, typeof(NTAccount)))
        {
            if (rule.AccessControlType == AccessControlType.Allow &&
                !rule.IdentityReference.Value.Equals(identityReferenceOwner, StringComparison.OrdinalIgnoreCase) &&
                !_configuration.DocumentsExcludedActiveDirectoryAccounts.Contains(rule.IdentityReference.Value, StringComparer.OrdinalIgnoreCase))
            {
                var aclItem = GetAclItem(rule.IdentityReference, rule, false);
                if (aclItem != null)
                {
                    acls.Add(aclItem);
                }
            }
        }

        return acls;
    }

    /// <summary>
    /// Returns null when neither the owner SID nor the current user's SID can be translated, and
    /// logs a warning for each failure.
    /// </summary>
    private IdentityReference GetIdentityReference(FileSystemInfo item, IdentityReference owner)
    {
        IdentityReference ntAccount = null;
        // Translate the SID to an NTAccount
        try
        {
            ntAccount = owner.Translate(typeof(NTAccount));
        }
        catch (Exception)
        {
            // try Current User
            try
            {
                var securityIdentifier = System.Security.Principal.WindowsIdentity.GetCurrent().User;
                Logger.Warn(ExportItems.UnableToTranslateOwner + item.FullName + ". Using current user: " + securityIdentifier.Value);
                ntAccount = securityIdentifier.Translate(typeof(NTAccount));
            }
            catch (Exception)
            {
                Logger.Warn("Unable to determine the owner of " + item.FullName + ".");
            }
        }

        return ntAccount;
    }

    /// <summary>
    /// For example, DOMAIN\Sales is looked up as domain\sales; if it is found as a group with an
    /// address, User becomes that address and Scope becomes group. If it is not found, User stays
    /// the lower-cased name. The rule is only read when owner is false.
    /// </summary>
    private AclItem GetAclItem(IdentityReference identityReference, FileSystemAccessRule rule, bool owner)
    {
        var aclItem = new AclItem {
            Scope = "user"
        };

        var identity = identityReference.Value.ToLowerInvariant();
        if (_activeDirectory != null && _activeDirectory.ContainsKey(identity))
        {
            var principal = _activeDirectory[identity];
            // A directory entry without an address keeps the account name in its original case,
            // not the lower-cased key.
            identity = string.IsNullOrEmpty(principal.Address) ? identityReference.Value : principal.Address;
            aclItem.Scope = principal.PrincipalType.Equals(PrincipalType.User) ? "user" : "group";
        }

        aclItem.User = identity;

        if (owner)
        {
            aclItem.Role = "owner";
            return aclItem;
        }

        // Each test needs every bit of that flag set. A rule matching none of the three, such as
        // read-and-execute only, falls through to reader.
        if ((rule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write ||
            (rule.FileSystemRights & FileSystemRights.WriteData) == FileSystemRights.WriteData ||
            (rule.FileSystemRights & FileSystemRights.Modify) == FileSystemRights.Modify)
        {
            aclItem.Role = "writer";
            return aclItem;
        }

        aclItem.Role = "reader";
        return aclItem;
    }

    /// <summary>
    /// For root C:\Share and file C:\Share\A\B\f.txt, the directory C:\Share\A\B loses the root
    /// text to leave \A\B, then becomes /A/B. That gives A/B, or Share/A/B under the
    /// top-level-folder option. A direct child of the root gives an empty string, or just Share.
    /// </summary>
    private string GetFolderPath(FileSystemInfo item, FileSystemInfo root, bool isFolder)
    {
        if (item.FullName.Equals(root.FullName))
        {
            return null;
        }

        // A file whose Directory is null is placed under a fixed marker folder instead of a
        // computed path.
        if (!isFolder && ((FileInfo)item).Directory == null)
        {
            return "._DELETED_ITEMS_";
        }

        if (_configuration.DocumentsTopLevelFolder)
        {
            return root.Name + (Path.GetDirectoryName(item.FullName)
                                    .Replace(root.FullName, string.Empty)
                                    .Replace('\\', '/')
                                    .TrimEnd()
                                    .TrimEnd('/'));
        }

        return Path.GetDirectoryName(item.FullName)
                   .Replace(root.FullName, string.Empty)
                   .Replace('\\', '/')
                   .TrimStart('/')
                   .TrimEnd()
                   .TrimEnd('/');
    }
}

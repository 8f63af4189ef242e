/*
 * Turns one file or folder on disk into an InternalDocument record and saves it through the base
 * exporter. ExportFile is the entry point: it derives a forward-slash folder path relative to the
 * base directory, reads the Windows ACL into AclItem entries, and resolves parent-folder keys.
 * Each call replaces the shared _document field before Save, so one instance handles one item at a
 * time. Account names are mapped to directory principals through the dictionary passed to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.FileSystem;
using NLog;
using Pri.LongPath;
using DirectoryInfo = System.IO.DirectoryInfo;
using Directory = System.IO.Directory;
using FileInfo = System.IO.FileInfo;
using Path = System.IO.Path;

internal sealed class DocumentExporter : ItemExporterBase, IDisposable
{
  #region Private Fields

  private static readonly Logger logger = LogManager.GetLogger("FileSystemUtilities");

  /// <summary>
  /// Lookups use the lowercased account name, so only lowercase keys can ever match.
  /// </summary>
  private readonly Dictionary<string, ActiveDirectoryPrincipal> _activeDirectoryPrincipals;

  #endregion

  #region Constructors and Destructors

  public DocumentExporter(Configuration configuration, UserConfiguration user, string openIdAccessToken, Dictionary<string, ActiveDirectoryPrincipal> adPrincipals, MessageType messageType):base(configuration)
  {
    // The token is stored as the message id and later becomes the document Id.
    this._messageId = openIdAccessToken;
    this._messageType = messageType;
    this._user = user;
    this._userId = this._user.ImportName;
    this._activeDirectoryPrincipals = adPrincipals;
  }

  #endregion

  #region Public Methods and Operators

  public void Dispose()
  {
    base.Dispose();
  }

  public bool ExportFile(FileSystemInfo file, UserStatistics statistics, FileSystemInfo baseDirectory, bool isDirectory, string hash,
    bool forceRemigration)
  {
    // A null result means the item is the base directory itself; an empty string means the item
    // sits directly in the base directory in non-top-level mode.
    string filePath = this.GetDocumentParentFolderPath(file, baseDirectory, isDirectory);

    logger.Debug("Exporting file {0} ({1})", filePath, file.FullName);

    // The base directory is exported only when a top-level folder is configured; otherwise it is
    // skipped and false is returned.
    if (!this._configuration.DocumentsTopLevelFolder && filePath == null) return false;

    string extension = file.Name.GetExtensionSafe();

    this._document = new InternalDocument(this._configuration, this._user.ImportName)
                       {
                         Id = this._messageId,
                         Title = file.GetName(),
                         IsFolder = isDirectory,
                         MimeType = isDirectory ? string.Empty : StringUtil.GetMimeTypeFromExtension(extension),
                         Hash = hash,
                         FileName = file.GetName(),
                         Extension = extension,
                         FileSize = isDirectory ? 0 : ((FileInfo) file).Length,
                         OriginalLocation = file.FullName + "|" + this._user.ImportName,
                         OriginalUriLocation = "file://" + file.FullName,
                         IsGoogleDocument = false,
                         StreamLocation = file.FullName,
                         StreamType = DocumentLocationType.FileSystem,
                         LastModified = file.GetLastModified(),
                         Created = file.GetCreationTime(),
                         FileBytes = new byte[0],
                         AclList = this.GetAccessRules(file, isDirectory),
                         ForceRemigration = forceRemigration,
                       };

    // Items in the root of the export get no parent folders. If the parent lookup returns empty,
    // ParentFolders keeps whatever InternalDocument set by default.
    if (string.IsNullOrEmpty(filePath))
      this._document.ParentFolders = new List<string>(0);
    else
    {
      string parentFolderPath = this.GetParentFolderPath(file);
      if (!string.IsNullOrEmpty(parentFolderPath))
        this._document.ParentFolders = new List<string> { parentFolderPath };
    }

    InternalDocument.SetParentFolderIds(this._configuration, this._document.ParentFolders, this._user);

    this._document.FolderNames = InternalDocument.SetFolderNames(this._configuration, new List<string> { filePath }, this._user);

    // GetAccessRules adds the owner entry first, so this finds it when the owner could be
    // resolved.
    var owner = this._document.AclList.FirstOrDefault(a => a.IsOwnerRole);
    if (owner != null)
    {
      this._document.OwnerEmail = owner.User;
      // When the migrating user becomes owner, the original owner's email is cleared and that
      // account is kept only as a writer.
      if (this._configuration.DocumentsSetMigratingUserAsOwner)
      {
        this._document.OwnerEmail = string.Empty;
        owner.Role = "writer";
      }
    }

    // Saving and logging use _document, so it must be fully filled in before this point.
    this.Save(statistics, true);

    logger.Debug(this._document);

    return true;
  }

  #endregion

  #region Methods

  /// <summary>
  /// Exceptions from reading the parent are logged and rethrown, so they abort ExportFile for this
  /// item.
  /// </summary>
  private string GetParentFolderPath(FileSystemInfo file)
  {
    string filePath = string.Empty;
    string parentFolderPath = string.Empty;
    try
    {
      filePath = file.FullName;
      var dirInfo = Directory.GetParent(file.FullName);
      if (dirInfo != null) parentFolderPath = dirInfo.FullName + "|" + this._user.ImportName;
    }
    catch (Exception ex)
    {
      logger.Error(ex, "Cannot read directory info for {File}", filePath);

      // rethrow the exception so that it can be handled by the caller process
      throw;
    }

    return parentFolderPath;
  }

  /// <summary>
  ///   Get document path based on import configuration
  /// </summary>
  /// <param name="location"> The document location. </param>
  /// <param name="basePath"> The base path. </param>
  /// <param name="isFolder"> </param>
  /// <returns> </returns>
  private string GetDocumentParentFolderPath(FileSystemInfo location, FileSystemInfo basePath, bool isFolder)
  {
    string parentFolderPath;

    string documentDirectory;

    // The comparison is exact and case-sensitive on the full path.
    if (location.FullName.Equals(basePath.FullName))
    {
      return null;
    }

    if (!isFolder && ((FileInfo) location).Directory == null)
    {
      // case: file located at root folder 
      return "<<ROOT>>";
    }

    // Example with base C:\Share and file C:\Share\a\b\x.txt: this branch gives Share/a/b and the
    // else branch gives a/b. For a file directly in C:\Share, this branch gives Share and the else
    // branch gives an empty string.
    if (this._configuration.DocumentsTopLevelFolder)
    {
      // Import items and create a folder with the file share name. This helps when importing multiple file shares into the same Google File Server.
      parentFolderPath = Path.GetDirectoryName(location.FullName).Replace(basePath.FullName, string.Empty).Replace(basePath.FullName.ToUpper(), string.Empty);

      // The leading separator ensures the share name and the relative path are joined by a slash.
      if (!parentFolderPath.StartsWith(Path.DirectorySeparatorChar))
      {
        parentFolderPath = Path.DirectorySeparatorChar + parentFolderPath;
      }

      // build virtual path for google drive 
      documentDirectory = (basePath.Name + parentFolderPath)
                          .Replace(Path.DirectorySeparatorChar, '/') // virtual path is always forward slash
                          .TrimEnd()
                          .TrimEnd(Path.VolumeSeparatorChar)
                          .TrimEnd('/');
    }
    else
    {
      // There is no specific need to import to a specific file share folder, we'll use the local directory structure.
      documentDirectory = Path.GetDirectoryName(location.FullName)
        .Replace(basePath.FullName, string.Empty)
        .Replace(Path.DirectorySeparatorChar, '/')
        .TrimStart('/')
        .TrimEnd()
        .TrimEnd('/') // build for google docs 
        .TrimEnd(Path.VolumeSeparatorChar);
    }

    return documentDirectory;
  }

  private List<AclItem> GetAccessRules(FileSystemInfo file, bool isFolder)
  {
    // With sharing disabled, no ACL is read and the document carries no owner entry.
    if (this._configuration.DocumentFileSystemSharingType == DocumentEmailSharingType.None) return new List<AclItem>();

    var acls = new List<AclItem>();
    // The owner comes back as a SID and is then translated to an account name. If translation
    // fails at both steps, no owner entry is added and fileOwnerName stays empty.
    FileSecurity fileSecurity = FileSystemFileUtils.GetAccessControl(file.FullName);
    // Get the file owner
    IdentityReference fileOwner = fileSecurity.GetOwner(typeof(SecurityIdentifier));

    // Convert to NTAccount
    fileOwner = this.GetValidIdenityForFileSystem(file, fileOwner);
    string fileOwnerName = string.Empty;
    if (fileOwner != null)
    {
      fileOwnerName = fileOwner.Value;
      AclItem owner = this.GetSharingInformation(fileOwner, null, true);
      if (owner != null) acls.Add(owner);
    }


    // Inherited rules are included. Deny rules are skipped, so a denied principal gets no entry.
    foreach (
      FileSystemAccessRule storageAccess in
      fileSecurity.GetAccessRules(true, true, typeof(NTAccount)))
    {
      // skip sharing information for file owner
      // skip excluded users and deny rules
      if (
        storageAccess.AccessControlType == AccessControlType.Deny
        || storageAccess.IdentityReference.Value.Equals(fileOwnerName, StringComparison.OrdinalIgnoreCase)
        || this._configuration.DocumentsExcludedActiveDirectoryAccounts.Contains(storageAccess.IdentityReference.Value, StringComparer.OrdinalIgnoreCase))
        continue;

      // Only allow rules from accounts that are neither excluded nor the owner reach this point.
      // Each one becomes a user or group entry.
      AclItem sharingInformation = this.GetSharingInformation(storageAccess.IdentityReference, storageAccess, false);
      if (sharingInformation != null)
        acls.Add(sharingInformation);
    }

    return acls;
  }

  private IdentityReference GetValidIdenityForFileSystem(FileSystemInfo file, IdentityReference fileOwner)
  {
    IdentityReference fileIdentity = null;

    try
    {
      // Translation throws when the SID cannot be mapped, for example for an orphaned account, and
      // that triggers the fallback below.
      fileIdentity = fileOwner.Translate(typeof(NTAccount));
    }
    catch (Exception)
    {
      try
      {
        // If the user context cannot be resolved, use the current user as file system owner.
        SecurityIdentifier identity = WindowsIdentity.GetCurrent().User;
        logger.Warn("Could not resolve local user for file '{0}', owner account '{1}'", file.FullName, identity.Value);
        fileIdentity = identity.Translate(typeof(NTAccount));
      }
      catch (Exception)
      {
        logger.Warn("Could not resolve current user for file '{0}'", file.FullName);
      }
    }
    return fileIdentity;
  }

  /// <summary>
  ///   Construct a file system acl from local windows security information.
  /// </summary>
  /// <param name="identityReference"> </param>
  /// <param name="accessRule"> </param>
  /// <param name="isOwner"> </param>
  /// <returns> </returns>
  private AclItem GetSharingInformation(IdentityReference identityReference, FileSystemAccessRule accessRule, bool isOwner)
  {
    var acl = new AclItem { Scope = "user" };

    // Unknown accounts keep this lowercased name. Known ones use the principal's address, or the
    // original-cased account name when the address is empty.
    string aclUserName = identityReference.Value.ToLowerInvariant();
    if (this._activeDirectoryPrincipals != null && this._activeDirectoryPrincipals.ContainsKey(aclUserName))
    {
      ActiveDirectoryPrincipal adPrincipal = this._activeDirectoryPrincipals[aclUserName];
      aclUserName = string.IsNullOrEmpty(adPrincipal.Address)
                      ? identityReference.Value
                      : adPrincipal.Address;
      // Any principal type other than User is treated as a group.
      acl.Scope = adPrincipal.PrincipalType == PrincipalType.User ? "user" : "group";
    }

    acl.User = aclUserName;

    // For the owner, accessRule is null, so this branch must be checked first.
    if (isOwner)
      acl.Role = "owner";
    else if ((accessRule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write
             || (accessRule.FileSystemRights & FileSystemRights.WriteData) == FileSystemRights.WriteData
             || (accessRule.FileSystemRights & FileSystemRights.Modify) == FileSystemRights.Modify)
      acl.Role = "writer";
    else
      acl.Role = "reader";

    return acl;
  }

  #endregion
}

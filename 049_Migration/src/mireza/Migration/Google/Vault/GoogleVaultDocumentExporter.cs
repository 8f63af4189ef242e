/*
 * Turns one file entry from a Google Vault Drive export zip into an internal document record and
 * saves it. ProcessDocument runs the steps in order. It loads the entry's JSON metadata cached
 * under the entry name, then checks whether an earlier migration or the document filter rules
 * exclude the entry. It then builds the InternalDocument in the shared _document field and adjusts
 * its parent folders and owner before calling the base Save. The owner step reads the sharing list
 * built inside CreateInternalDocument, so that call must come first.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Common.Extensions;

using mireza.Migration.Core;

using NLog;

using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;

namespace mireza.Migration.Google.Vault;

/// <summary>
/// Copy Content: Google Vault Exporter.
/// </summary>
public class GoogleVaultDocumentExporter : ItemExporterBase, IGoogleVaultDocumentExporter, IDisposable
{
    /// <summary>
    /// Store used for the metadata lookup; when the constructor gets none, it builds one from the
    /// configuration for the InternalObjectCache type and the user's import name.
    /// </summary>
    private readonly IDbAccess dbAccess;
    #region Private Fields    

    private static readonly Logger logger = LogManager.GetLogger("GoogleVaultDocumentExporter");

    #endregion

    #region Constructors and Destructors

    /// <summary>Initializes a new instance of the <see cref="GoogleVaultDocumentExporter" /> class.</summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="userConfiguration">The Document User.</param>
    /// <param name="messageId">The message id.</param>
    /// <param name="dbAccess">defines the db access object to use.</param>
    public GoogleVaultDocumentExporter(
        Configuration configuration,
        UserConfiguration userConfiguration,
        string messageId, IDbAccess dbAccess = null) : base(configuration)
    {
        // Each exporter is bound to one message id and always exports as a document; the user id
        // used by base calls is the import name.
        _messageId = messageId;
        _messageType = MessageType.Document;
        this._user = userConfiguration;
        _userId = _user.ImportName;

        this.dbAccess = dbAccess ?? DbAccessFactory.Create(
            _configuration,
            typeof(InternalObjectCache),
            _user.ImportName);
    }

    #endregion

    #region Methods

    /// <summary>Processes the document.</summary>
    /// <param name="entry">the zip entry.</param>
    /// <param name="statistics">the user statistics.</param>
    /// <param name="dbAccess">defines the db access object.</param>
    /// <returns>true if process successfully, else fail.</returns>
    public bool ProcessDocument(ICSharpCode.SharpZipLib.Zip.ZipEntry entry, IUserStatistics statistics, IDbAccess dbAccess = null)
    {
        // The result is false for any entry that is not saved (missing metadata, already migrated
        // or filtered out); only the base Save result can make it true.
        ThrowIf.Argument.IsNull(entry, nameof(entry));
        ThrowIf.Argument.IsNull(statistics, nameof(statistics));

        VaultDriveMetadata driveMetaData = LoadFileMetaDataFromCache(entry.Name);

        if (driveMetaData == null)
        {
            logger.Debug("GoogleVaultExportFileProcessor_FileExportMetaData_CouldNotFind", _messageId);
            return false;
        }

        bool skipFileTypeCheck = false;

        // An already-migrated entry records an already-migrated result against the statistics
        // before returning false, unlike the filter case below, which only logs.
        if (ShouldSkipByRemigration(entry, driveMetaData, out skipFileTypeCheck))
        {
            logger.Debug("GoogleVaultExportFileProcessor_File_AlreadyMigrated", _messageId);

            ItemResult.SaveAlreadyMigratedResult(
                _configuration,
                statistics,
                _messageId,
                _user.ImportName,
                MessageType.Document);

            return false;
        }

        if (ShouldSkipByFilter(entry, driveMetaData))
        {
            logger.Debug("GoogleVaultExportFileProcessor_File_Skipped", _messageId);
            return false;
        }

        // Builds _document; the two following steps read and change it, so they must run after
        // this call.
        CreateInternalDocument(entry, driveMetaData, dbAccess, skipFileTypeCheck);

        SetParentFolderIds();
        SetDocumentOwnerAndPermissions();

        // Saving uses the dbAccess argument of ProcessDocument, the same one given to the new
        // InternalDocument, rather than the instance field used for the metadata lookup.
        var ret = base.Save(statistics, true, dbAccess);

        if (ret)
            logger.Debug("GoogleVaultExportFileProcessor_SavedDocument: {0}",
                         _document);

        return ret;
    }

    #region Process Document
    /// <summary>
    /// Returns true only when a history result exists and ForceRemigration declines to force it. If
    /// an entry is large enough for ForceRemigrationOverSize, the flag becomes true and history is
    /// not consulted. With no history result, the flag and the return are both false. With history,
    /// the flag takes ForceRemigration's answer and the return is its negation.
    /// </summary>
    private bool ShouldSkipByRemigration(ICSharpCode.SharpZipLib.Zip.ZipEntry entry, VaultDriveMetadata driveMetaData, out bool skipFileTypeCheck)
    {
        skipFileTypeCheck = FileUtils.ForceRemigrationOverSize(_configuration, _messageId, entry.Size);
        if (!skipFileTypeCheck && TryGetMigrationHistoryResult(out var result))
        {
            skipFileTypeCheck = FileUtils.ForceRemigration(
                _configuration,
                entry.Name,
                result,
                driveMetaData.Hash,
                entry.Size,
                false,
                false,
                false);
            return !skipFileTypeCheck;
        }

        return false;
    }

    /// <summary>
    /// The history manager is resolved from the DI container on every call; when none is
    /// registered, no history is reported, so the entry is treated as new.
    /// </summary>
    private bool TryGetMigrationHistoryResult(out string previousResult)
    {
        IMigrationHistoryWorkerManager MigrationHistoryWorkerManager =
            DIProvider.Resolve<IMigrationHistoryWorkerManager>();

        if (MigrationHistoryWorkerManager is null)
        {
            previousResult = null;
            return false;
        }

        bool hadMigrationHistoryResult = MigrationHistoryWorkerManager.HadHistoryResult(
            _configuration,
            _user.ImportName,
            _messageId,
            out string result);

        previousResult = result;

        return hadMigrationHistoryResult;
    }

    /// <summary>
    /// Builds a filter model from the entry name and the metadata's created and modified dates;
    /// returns true when the configured document rules reject it.
    /// </summary>
    private bool ShouldSkipByFilter(ICSharpCode.SharpZipLib.Zip.ZipEntry entry, VaultDriveMetadata driveMetaData)
    {
        DateTime modifiedDate = driveMetaData.DateModifiedAsDateTime;
        DateTime createdDate = driveMetaData.DateCreatedAsDateTime;

        var docModel = DocumentFilter.GetDocumentToFilter(
            _messageId,
            _user.ImportName,
            false,
            entry.Name,
            createdDate,
            modifiedDate);

        return !DocumentFilter.CheckDocumentRules(_configuration, docModel);
    }

    /// <summary>
    /// No content bytes are stored: StreamLocation holds the entry's index inside the zip as text,
    /// and FileBytes is empty. The MIME type comes from the entry name's extension, and the
    /// original URI is the Drive base URL plus the document id.
    /// </summary>
    private void CreateInternalDocument(
        ICSharpCode.SharpZipLib.Zip.ZipEntry entry,
        VaultDriveMetadata driveMetaData,
        IDbAccess dbAccess,
        bool skipFileTypeCheck)
    {
        string extension = entry.Name.GetExtensionSafe();
        string sourceLocation = driveMetaData.DocId;

        _document = new InternalDocument(_configuration, _user.ImportName, dbAccess)
        {
            Id = _messageId,
            Title = GetTitle(entry.Name, driveMetaData),
            MimeType = extension.GetMimeTypeFromExtension(),
            Hash = driveMetaData.Hash,
            FileName = GetFileName(entry.Name, driveMetaData),
            Extension = extension,
            FileSize = entry.Size,
            OriginalLocation = sourceLocation,
            OriginalUriLocation = WellKnownUrls.BaseDrive + sourceLocation,
            IsGoogleDocument = false,
            StreamLocation = entry.ZipFileIndex.ToString(),
            StreamType = DocumentLocationType.FileFromExportZipStreem,
            LastModified = driveMetaData.DateModifiedAsDateTime,
            Created = driveMetaData.DateCreatedAsDateTime,
            FileBytes = new byte[] { },
            AclList = GetSharingRecords(driveMetaData),
            ForceRemigration = skipFileTypeCheck,
        };
    }

    /// <summary>
    /// On AmazonStorage the title is the truncated title with the document id appended; on every
    /// other platform it is the metadata title unchanged.
    /// </summary>
    private string GetTitle(string entryName, VaultDriveMetadata driveMetaData)
    {
        switch (_configuration.MigrationPlatformImport)
        {
            case MigrationPlatformImport.AmazonStorage:
            {
                return GetTruncateTitleWithDocId(entryName, driveMetaData);
            }
            default:
                return driveMetaData.Title;
        }
    }

    /// <summary>
    /// Same platform split as GetTitle, so on AmazonStorage the title and file name are identical;
    /// elsewhere the file name is the zip entry name.
    /// </summary>
    private string GetFileName(string entryName, VaultDriveMetadata driveMetaData)
    {
        switch (_configuration.MigrationPlatformImport)
        {
            case MigrationPlatformImport.AmazonStorage:
            {
                return GetTruncateTitleWithDocId(entryName, driveMetaData);
            }
            default:
                return entryName;
        }
    }

    /// <summary>
    /// Builds "&lt;title without extension&gt;_ID_&lt;docId&gt;&lt;entry extension&gt;". Example:
    /// title "Report.docx", entry "Report.docx" and docId "abc123" give shortTitle "Report" and ext
    /// ".docx". On AmazonStorage the limit is 1024 - 6 - 5 = 1013, so nothing is cut and the result
    /// is "Report_ID_abc123.docx".
    /// </summary>
    private string GetTruncateTitleWithDocId(string entryName, VaultDriveMetadata driveMetaData)
    {
        var docId = driveMetaData.DocId;
        var shortTitle = Path.GetFileNameWithoutExtension(driveMetaData.Title) ?? string.Empty;
        var ext = Path.GetExtension(entryName);

        // Truncate title so once the ID and extension are appended we stay within the platform's maximum length
        shortTitle = shortTitle
            .Substring(0, Math.Min(shortTitle.Length, GetMaxTitleLengthByPlatform() - docId.Length - ext.Length));

        return shortTitle + "_ID_" + docId + ext;
    }

    private int GetMaxTitleLengthByPlatform()
    {
        switch (_configuration.MigrationPlatformImport)
        {
            case MigrationPlatformImport.AmazonStorage:
                return 1024;
            default:
                return 248;
        }
    }

    /// <summary>
    /// For a deprovisioning archive, an empty parent folder list becomes the single My Drive name
    /// and the method stops; a null list does not match that check. Otherwise, folder ids and names
    /// are set only when a SharePoint top-level folder is configured.
    /// </summary>
    private void SetParentFolderIds()
    {
        if (_configuration.IsDeprovisioningArchive)
        {
            if (_document.ParentFolders?.Count == 0)
            {
                _document.ParentFolders = new List<string> { GoogleConsts.MyDriveName };
                return;
            }
        }

        if (String.IsNullOrEmpty(_configuration.SharePointTopLevelFolder))
            return;

        InternalDocument.SetParentFolderIds(_configuration, _document.ParentFolders, _user);
        _document.FolderNames = InternalDocument.SetFolderNames(_configuration, new List<string> { null }, _user);
    }

    /// <summary>
    /// The owner is the first ACL entry with the owner role, which is the first author entry
    /// because GetSharingRecords adds owners first. With DocumentsSetMigratingUserAsOwner set, the
    /// owner email is cleared and that entry is changed to writer. With an empty list, nothing
    /// changes.
    /// </summary>
    private void SetDocumentOwnerAndPermissions()
    {
        AclItem owner = _document.AclList.FirstOrDefault(x => x.Role.Equals(GoogleConsts.ROLE_OWNER));

        if (owner != null)
        {
            _document.OwnerEmail = owner.User;

            if (_configuration.DocumentsSetMigratingUserAsOwner)
            {
                _document.OwnerEmail = string.Empty;
                owner.Role = GoogleConsts.ROLE_WRITER;
            }
        }
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Looks up the cache row whose Id is the entry name and whose UserId is the import name, then
    /// deserializes its Value column as JSON; a missing or empty value yields null.
    /// </summary>
    private VaultDriveMetadata LoadFileMetaDataFromCache(string entryName)
    {
        InternalObjectCache docLabel =
            new(_configuration, null)
            {
                Id = entryName,
                UserId = _user.ImportName
            };

        string fileMetaData = dbAccess
            .LoadSingleValue(nameof(InternalObjectCache.Value), docLabel)
            ?.ToString();

        return !String.IsNullOrEmpty(fileMetaData)
            ? JsonSerializer.Deserialize<VaultDriveMetadata>(fileMetaData)
            : null;
    }

    /// <summary>
    /// With do_not_persist sharing the list is empty; otherwise it holds author entries as owners,
    /// then collaborators as writers, then viewers as readers, in that order.
    /// </summary>
    private List<AclItem> GetSharingRecords(VaultDriveMetadata metaData)
    {
        if (_configuration.DocumentFileSystemSharingType == DocumentEmailSharingType.do_not_persist)
            return new List<AclItem>();

        List<AclItem> aclItemList = new List<AclItem>();

        aclItemList.AddRange(GetAllPrivilegesForUsers(metaData.Author, GoogleConsts.ROLE_OWNER));
        aclItemList.AddRange(GetAllPrivilegesForUsers(metaData.Collaborators, GoogleConsts.ROLE_WRITER));
        aclItemList.AddRange(GetAllPrivilegesForUsers(metaData.Viewers, GoogleConsts.ROLE_READER));

        return aclItemList;
    }

    private IEnumerable<AclItem> GetAllPrivilegesForUsers(string links, string role)
    {
        var users = links?.Split([';'], StringSplitOptions.RemoveEmptyEntries);

        if (users == null)
        {
            IEnumerable<AclItem> aItemList = new List<AclItem>();

            return aItemList;
        }

        var linkAclItemList = users.Select(w => new AclItem
        {
            Scope = GoogleConsts.SCOPE_USER,
            User = w,
            Role = role,
        });

        return linkAclItemList;
    }
    #endregion
    #endregion
}

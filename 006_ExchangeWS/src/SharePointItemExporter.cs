/*
 * Turns one SharePoint item into an InternalDocument and saves it through the base exporter. The
 * constructor fixes the message id, type, user and whether documents go to a team target.
 * ExportSharePointDocument builds the document, runs it through the document filter rules, sets
 * parent folder ids and folder names, then calls base Save. A filtered-out item returns false
 * without saving, a saved one returns true, and any exception is logged and rethrown.
 */
using mireza.Common;
using mireza.Migration.Core;
using Microsoft.SharePoint.Client;
using mireza.Migration.ExchangeWS;
using System;
using System.Collections.Generic;

internal sealed class SharePointItemExporter : ItemExporterBase, IDisposable
{
    /// <summary>
    /// When true, parent folder ids are set using the new document id instead of the user id.
    /// </summary>
    private readonly bool _saveInTeam;

    #region Constructors
    public SharePointItemExporter(Configuration configuration, UserConfiguration user, string messageId, MessageType messageType, bool saveInTeam)
        : base(configuration)
    {
        _messageId = messageId;
        _messageType = messageType;
        _user = user;
        _userId = _user.ImportName;
        _configuration = configuration;
        _saveInTeam = saveInTeam;
    }
    #endregion Constructors

    #region Code

    private static NLog.Logger _logger = NLog.LogManager.GetLogger(StringTable.xp(1968619204));

    /// <summary>
    /// Dispose
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Export a SharePoint document
    /// </summary>
    /// <param name="driveItem"></param>
    /// <param name="newId"></param>
    /// <param name="statistics"></param>
    /// <returns></returns>
    public bool ExportSharePointDocument(InternalSharePointItem driveItem, string newId, UserStatistics statistics, string hash, bool forceRemigration)
    {
        try
        {
            var extension = StringUtil.GetExtensionSafe(driveItem.Title);

            // Folders get an empty MIME type, extension and file name and a size of 0, whatever
            // the source reports. FileBytes starts empty, and a null library list becomes an empty
            // list.
            _document = new InternalDocument(_configuration, _user.ImportName)
            {
                Id = newId,
                OriginalLocation = driveItem.UniqueId,
                ParentFolders = new System.Collections.Generic.List<string>() { driveItem.ParentId },
                IsFolder = driveItem.IsFolder,
                MimeType = driveItem.IsFolder ? string.Empty : StringUtil.GetMimeTypeFromExtension(extension),
                Extension = driveItem.IsFolder ? string.Empty : extension,
                FileName = driveItem.IsFolder ? string.Empty : driveItem.Title,
                Title = driveItem.Title,
                FileSize = driveItem.IsFolder ? 0 : driveItem.FileSize,
                FileBytes = new byte[0],
                LastModified = driveItem.LastModified,
                Created = driveItem.Created,
                AclList = driveItem.AclItems,
                StreamLocation = driveItem.StreamLocation,
                StreamType = driveItem.StreamType,
                SharePointMeta = driveItem.SharePointMetaData,
                ForceRemigration = forceRemigration,
                Hash = hash,
                SharePointDocumentLibraryTitle = driveItem.LibraryIdTitle == null ? new System.Collections.Generic.List<SharePointDocumentLibrary>() : driveItem.LibraryIdTitle,
                OriginalUriLocation = driveItem.OriginalUriLocation
            };
            // Should we migrate this one or not?
            if (!DocumentFilter.CheckDocumentRules(_configuration, new DocumentFilterModel
            {
                MessageId = _messageId,
                UserId = _userId,
                Created = _document.Created,
                Extension = _document.Extension,
                IsFolder = _document.IsFolder,
                LastModified = _document.LastModified,
                MimeType = _document.MimeType,
                Title = _document.Title
            }))
            {
                // Rejected by the filter rules: nothing is saved, and false tells the caller the
                // item was skipped.
                return false;
            }

            InternalDocument.SetParentFolderIds(_configuration, _document.ParentFolders, _saveInTeam ? newId : _userId);
            // A null or empty source folder becomes a single empty-string entry, so SetFolderNames
            // always receives a one-element list.
            _document.FolderNames = InternalDocument.SetFolderNames(_configuration, string.IsNullOrEmpty(driveItem.Folder) ? new List<string> { string.Empty } : new System.Collections.Generic.List<string> { driveItem.Folder }, _user);

            // Saving happens only after filtering and folder setup; the method reaches return true
            // only if Save does not throw.
            base.Save(statistics, true);
            _logger.Debug(string.Format(StringTable.xp(1968619071), _document));
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, StringTable.xp(1968619021) + ex.Message);
            // Rethrown after logging, so a failure never reaches the return true below.
            throw;
        }
        return true;
    }

    #endregion Code
}

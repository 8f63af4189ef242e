/*
 * Builds an InternalDocument from a SharePoint item, checks it against the configured document
 * filter rules, resolves parent folder ids and names for items that are not top-level folders, and
 * can then persist it through the base class Save. The built document is kept in the _document
 * field before Save is called. ImportItem returns an ImportResult that carries a status string
 * and, on success, that document. IsImported runs the same path with saving turned on and reduces
 * the result to whether the status is Success.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Text.Json;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.FileSystem;
using mireza.Migration.SharePoint;

internal sealed class DocumentItemExporter : ItemExporterBase
{
	/// <summary>
	/// The user's ImportName becomes _userId, so a null user fails here. The message id and type
	/// stored here are what the filter check uses later.
	/// </summary>
	public DocumentItemExporter(Configuration configuration, UserConfiguration user, string messageId, MessageType messageType) : base(configuration)
	{
		_messageId = messageId;
		_messageType = messageType;
		_user = user;
		_userId = _user.ImportName;
		_configuration = configuration;
	}

	private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(nameof(DocumentItemExporter));

	/// <summary>
	/// Passes a null parent file id and Save true, so checking also persists the item. An item
	/// rejected by the filter returns ContinueNoSave and so yields false.
	/// </summary>
	public bool IsImported(InternalSharePointItem item, string messageId, IUserStatistics userstats, string hash, bool forceRemigration, FailedItemRetry failedItemRetry, List<string> olds)
	{
		return ImportItem(item, messageId, userstats, hash, forceRemigration, null, failedItemRetry, olds,true).Status.Equals(FileMigrationStatus.Success);
	}

	internal sealed class ImportResult
	{
		/// <summary>
		/// A status that ThrowIf treats as empty is rejected. Document is optional and stays null
		/// for filtered-out results.
		/// </summary>
		public ImportResult(string sx, InternalDocument doc=null)
		{
			ThrowIf.Argument.IsEmpty(sx, nameof(sx));
			Status = sx;
			Document = doc;
		}
		private string _status;
		private InternalDocument _document;

		public string Status { get => _status; set => _status = value; }
		public InternalDocument Document { get => _document; set => _document = value; }

		public override string ToString()
		{
			// System.Text.Json writes the public Status and Document properties.
			return JsonSerializer.Serialize(this);
		}
	}
	/// <summary>
	/// The argument checks run inside the try, so a bad argument is logged as a warning and then
	/// rethrown like any other failure.
	/// </summary>
	public ImportResult ImportItem(InternalSharePointItem item, string messageId, IUserStatistics userstats, string hash, bool forceRemigration, string parentFileId, FailedItemRetry failedItemRetry, List<string> olds, bool Save)
	{
		try
		{
			ThrowIf.Argument.IsNull(item, nameof(item));
			ThrowIf.Argument.IsEmpty(messageId, nameof(messageId));
			ThrowIf.Argument.IsNull(userstats, nameof(userstats));

			// The extension is computed once and used only for files; folders get an empty
			// MimeType and Extension and a FileSize of 0.
			var sExtension = item.Name.GetExtensionSafe();

			// Missing optional item data is replaced with empty values: Metadata, ParentFileId,
			// CheckInComment, PreviousOriginalLocations and the library list. Folders also drop
			// FailedItemRetry.
			_document = new InternalDocument(_configuration, _user.ImportName)
			{
				Id = messageId,
				OriginalLocation = item.UniqueId,
				ParentFolders = new List<string>() { item.ParentId },
				IsFolder = item.IsFolder,
				MimeType = (!item.IsFolder ? sExtension.GetMimeTypeFromExtension() : string.Empty),
				Extension = (item.IsFolder ? string.Empty : sExtension),
				FileName = item.Name,
				Title = GetTitle(item),
				FileSize = item.IsFolder ? 0 : item.FileSize,
				FileBytes = new byte[0],
				LastModified = item.LastModified,
				Created = item.Created,
				AclList = item.AclItems,
				StreamLocation = item.StreamLocation,
				StreamType = item.StreamType,
				CreatedBy = item.CreatedBy,
				LastModifiedBy = item.LastModifiedBy,
				IsOneNoteNotebook = item.IsOneNoteNotebook,
				ForceRemigration = forceRemigration,
				Hash = hash,
				SharePointDocumentLibraryTitle = item.LibraryIdTitle == null ? new List<SharePointDocumentLibrary>(0) : new List<SharePointDocumentLibrary> { item.LibraryIdTitle },
				OriginalUriLocation = item.OriginalUriLocation,
				IsSharePointLibrary = item.IsSharePointLibrary,
				Description = item.Description,
				Metadata = item.CustomFields ?? new Dictionary<string, object>(),
				ParentFileId = parentFileId ?? string.Empty,
				CheckInComment = item.CheckInComment ?? string.Empty,
				Version = new FileVersion(item.Version.Key, item.Version.Value),
				PreviousOriginalLocations = olds ?? new List<string>(0),
				FailedItemRetry = item.IsFolder ? null : failedItemRetry,
			};

			// The filter uses the message and user ids from the constructor, not the messageId
			// argument, and it matches on FileName. On rejection no Document is returned, and
			// folder resolution and Save are skipped.
			if (!DocumentFilter.CheckDocumentRules(_configuration, new DocumentFilterModel
			{
				MessageId = _messageId,
				UserId = _userId,
				Created = _document.Created,
				Extension = _document.Extension,
				IsFolder = _document.IsFolder,
				LastModified = _document.LastModified,
				MimeType = _document.MimeType,
				Title = _document.FileName,
			})) return new ImportResult(FileMigrationStatus.ContinueNoSave);

			// For top-level folders this step is skipped. An empty Folder is passed on as a list
			// holding one empty string.
			if (!item.IsTopLevelFolder)
			{
				InternalDocument.SetParentFolderIds(_configuration, _document.ParentFolders, _user);
				_document.FolderNames = InternalDocument.SetFolderNames(_configuration, string.IsNullOrEmpty(item.Folder) ? new List<string> { string.Empty } : new List<string> { item.Folder }, _user);
			}

			// With Save false the caller still gets the built document back but nothing is
			// persisted.
			if (Save)
			{
				base.Save(userstats, true, null);
				logger.Debug<InternalDocument>("Saved : {0}", _document);
			}
		}
		catch (Exception ex)
		{
			logger.Warn(ex, "ProcessItems: {0}", ex.Message);
			throw;
		}
		return new ImportResult(FileMigrationStatus.Success,_document);
	}

	private string GetTitle(InternalSharePointItem item)
	{
		// A SharePoint import takes the item Title, or an empty string when Title is null. Every
		// other platform takes the item Name.
		return _configuration.MigrationPlatformImport != MigrationPlatformImport.SharePoint ? item.Name : item.Title ?? string.Empty;
	}
}

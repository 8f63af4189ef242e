/*
 * Turns one PST mail item into the target system's email model and passes it on for import. The
 * constructor builds the model from folder, draft, read and category data. Callers can then supply
 * extended MAPI properties and raw headers through the setters before calling Export. Export gets
 * MIME bytes from an archive rehydration service or by saving the parsed message, fills the model,
 * optionally strips attachments, checks the required fields and post-processes the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Pst;
using Message = Independentsoft.Email.Mime.Message;
using FolderInfo = mireza.Migration.Pst.FolderInfo;

/// <summary>
/// Exports a single MIME mail message of a PST archive.
/// </summary>
internal sealed class MailMessageExporter :
	ItemExporterBase, IDisposable
{
	#region Private Fields

	private readonly Message _message;
	private readonly string _archiveReference;
	/// <summary>
	/// Set only through SetExtendedProperties and used by Export for both rehydration and the
	/// model, so it must be assigned before Export runs.
	/// </summary>
	private List<ExtendedMapiProperty> _extendedProperties;
	/// <summary>
	/// Raw header text that RestoreRecipientHeaders parses when the MIME content lacks recipients;
	/// empty or null disables restoration.
	/// </summary>
	private string _headers;
	private string _bodyText;

	#endregion

	#region Constructor

	/// <summary>
	/// The base fields are assigned before Initialize, because Initialize reads _userId and
	/// _configuration when it creates EmailMessage.
	/// </summary>
	public MailMessageExporter(Configuration configuration, UserConfiguration user, Message message, FolderInfo folderInfo,
		string messageId, IList<string> categories, bool isDraft, bool isRead, string archiveReference) :
		base(configuration)
	{
		_user = user;
		_userId = user.ImportName;
		_folderName = folderInfo.Name;
		_message = message;
		_messageId = messageId;
		_messageType = MessageType.Mail;
		_archiveReference = archiveReference;
		Initialize(folderInfo, messageId, categories, isDraft, isRead);
	}

	#endregion

	#region Private Fields

	private static readonly Logger logger = LogManager.GetLogger("Migration.Pst.Mail");

	#endregion

	#region Public Methods

	public List<ExtendedMapiProperty> GetExtendedProperties()
	{
		return _extendedProperties;
	}

	public void SetExtendedProperties(List<ExtendedMapiProperty> properties)
	{
		_extendedProperties = properties;
	}

	public string GetHeaders()
	{
		return _headers;
	}

	public void SetHeaders(string headers)
	{
		_headers = headers;
	}

	public string GetBodyText()
	{
		return _bodyText;
	}

	public void SetBodyText(string bodyText)
	{
		_bodyText = bodyText;
	}

	public void Dispose()
	{
		base.Dispose();
	}

	/// <summary>
	/// Creates the mail on target system 
	/// </summary>
	public bool Export(UserStatistics userStatistics)
	{
		try
		{
			byte[]? mimeBytes = null;

			// Rehydration is tried only when both the archive URI and the API key are configured;
			// otherwise mimeBytes stays null.
			if (!string.IsNullOrEmpty(_configuration.PstArchive2AnywhereUri) &&
			    !string.IsNullOrEmpty(_configuration.PstArchive2AnywhereApiKey))
			{
				mimeBytes = StubRehydrationShared.RehyrateA2AStub(_userId, _configuration.PstArchive2AnywhereUri,
					_configuration.PstArchive2AnywhereApiKey, _configuration.PstArchive2AnywhereTimeout,
					_configuration.PstArchive2AnywhereRetry, GetExtendedProperties(), _archiveReference,
					_configuration.PstArchive2AnywhereType);
			}

			// A null result from rehydration also falls back to the locally parsed message, so an
			// unconfigured or unsuccessful rehydration still exports the item.
			if (mimeBytes == null)
			{
				using (var stream = new MemoryStream())
				{
					_message.Save(stream);
					mimeBytes = stream.ToArray();
				}
			}

			EmailMessage.SetFromMimeBytes(mimeBytes);

			// A null property list leaves any properties already on the model untouched.
			if (GetExtendedProperties() != null)
				EmailMessage.ExtendedMapiProperties = GetExtendedProperties();

			EmailMessage.EmailDate = _message.Date;

			// When attachments are not migrated, the message can be labelled as modified, and only
			// if a label text is configured; the attachments are then dropped.
			if (!_configuration.MigrateAttachments)
			{
				if (_configuration.LabelModifiedMessages &&
				    !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
				{
					EmailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
				}

				EmailMessage.DropAttachments();
			}

			// If required fields are missing, Export returns false without post-processing or
			// counting the message.
			if (!CheckRequiredFields(EmailMessage, _configuration.ImportDomain, RestoreRecipientHeaders()))
				return false;

			PostProcessMessage(userStatistics, _user, false);
			return true;
		}
		catch (Exception e)
		{
			// Logs the message id and error text, then rethrows so the caller still sees the
			// original exception.
			logger.Warn(StringDecoder.Resolve(-315406341), _messageId, e.Message);
			throw;
		}
	}

	#endregion

	#region Private Methods

	private void Initialize(FolderInfo folderInfo, string messageId, IList<string> categories, bool isDraft, bool isRead)
	{
		// The model is created fresh here, so every flag, label and id below applies to this
		// message only.
		EmailMessage = MailMessageFactory.Create(_configuration, _userId);
		EmailMessage.IsRead = isRead;
		EmailMessage.IsArchive = true;
		ApplyFolderFlags(folderInfo, isDraft);
		EmailMessage.UserId = _userId;
		EmailMessage.Id = messageId;

		// Each category becomes a label only when category labelling is enabled and the list is
		// non-null and non-empty.
		if (_configuration.CategoryLabels && categories != null && categories.Count > 0)
		{
			foreach (var category in categories)
			{
				EmailMessage.AddLabel(category);
			}
		}
	}

	/// <summary>
	/// The archive-naming mode decides how folder data is mapped. The original-structure modes
	/// derive sent, draft, inbox and trash flags from the folder type. The PST-structure modes keep
	/// the PST folder name. Any other mode files every message under the archive label.
	/// </summary>
	private void ApplyFolderFlags(FolderInfo folderInfo, bool isDraft)
	{
		if (_configuration.PstArchiveNaming == PstArchiveNaming.OriginalFolderStructure ||
		    _configuration.PstArchiveNaming == PstArchiveNaming.OriginalLabelAndFolderStructure)
		{
			EmailMessage.IsSent = folderInfo.Type == PstFolderType.SentItems ||
			                      folderInfo.Type == PstFolderType.SentItemsSub;
			// The caller's isDraft flag can mark a draft even when the message is not in the Draft
			// folder.
			EmailMessage.IsDraft = folderInfo.Type == PstFolderType.Draft || isDraft;
			EmailMessage.IsInbox = folderInfo.Type == PstFolderType.InboxMail ||
			                       folderInfo.Type == PstFolderType.InboxMailSub;
			EmailMessage.IsTrash = folderInfo.Type == PstFolderType.DeletedItems ||
			                       folderInfo.Type == PstFolderType.DeletedItemsSub;

			// Top-level special folders map to flags only, while their subfolders and other
			// folders keep their name. For example, SentItems sets IsSent and no folder name, and
			// SentItemsSub sets IsSent plus FolderName.
			if (folderInfo.Type != PstFolderType.InboxMail && folderInfo.Type != PstFolderType.SentItems &&
			    folderInfo.Type != PstFolderType.DeletedItems && folderInfo.Type != PstFolderType.Draft)
			{
				EmailMessage.FolderName = folderInfo.Name;
			}

			if (_configuration.PstArchiveNaming == PstArchiveNaming.OriginalLabelAndFolderStructure)
				EmailMessage.AddLabel(_configuration.PstArchiveLabel);
		}
		else if (_configuration.PstArchiveNaming == PstArchiveNaming.PstFolderStructure ||
		         _configuration.PstArchiveNaming == PstArchiveNaming.PstLabelAndFolderStructure)
		{
			EmailMessage.FolderName = folderInfo.Name;

			if (_configuration.PstArchiveNaming == PstArchiveNaming.PstLabelAndFolderStructure)
				EmailMessage.AddLabel(_configuration.PstArchiveLabel);
		}
		else
		{
			EmailMessage.FolderName = _configuration.PstArchiveLabel;
		}
	}

	/// <summary>
	/// Copies recipient headers from the stored header text into the model for each recipient list
	/// that is empty. Only the result of the first lookup, taken when NumTo is zero, becomes the
	/// return value; the other two lookups are ignored.
	/// </summary>
	private bool RestoreRecipientHeaders()
	{
		if (string.IsNullOrEmpty(GetHeaders()))
			return false;

		var headers = StringUtil.GetMessageHeaderCollection(GetHeaders(), false);
		// A null or empty parsed collection means nothing can be restored, so the method reports
		// false.
		if (headers == null || headers.Count == 0)
			return false;

		var restored = false;

		if (EmailMessage.NumTo == 0)
			restored = AddHeader(StringDecoder.Resolve(-315408353));

		if (EmailMessage.NumCC == 0)
			AddHeader(StringDecoder.Resolve(-315408288));

		if (EmailMessage.NumBcc == 0)
			AddHeader(StringDecoder.Resolve(-315408279));

		return restored;

		// Adds the named header only when it has a non-empty value and reports whether it did.
		bool AddHeader(string name)
		{
			if (!string.IsNullOrEmpty(headers[name]))
			{
				EmailMessage.AddHeaderField(name, headers[name]);
				return true;
			}

			return false;
		}
	}

	#endregion
}

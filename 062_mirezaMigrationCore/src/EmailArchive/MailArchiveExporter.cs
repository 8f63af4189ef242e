/*
 * Reads mbox archives one message at a time and stages each message for migration, applying id,
 * duplicate, date, history and folder filters along the way. ProcessFile and ProcessStream choose
 * a parser, optionally open the label cache, and pass control to ProcessInternalParser. That
 * method loops until the parser yields an empty message, hashes each message, and builds the
 * message object either from MIME bytes or, in deprovisioning mode, from an encrypted temp file.
 * ExportEmail then builds a per-import id, drops ids this instance has already seen, merges cached
 * labels, sets the destination folder or labels, checks AllowFolderMigration and saves through
 * SaveExportEmail. The constructor fixes the special folder list, the auto-id flag and the
 * label-destination flag from either the Google Vault settings or the file system settings; the
 * seen-id set and the cache accessor are shared across calls on one instance.
 */
using mireza.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace mireza.Migration.Core.EmailArchive
{
	public class MailArchiveExporter : IMailArchiveExporter
	{
		private static readonly NLog.Logger _log = NLog.LogManager.GetLogger(gh.bpc(-1015166374));

		protected readonly Configuration _configuration;
		protected readonly UserConfiguration _userConfiguration;
		protected readonly UserStatistics _statistics;
		protected readonly Interfaces.IImportMonitor _monitor;
		/// <summary>
		/// Ordered special folder names. Indexes 0 to 3 are read, so the list must hold at least
		/// four entries; SetDestinationIfFolderIsSpecial maps them to inbox, draft, sent and trash
		/// in that order.
		/// </summary>
		private readonly List<string> _specialFolderNames;
		/// <summary>
		/// When true, a message without an id header gets a generated id instead of being rejected.
		/// </summary>
		private readonly bool _specialAutoMessageIds;
		/// <summary>
		/// True when the active platform's destination type is EmailLabel; in that case
		/// IsExportFolderNameType filters only by the labels header.
		/// </summary>
		private readonly bool _isEmailLabelDestinationFolderType;
		/// <summary>
		/// Label cache accessor. It is replaced by each ProcessFile or ProcessStream call that has
		/// hasCachedLabels set, and it is read only by GetLabelsFromFile in that case.
		/// </summary>
		private IDbAccess _dbAccessor;
		private int _count;
		/// <summary>
		/// Per-import message ids already handled by this instance, across every file and stream it
		/// processes; ExportEmail skips a second message with the same id.
		/// </summary>
		private readonly HybridSet<string> _alreadySeenIds = new HybridSet<string>(false);

		public MailArchiveExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics statistics, Interfaces.IImportMonitor monitor)
		{
			ThrowIf.Argument.IsNull(configuration, gh.bpc(-1015177768));
			ThrowIf.Argument.IsNull(userConfiguration, gh.bpc(-1015165451));
			// statistics must be a UserStatistics, because any other implementation casts to null
			// and fails this check.
			ThrowIf.Argument.IsNull(statistics as UserStatistics, gh.bpc(-1015165555));

			this._configuration = configuration;
			this._userConfiguration = userConfiguration;
			this._statistics = statistics as UserStatistics;
			this._monitor = monitor;

			// GoogleVault uses its own archive settings; every other platform, GoogleTakeout
			// included, uses the file system archive settings.
			if (_configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
			{
				_specialFolderNames = _configuration.GoogleVaultArchiveSpecialFolderNames;
				_specialAutoMessageIds = _configuration.GoogleVaultArchiveAutoMessageIds;
				_isEmailLabelDestinationFolderType = _configuration.GoogleVaultArchiveDestinationFolderType == GoogleVaultArchiveDestinationFolderType.EmailLabel;
			}
			else
			{
				_specialFolderNames = _configuration.FileSystemArchiveSpecialFolderNames;
				_specialAutoMessageIds = _configuration.FileSystemArchiveAutoMessageIds;
				_isEmailLabelDestinationFolderType = _configuration.FileSystemArchiveDestinationFolderType == FileSystemArchiveDestinationFolderType.EmailLabel;
			}
			_log.Debug(gh.bpc(-1015165540), StringUtil.GetListString(_specialFolderNames));
		}

		public void ProcessFile(string filePath, string folderName, bool hasCachedLabels = false,
			bool isChat = false)
		{
			ThrowIf.Argument.IsEmpty(filePath, gh.bpc(-1015166352));
			ThrowIf.Argument.IsNull(folderName, gh.bpc(-1015166463));

			ProcessFileInternal(filePath: filePath, folderName: folderName,
				hasCachedLabels: hasCachedLabels, isChat: isChat);
		}

		public void ProcessStream(Stream stream, string filePath, string folderName, bool hasCachedLabels = false,
			bool isChat = false)
		{
			ThrowIf.Argument.IsEmpty(filePath, gh.bpc(-1015166352));
			ThrowIf.Argument.IsNull(stream, gh.bpc(-1015181322));

			// The stream is always parsed as MboxRd with a fixed archive id, regardless of
			// FileSystemArchiveFormatType.
			ProcessInternal(stream: stream, filePath: filePath, folderName: folderName,
				hasCachedLabels: hasCachedLabels, isChat: isChat,
				archiveId: gh.bpc(-1015166448));
		}

		private void ProcessInternal(Stream stream, string filePath, string folderName, bool hasCachedLabels,
			bool isChat, string archiveId)
		{
			_log.Debug(gh.bpc(-1015166428), filePath, folderName);

			// The accessor must exist before parsing starts, because GetLabelsFromFile reads it
			// for each message when hasCachedLabels is true.
			if (hasCachedLabels)
			{
				_dbAccessor = DbAccessFactory.Create(_configuration, typeof(InternalObjectCache),
					this._userConfiguration.ImportName, cacheMode: true, deleteOnClose: false, preview: false);
			}

			var parser = new MboxoBinaryParser(stream, FileSystemArchiveFormatType.MboxRd, archiveId);
			try
			{
				ProcessInternalParser(filePath, folderName, hasCachedLabels, parser, isChat);
			}
			finally
			{
				// Runs whether or not parsing throws.
				parser.Dispose();
			}
		}

		private void ProcessFileInternal(string filePath, string folderName, bool hasCachedLabels, bool isChat)
		{
			_log.Debug(gh.bpc(-1015166229), filePath, folderName);

			if (hasCachedLabels)
			{
				_dbAccessor = DbAccessFactory.Create(_configuration, typeof(InternalObjectCache),
					this._userConfiguration.ImportName, cacheMode: true, deleteOnClose: false, preview: false);
			}
			// The parser type follows the configured archive format for this file.
			using (var parser = MboxBinaryParserFactory.GetParserForSelectedFormat(
				_configuration.FileSystemArchiveFormatType, filePath))
			{
				ProcessInternalParser(filePath, folderName, hasCachedLabels, parser, isChat);
			}
		}

		/// <summary>
		/// Drives the whole read loop for one parser. A failure in one message is caught, recorded
		/// and followed by another call to the parser, so one bad message does not end the loop;
		/// only an empty message ends it.
		/// </summary>
		private void ProcessInternalParser(string filePath, string folderName, bool hasCachedLabels,
			MboxBinaryParser parser, bool isChat)
		{
			// One-based position of the current message. It advances only after a non-empty
			// message is read, so error results name the failing message's position.
			int currentEmailNum = 1;
			bool isMoreEmails = true;
			string emailsTempFilePath;
			IInternalMailMessage emailObject;

			while (isMoreEmails)
			{
				// Each pass gets a fresh temp path and message object, so no state from the
				// previous message carries over.
				emailsTempFilePath = MailMessageUtils.GetTempFileName(_configuration);
				emailObject = MailMessageFactory.Create(_configuration, _userConfiguration.ImportName);

				bool hadExistingTempFile = false;
				try
				{
					// A failure here is caught below and recorded as an error for the current
					// position.
					MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _log,
						gh.bpc(-1015166290));

					string nextId;
					bool exported = false;
					using (Stream emailStream = CreateEmailStream(emailsTempFilePath))
					{
						// Writes the next message into emailStream; an empty stream afterwards
						// marks the end of the archive.
						parser.GetNextEmail(emailStream, out nextId);

						if (emailStream is Rfc822CryptoStream cryptStream)
						{
							// The encrypting stream must finish writing before the hash of its
							// stored file can be read.
							cryptStream.CompleteWrite();
							emailObject.Md5Hash = cryptStream.GetDestinationHash();
						}
						else if (emailStream is MemoryStream memStream)
						{
							// GetBuffer returns the whole backing array, which can be longer than
							// the data, so the hash covers only Length bytes.
							emailObject.Md5Hash =
								StringUtil.MD5(memStream.GetBuffer(), 0, (int)memStream.Length, false);
						}

						if (emailStream != null && emailStream.Length > 0)
						{
							if (_configuration.IsDeprovisioningMode)
							{
								// In this mode the message object is built from the encrypted
								// file's headers, and the file is moved to a path derived from the
								// message id.
								hadExistingTempFile = DeprovisioningMakeEmailObject(emailsTempFilePath, emailStream,
									emailObject);
							}
							else if (!emailObject.SetFromMimeBytes(emailStream.CopyAsByteArray()))
							{
								// Caught by the handler below, which records an error for this
								// message.
								throw new MailArchiveExportException(gh.bpc(-1015166275));
							}

							// When a staged file for this id already exists, the message is not
							// exported again.
							if (!hadExistingTempFile)
							{
								// If the parser gives no id, or an id equal (ignoring case) to a
								// fixed value, the parsed message's MessageId is used instead;
								// ExportEmail uses this id only in log lines.
								if (String.IsNullOrEmpty(nextId) || nextId.Equals(gh.bpc(-1015166127), StringComparison.OrdinalIgnoreCase))
								{
									nextId = emailObject.MessageId;
								}
								exported = ExportEmail(emailObject, filePath, folderName, nextId,
									hasCachedLabels, isChat);
							}
							// Counts every non-empty message, whether it was exported or not.
							currentEmailNum++;
						}
						else
						{
							// Empty output means the parser has no more messages, so the loop ends
							// after this pass.
							isMoreEmails = false;
						}
					}

          // Cleanup unsaved temp file
          // We don't cleanup an existing email since that file is about to be used.
          if (IsUnusedTempFileDuringDeprovisioning(isMoreEmails, exported) && !hadExistingTempFile)
					{
						// Reached only in deprovisioning mode, while the loop continues and the
						// message was neither exported nor already staged. In plain mode the
						// message lived in memory, so there is no file to remove.
						AutoDeleteFileStream.Delete(emailsTempFilePath);
            MailMessageUtils.CleanupTempFile(_configuration, emailObject);
					}
 				}
				catch (Exception ex)
				{
				  // Logs the failure, releases the temp file and the message resources, and
				  // records an error with the message position. isMoreEmails stays true, so the
				  // loop asks the parser for the next message.
				  string messageTypeName = MessageIdHelper.GetMessageTypeName(isChat);
					_log.Warn(ex, gh.bpc(-1015166102), filePath,
						messageTypeName, ex.Message);
					AutoDeleteFileStream.Delete(emailsTempFilePath);
					MailMessageUtils.CleanupTempFile(_configuration, emailObject);
					ItemResult.SaveMessageError(_configuration, _statistics, _userConfiguration.ImportName,
            String.Format(gh.bpc(-1015166164), currentEmailNum, ex.Message), ex);
				}
			}
			// currentEmailNum starts at 1, so after three non-empty messages it is 4 and the log
			// reports 3.
			_log.Debug(gh.bpc(-1015165973), filePath, folderName, currentEmailNum - 1);
		}

    /// <summary>
    /// True only in deprovisioning mode, when more messages follow and the current one was not
    /// exported.
    /// </summary>
    private bool IsUnusedTempFileDuringDeprovisioning(bool isMoreEmails, bool exported)
    {
      return _configuration.IsDeprovisioningMode && isMoreEmails && !exported;
    }

    /// <summary>
    /// Finishes the encrypted temp file, derives the message id from its headers, copies the
    /// encryption material and hash onto the message object, and moves the file to its id-based
    /// path. It returns true when that path already existed, in which case the file is not moved.
    /// </summary>
    private bool DeprovisioningMakeEmailObject(string tempFilePath, Stream stream, IInternalMailMessage emailObject)
		{
		  Rfc822CryptoStream cryptStream;
		  string uniqueId, uniqueDestinationFilePath;
		  bool hadExistingTempFile = false;

      // In deprovisioning mode, the only mode that calls this method, CreateEmailStream always
      // returns an Rfc822CryptoStream.
      cryptStream = stream as Rfc822CryptoStream;

			cryptStream.CompleteWrite();

		  uniqueId = MailMessageUtils.GetHeaderValue(cryptStream.Headers, gh.bpc(-1015166022));
		  // A missing id header either causes a throw, which the caller's loop records as an
		  // error, or gets a generated id when auto ids are enabled.
		  if (uniqueId == null)
		  {
		    if (!_specialAutoMessageIds)
		      throw new MailArchiveExportException(gh.bpc(-1015166903));

		    uniqueId = MessageIdHelper.AutoGenerateId(cryptStream.Headers);
		  }

      // Get original users email, if available
		  string originalUserEmail = MailMessageUtils.GetHeaderValue(cryptStream.Headers, gh.bpc(-1015166864));
      if (!String.IsNullOrEmpty(originalUserEmail))
        uniqueId = uniqueId + gh.bpc(-1015166975) + StringUtil.SHA1(originalUserEmail.ToUpperInvariant());

      // The object Id is the unique id, then the fixed separator, then the import name; the
      // unsuffixed id is written back into the header.
      emailObject.Id = String.Concat(uniqueId, gh.bpc(-1015166975), _userConfiguration.ImportName);
		  emailObject.AddHeaderField(gh.bpc(-1015166022), uniqueId);
      // The AES IV, key and random block that encrypted the staged file are carried on the message
      // object.
      emailObject.StoreIVBytes = cryptStream.Aes.IV;
		  emailObject.StoreKeyBytes = cryptStream.Aes.Key;
		  emailObject.StoreRandomValue = cryptStream.RandomBlock;
		  emailObject.Md5Hash = cryptStream.GetDestinationHash();

      MailMessageUtils.SetDeprovisioningHeaders(cryptStream.Headers, uniqueId, emailObject, cryptStream.Length,
        cryptStream.HasAttachments);

		  // Disposed before its backing file is moved below.
		  cryptStream.Dispose();

      // The destination path is derived from the message object, so it depends on the Id set
      // above. An existing file means this id was already staged, and the caller then keeps the
      // new temp file out of the export.
      uniqueDestinationFilePath = MailMessageUtils.GetTempFileName(this._configuration, emailObject);
		  if (Pri.LongPath.File.Exists(uniqueDestinationFilePath))
		  {
		    _log.Warn(gh.bpc(-1015166967), uniqueDestinationFilePath, emailObject.Id);
		    hadExistingTempFile = true;
		  }
		  else
		  {
		    Pri.LongPath.File.Move(tempFilePath, uniqueDestinationFilePath);
		    _log.Trace(gh.bpc(-1015166740), tempFilePath, uniqueDestinationFilePath);
		  }
		  return hadExistingTempFile;
		}

		/// <summary>
		/// Deprovisioning writes each message through an encrypting stream backed by the temp file;
		/// otherwise the message is buffered in memory.
		/// </summary>
		private Stream CreateEmailStream(string filePath)
		{
			if (_configuration.IsDeprovisioningMode)
			{
				return new Rfc822CryptoStream(filePath, FileHashType.Md5, FileHashUtils.GetImportType(_configuration),
					BackingFileOperation.Encrypt);
			}
			return new MemoryStream();
		}

		/// <summary>
		/// Filters, labels and saves one parsed message, returning true only when SaveExportEmail
		/// stores it. The steps run in this order: id check, duplicate check, date range, migration
		/// history, label merge, destination, folder rules, save.
		/// </summary>
		private bool ExportEmail(IInternalMailMessage emailObject, string fileName, string folderName, string id,
			bool hasCachedLabels, bool isChat)
		{
			string labelOrFolder = isChat ? gh.bpc(-1015166797) : gh.bpc(-1015166801);
			_log.Trace(gh.bpc(-1015166792), labelOrFolder, id);

			// Begin Message preparation
			emailObject.IsRead = true; // Default setting
      emailObject.IsChat = isChat;
			emailObject.IsVault = _configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault;

			// The raw header id is kept in orginalMessageId because the label cache is keyed by
			// it; messageId gets the import name appended below.
			string messageId = emailObject.GetHeaderField(gh.bpc(-1015166022));
      string orginalMessageId = messageId;

      emailObject.MessageId = messageId;
			// Without an id the message is either given a generated id or recorded as an export
			// failure and dropped.
			if (messageId == null)
			{
				if (this._specialAutoMessageIds)
				{
					messageId = MessageIdHelper.AutoGenerateId(emailObject);
          emailObject.MessageId = messageId;
				}
				else
				{
					string reason = gh.bpc(-1015166598)+ labelOrFolder;
					_log.Warn(reason);
					ItemResult.RecordItemExportFailure(_configuration, null, _userConfiguration.ImportName,
						MessageType.Mail,
						reason, _statistics);
					return false;
				}
			}
			// For example, header id A and import name U become A, then the fixed separator, then
			// U. This keeps the same message in different imports apart in the seen set and in the
			// history lookup.
			messageId = string.Concat(messageId, gh.bpc(-1015166975), this._userConfiguration.ImportName);

      // Skip if we've already processed this message.
			if (!_alreadySeenIds.Add(messageId))
			{
        _log.Debug(gh.bpc(-1015166682), messageId, id);

				return false;
			}

      emailObject.Id = messageId; // Set Id before any testing!

			// Determine if email is within date range
		  if (MailFilter.CheckMessageDateIsInRange(this._configuration, emailObject) == false)
		  {
        _log.Debug(gh.bpc(-1015166466), messageId, id);

		    return false;
		  }

		  // A message with a prior history result is stored as already migrated and not exported
		  // again.
		  if (mireza.Common.DI.DIProvider.Resolve<IMigrationHistoryWorkerManager>()
		    .HadHistoryResult(this._configuration, this._userConfiguration.ImportName, messageId))
		  {
        _log.Debug(gh.bpc(-1015167414), messageId, id);

				ItemResult.SaveAlreadyMigratedResult(_configuration, _statistics, messageId, 
					_userConfiguration.ImportName, MessageType.Mail,
          true, true, gh.bpc(-1015184817));
				return false;
			}

			// Cached labels must be merged into the header before
			// SetDestinationFolderForEmailObject reads it.
			AddLabelsFromHeaders(emailObject, id, hasCachedLabels, orginalMessageId);

      // Get the filename to add Gmail (special) labels in case those were not in the message headers
      var filename = Pri.LongPath.Path.GetFileName(fileName);

			SetDestinationFolderForEmailObject(StringExtensions.GetFileNameWithoutExtensionSafe(filename),
				folderName, emailObject);

      // Labels is read after SetDestinationFolderForEmailObject has added the non-special header
      // labels.
      if (_configuration.MigrateDeletedItemsToLitigationHold &&
				 emailObject.Labels.Contains(gh.bpc(-1015167444)))
			{
				emailObject.IsRecoverableItem = true;
			}

			// Only messages that pass the folder rules reach SaveExportEmail.
			if (IsExportFolderNameType(emailObject, messageId))
			{
			  if (SaveExportEmail(emailObject, messageId))
			    return true;

          _log.Debug(gh.bpc(-1015167426), messageId, id);
			}
			else
			{
        _log.Debug(gh.bpc(-1015167359), messageId, id);
			}
			return false;
		}

		/// <summary>
		/// With the EmailLabel destination type, only labels decide. Otherwise a set FolderName is
		/// tested on its own, and a message with no FolderName falls back to its labels.
		/// </summary>
		private bool IsExportFolderNameType(IInternalMailMessage emailObject, string messageId)
		{
			bool doExportMessageToLocation;
			string specificFolderName = emailObject.FolderName;
			// Using label as a filter
			if (this._isEmailLabelDestinationFolderType)
			{
				doExportMessageToLocation = HasExportableFolderTypeEmailLabel(emailObject, messageId);
			}
			else
			{
				string exportTypeString = GetExportTypeString(emailObject);
				if (!string.IsNullOrEmpty(specificFolderName))
				{
					_log.Trace(gh.bpc(-1015167122), exportTypeString, messageId, specificFolderName);
					doExportMessageToLocation = AllowFolderMigration(specificFolderName);
					if (doExportMessageToLocation == false)
					{
						_log.Trace(gh.bpc(-1015167173), messageId, specificFolderName);
					}
				}
				else
				{
					_log.Trace(gh.bpc(-1015167095), exportTypeString, messageId);
					doExportMessageToLocation = HasExportableFolderTypeEmailLabel(emailObject, messageId);
				}
			}

			return doExportMessageToLocation;
		}

		/// <summary>
		/// A message without a labels header passes. Otherwise the labels are split on commas, with
		/// empty entries removed and no trimming, and checked by the list form of
		/// AllowFolderMigration.
		/// </summary>
		private bool HasExportableFolderTypeEmailLabel(IInternalMailMessage emailObject, string messageId)
		{
			bool doExportMessageToLocation = true;
      string labels = emailObject.GetHeaderField(gh.bpc(-1015167894));
			string exportTypeString = GetExportTypeString(emailObject);
			_log.Trace(gh.bpc(-1015167995), exportTypeString, messageId, labels);

			if (!string.IsNullOrEmpty(labels))
			{
				var labelList = labels.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries).ToList();
				doExportMessageToLocation = AllowFolderMigration(labelList);
			if (doExportMessageToLocation == false)
			{
				_log.Trace(gh.bpc(-1015167780), messageId, StringUtil.GetListString(labelList));
			}
			else
			{
				_log.Trace(gh.bpc(-1015167679), messageId, StringUtil.GetListString(labelList));
			}
			}

			return doExportMessageToLocation;
		}

		/// <summary>
		/// Determines if we should import a message, based on its labels or base-folder.
		/// </summary>
		/// <param name="folderNames">The labels or folders of the message.</param>
		public bool AllowFolderMigration(List<string> folderNames)
		{
			// The spam check runs first, so GoogleVaultMigrateSpam overrides both the exclusions
			// and the folder mode; it is the only case-insensitive comparison in this method.
			if (folderNames.Any(l => l.Equals(gh.bpc(-1015178802), StringComparison.OrdinalIgnoreCase)))
				return _configuration.GoogleVaultMigrateSpam;

			// the list of folders the emailaddress has exclude from migration?
			if (_configuration.ExcludedFolders.Exists(f => folderNames.Exists(l => f.Equals(l))))
				return false;

			// The remaining comparisons are exact and case-sensitive, and a mode not listed falls
			// through to false.
			switch (_configuration.MigrationFolders)
			{
				case MigrationFolders.All:
					return true;
				case MigrationFolders.SpecifiedOnly:
					if (_configuration.IncludedFolders.Exists(f => folderNames.Exists(l => f.Equals(l))))
						return true;
					break;
				case MigrationFolders.NoInbox:
					if (folderNames.All(l => !l.Equals(_specialFolderNames[0])))
						return true;
					break;
				case MigrationFolders.NoSent:
					if (folderNames.All(l => !l.Equals(_specialFolderNames[2])))
						return true;
					break;
				case MigrationFolders.NoInboxAndSent:
					if (folderNames.All(l => !l.Equals(_specialFolderNames[0]))
						&& folderNames.All(l => !l.Equals(_specialFolderNames[2])))
					{
						return true;
					}
					break;
				case MigrationFolders.InboxAndSent:
					if (folderNames.Any(l => l.Equals(_specialFolderNames[0]))
						|| folderNames.Any(l => l.Equals(_specialFolderNames[2])))
						return true;
					break;
				case MigrationFolders.InboxOnly:
					// With labels special 0 and X, the message passes when X is not special 1, 2
					// or 3; any third label fails the count check.
					if (folderNames.Any(l => l.Equals(_specialFolderNames[0]))
						&& folderNames.All(l => !l.Equals(_specialFolderNames[1]))
						&& folderNames.All(l => !l.Equals(_specialFolderNames[2]))
						&& folderNames.All(l => !l.Equals(_specialFolderNames[3]))
						&& folderNames.Count < 3) // Email could be of the "Migrated" type, having 2 special labels: Inbox + Label-per-EmailAddress
						return true;
					break;
				case MigrationFolders.SentOnly:
					// Mirrors InboxOnly: the message needs special 2, none of specials 0, 1 and 3,
					// and fewer than three labels.
					if (folderNames.Any(l => l.Equals(_specialFolderNames[2]))
						&& folderNames.All(l => !l.Equals(_specialFolderNames[0]))
						&& folderNames.All(l => !l.Equals(_specialFolderNames[1]))
						&& folderNames.All(l => !l.Equals(_specialFolderNames[3]))
						&& folderNames.Count < 3)
						return true;
					break;
				case MigrationFolders.NoDeleted:
					if (folderNames.All(l => !l.Equals(_specialFolderNames[3])))
						return true;
					break;
			}
			return false;
		}

		/// <summary>
		/// Same rules as the list form, applied to one name.
		/// </summary>
		private bool AllowFolderMigration(string exportOrFolderType)
		{
			if (exportOrFolderType.Equals(gh.bpc(-1015178802), StringComparison.OrdinalIgnoreCase))
				return _configuration.GoogleVaultMigrateSpam;

			// the list of folders the emailaddress has configured to exclude from migration?
			if (_configuration.ExcludedFolders.Contains(exportOrFolderType))
				return false;

			switch (_configuration.MigrationFolders)
			{
				case MigrationFolders.All:
					return true;
				case MigrationFolders.SpecifiedOnly:
					if (_configuration.IncludedFolders.Contains(exportOrFolderType))
						return true;
					break;
				case MigrationFolders.NoInbox:
					if (!exportOrFolderType.Equals(_specialFolderNames[0]))
						return true;
					break;
				case MigrationFolders.NoSent:
					if (!exportOrFolderType.Equals(_specialFolderNames[2]))
						return true;
					break;
				case MigrationFolders.NoInboxAndSent:
					if (!exportOrFolderType.Equals(_specialFolderNames[2])
						&& !exportOrFolderType.Equals(_specialFolderNames[0]))
					{
						return true;
					}
					break;
				case MigrationFolders.InboxAndSent:
					if (exportOrFolderType.Equals(_specialFolderNames[0])
						|| exportOrFolderType.Equals(_specialFolderNames[2]))
						return true;
					break;
				case MigrationFolders.InboxOnly:
					// With a single name there are no other labels to rule out, so an exact match
					// is enough.
					if (exportOrFolderType.Equals(_specialFolderNames[0]))
						return true;
					break;
				case MigrationFolders.SentOnly:
					if (exportOrFolderType.Equals(_specialFolderNames[2]))
						return true;
					break;
				case MigrationFolders.NoDeleted:
					if (!exportOrFolderType.Equals(_specialFolderNames[3]))
						return true;
					break;
			}
			return false;
		}

		/// <summary>
		/// Runs only with the label cache. It prepends the cached labels to the header labels,
		/// turns an exact unread label into IsRead false, removes that label, and writes the result
		/// back to the labels header.
		/// </summary>
		private void AddLabelsFromHeaders(IInternalMailMessage emailObject, string fileName, bool hasCachedLabels, string orginalMessageId)
		{
			string labels = null;
			if (hasCachedLabels)
			{
				labels = GetLabelsFromFile(orginalMessageId, fileName);
			}

			// When there are no cached labels, the header is left unchanged.
			if (!string.IsNullOrEmpty(labels))
			{
				string moreLabels = emailObject.GetHeaderField(gh.bpc(-1015167894));
				if (!string.IsNullOrEmpty(moreLabels))
				{
					// For example, cached A and header B become A, then the fixed separator, then
					// B.
					labels = labels + gh.bpc(-1015171767) + moreLabels;
				}

				_log.Trace(gh.bpc(-1015167717), labels, emailObject.Id, fileName);

        // If the labels contain unread, Exchange adds the message as is_read => false. This must be corrected first!
				if (-1< labels.IndexOf(gh.bpc(-1015178773), StringComparison.OrdinalIgnoreCase) )
				{
					// IndexOf is only a case-insensitive pre-check. Labels exactly equal to the
					// unread value mark the message unread and are dropped, so cached A plus that
					// value becomes just A.
					string[] labelsArray = labels.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
					if (labelsArray.Any(s => s.Equals(gh.bpc(-1015178773))))
					{
            emailObject.IsRead = false; // Do not alter.

            labels = String.Join(gh.bpc(-1015171767), labelsArray.Where(s => s.Equals(gh.bpc(-1015178773)) == false));
					}
				}

				// Later steps read this header: SetDestinationFolderForEmailObject and the folder
				// filter.
				emailObject.AddHeaderField(gh.bpc(-1015167894), labels);
				_log.Trace(gh.bpc(-1015167496), labels, emailObject.Id, fileName);
			}
		}

		/// <summary>
		/// Looks up cached labels for a raw message id and returns null for an empty id or a
		/// missing entry; filePath is used only in the log line.
		/// </summary>
		private string GetLabelsFromFile(string id, string filePath)
		{
			if (!string.IsNullOrEmpty(id))
			{
				// The cache key is the raw id with a fixed suffix, scoped to the import name.
				var objectCache = new InternalObjectCache(_configuration, null)
				{
					Id = id + gh.bpc(-1015168410),
					UserId = this._userConfiguration.ImportName
				};
				object dbAccessorResult = _dbAccessor.LoadSingleValue(gh.bpc(-1015168408), objectCache);
				if (dbAccessorResult != null)
				{
					_log.Trace(gh.bpc(-1015168388), dbAccessorResult, id, filePath);
					return dbAccessorResult.ToString();
				}
			}

			return null;
		}

		/// <summary>
		/// Sets FolderName, message flags and labels according to the platform and its destination
		/// type. Header labels recognised by SetDestinationIfFolderIsSpecial become flags instead
		/// of labels.
		/// </summary>
		private void SetDestinationFolderForEmailObject(string emailFileName, string customFolderName, IInternalMailMessage emailObject)
		{
			if (this._configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
			{
				// A chat message with a configured chat label goes only to that label, and no
				// header labels are added.
				if (emailObject.IsChat && !String.IsNullOrEmpty(this._configuration.GoogleExportChatsLabel))
				{
					emailObject.FolderName = this._configuration.GoogleExportChatsLabel;
					return;
				}

				switch (this._configuration.GoogleVaultArchiveDestinationFolderType)
				{
					case GoogleVaultArchiveDestinationFolderType.SpecifiedLabel:
						emailObject.FolderName = this._configuration.GoogleVaultArchiveLabel;
						break;
					case GoogleVaultArchiveDestinationFolderType.EmailLabel:
						{
							var emailLabels = emailObject.GetHeaderField(gh.bpc(-1015167894));
							if (!string.IsNullOrEmpty(emailLabels))
							{
								// Where runs lazily inside foreach, so flags are set label by
								// label as each one is reached. Recognised labels are not added;
								// the rest are added untrimmed.
								foreach (string label in emailLabels.Split(',').Where(o =>
                 !String.IsNullOrEmpty(o) && !SetDestinationIfFolderIsSpecial(emailObject, o.Trim(), custom: true)))
								{
									emailObject.AddLabel(label);
									// Spam and deleted labels also set FolderName; if both appear,
									// the one later in the header wins.
									if (this._configuration.GoogleVaultMigrateSpam && label==gh.bpc(-1015178951))
									{
										emailObject.FolderName = gh.bpc(-1015178802);
									}
									if (this._configuration.MigrateDeletedItemsToLitigationHold && label== gh.bpc(-1015167444))
									{
										emailObject.FolderName = gh.bpc(-1015168305);
									}

								}
							}
							break;
						}
				}
			}
			else if (this._configuration.MigrationPlatform == MigrationPlatformExport.GoogleTakeout)
			{
				// Takeout adds the non-special header labels and never sets FolderName here.
				var emailLabels = emailObject.GetHeaderField(gh.bpc(-1015167894));
				if (!string.IsNullOrEmpty(emailLabels))
				{
						foreach (string label in emailLabels.Split(',').Where(o =>
                !String.IsNullOrEmpty(o) && !SetDestinationIfFolderIsSpecial(emailObject, o.Trim(), custom: true)))
						{
							emailObject.AddLabel(label);
						}

				}
			}
			else
			{
				// File system archives take the destination from a fixed label, the header labels,
				// the archive file name or the caller's folder name.
				switch (_configuration.FileSystemArchiveDestinationFolderType)
				{
					case FileSystemArchiveDestinationFolderType.SpecifiedLabel:
						emailObject.FolderName = _configuration.FileSystemArchiveLabel;
						break;
					case FileSystemArchiveDestinationFolderType.EmailLabel:
						var emailLabels = emailObject.GetHeaderField(gh.bpc(-1015167894));
						if (!string.IsNullOrEmpty(emailLabels))
						{
							foreach (string label in emailLabels.Split(',')
                .Where(o => !String.IsNullOrEmpty(o))
                .Where(o => !SetDestinationIfFolderIsSpecial(emailObject, o.Trim(), custom: true)))
							{
								emailObject.AddLabel(label);
							}
						}
						break;
					case FileSystemArchiveDestinationFolderType.FileName:
						var specialLabel = SetDestinationIfFolderIsSpecial(emailObject, emailFileName);
						if (!specialLabel)
						{
							emailObject.FolderName = emailFileName;
						}
						break;
					case FileSystemArchiveDestinationFolderType.FolderName:
						var specialFolder = SetDestinationIfFolderIsSpecial(emailObject, customFolderName);
						if (!specialFolder)
						{
							// Backslash separators become forward slashes, so a folder path such
							// as A\B becomes A/B.
							emailObject.FolderName = customFolderName.Replace('\\', '/');
						}
						break;
					case FileSystemArchiveDestinationFolderType.FileNameAndLabel:
						var isLabel1 = SetDestinationIfFolderIsSpecial(emailObject, emailFileName);
						if (!isLabel1)
						{
							emailObject.FolderName = emailFileName;
						}
						// The FileName case plus the configured archive label.
						emailObject.AddLabel(_configuration.FileSystemArchiveLabel);
						break;
					case FileSystemArchiveDestinationFolderType.FolderNameAndLabel:
						var isLabel2 = SetDestinationIfFolderIsSpecial(emailObject, customFolderName);
						if (!isLabel2)
						{
							emailObject.FolderName = customFolderName;
						}
						emailObject.AddLabel(_configuration.FileSystemArchiveLabel);
						break;
				}
			}
		}

		/// <summary>
		/// Returns true and sets the matching flag when the name is special. With custom false the
		/// name is compared with the configured list; with custom true it is compared with fixed
		/// values, which also cover flagged messages. Every comparison ignores case.
		/// </summary>
		private bool SetDestinationIfFolderIsSpecial(IInternalMailMessage emailObject,
			string folderName, bool custom = false)
		{
			if (!custom)
			{
				if (_specialFolderNames[0].Equals(folderName, StringComparison.CurrentCultureIgnoreCase))
				{
					emailObject.IsInbox = true;
					return true;
				}

				if (_specialFolderNames[1].Equals(folderName, StringComparison.CurrentCultureIgnoreCase))
				{
					emailObject.IsDraft = true;
					return true;
				}

				if (_specialFolderNames[2].Equals(folderName, StringComparison.CurrentCultureIgnoreCase))
				{
					emailObject.IsSent = true;
					return true;
				}

				if (_specialFolderNames[3].Equals(folderName, StringComparison.CurrentCultureIgnoreCase))
				{
					emailObject.IsTrash = true;
					return true;
				}
			}
			else
			{
				if (gh.bpc(-1015178929).Equals(folderName, StringComparison.CurrentCultureIgnoreCase))
				{
					emailObject.IsInbox = true;
					return true;
				}

				if (gh.bpc(-1015178955).Equals(folderName, StringComparison.CurrentCultureIgnoreCase)
				    || gh.bpc(-1015179811).Equals(folderName, StringComparison.CurrentCultureIgnoreCase))
				{
					emailObject.IsDraft = true;
					return true;
				}

				if (gh.bpc(-1015178777).Equals(folderName, StringComparison.CurrentCultureIgnoreCase)
				    || gh.bpc(-1015168302).Equals(folderName, StringComparison.CurrentCultureIgnoreCase))
				{
					emailObject.IsTrash = true;
					return true;
				}

				if (gh.bpc(-1015178980).Equals(folderName, StringComparison.CurrentCultureIgnoreCase))
				{
					emailObject.IsSent = true;
					return true;
				}

				if (gh.bpc(-1015178907).Equals(folderName, StringComparison.CurrentCultureIgnoreCase))
				{
					emailObject.IsFlagged = true;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Saves a message that passed the filters, updates the success or failure statistics, and
		/// notifies the monitor. It returns true on success, including when the item was processed
		/// before.
		/// </summary>
		private bool SaveExportEmail(IInternalMailMessage emailObject, string emailId)
		{
			_log.Trace(gh.bpc(-1015168296));

			ItemResultExport result = new ItemResultExport(_configuration, _userConfiguration.ImportName);

			try
			{
				_log.Trace(gh.bpc(-1015168380), emailId);

				result.Id = emailId;
				result.UserId = _userConfiguration.ImportName;
        result.Details = String.Format(gh.bpc(-1015168346), emailObject.EmailDate, emailObject.Subject);
				result.DetailedType = GetExportTypeString(emailObject);

        bool noProcessingError = true;
				ContentSaver contentSaver = new ContentSaver(_configuration, _userConfiguration, emailId, MessageType.Mail);
				using (contentSaver)
				{
          // A message that was stored before is not converted or saved again.
          if (contentSaver.ItemHasBeenProcessed(_userConfiguration.ImportName) == false)
				  {
  					if (contentSaver.SetNativeFormat(emailObject, _statistics))
  					{
  						// For archives we do not retry on network error, simply save in our staging file.
  						if (contentSaver.Save(_statistics, skipTryLater: true))
  						{
                _count++;
              }
  						else
  						{
                noProcessingError = false;
              }
  					}
  					else
  					{
              noProcessingError = false;
            }
				  }
  				else
  				{
            // Counts as a success with code 201 and a chat or mail reason.
            result.Code = 201;
            result.Reason = emailObject.IsChat
              ? gh.bpc(-1015168163)
              : gh.bpc(-1015168328);
  				}

          // The result is saved and success statistics are counted only when conversion and saving
          // both worked.
          if (noProcessingError)
				  {
					  result.Save(true, true);
					  if (emailObject.IsChat)
					  {
						  _statistics.ChatMessageExportSuccess++;
					  }
					  else
					  {
						  _statistics.EmailExportSuccess++;
					  }
              if (_monitor != null)
					        _monitor.CheckImport(emailId, contentSaver.OriginalSize, _statistics, MessageType.Mail);
				  }
        }

				return noProcessingError;
			}
      catch (ImportThreadException)
      {
        // Passes up to the caller without touching the failure statistics.
        throw;
      }
			catch (Exception ex)
			{
				// Any other failure counts against the chat or mail statistics and is saved as an
				// item error.
				if (emailObject.IsChat)
				{
					_statistics.ChatMessageExportFailure++;
				}
				else
				{
					_statistics.EmailExportFailure++;
				}
				ItemExporterBase.SaveItemError(result, _userConfiguration.ImportName, emailId,
					GetExportMessageType(emailObject), ex);
			}

			return false;
		}

		/// <summary>
		/// Gives "ChatMessage" for chat messages and "Mail" otherwise.
		/// </summary>
		private string GetExportTypeString(IInternalMailMessage emailObject)
		{
			return Enum.GetName(typeof(MessageType), GetExportMessageType(emailObject));
		}

		private MessageType GetExportMessageType(IInternalMailMessage emailObject)
		{
			return emailObject.IsChat ? MessageType.ChatMessage : MessageType.Mail;
		}
	}
}

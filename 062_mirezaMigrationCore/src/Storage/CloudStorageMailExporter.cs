/*
 * Reads mail or chat items back out of cloud storage and hands each one to a
 * CloudStorageItemExporter. ProcessMailOrChat either walks the configured id list for a partial
 * migration, or lists metadata objects under prefixes built from the user, the domain, the type
 * and the date range. Each metadata object is read, deduplicated through _exportedIds,
 * date-filtered, mapped onto a mail message and saved. SetMessageContent downloads the stored MIME
 * or archive body. _exportedIds lives for one ProcessMailOrChat call and is cleared on the way
 * out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AutoMapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using mireza.Common;
using mireza.Migration.Core.Interfaces;

namespace mireza.Migration.Core.Storage
{
	public class CloudStorageMailExporter : CloudStorageExporter
	{
		#region Local Variables

		// Deprovisioning Constants
		public const string DEPROVISIONING_RESTORE_CHATS_LABEL = "Migrated Chats";

		/// <summary>
		/// Required; handed to every SaveMail call so each exported item is checked against the
		/// import.
		/// </summary>
		private readonly IImportMonitor _importMonitor;
		/// <summary>
		/// Copies CloudStorageMailMetadata fields onto a new message of the concrete type that
		/// MailMessageFactory reports.
		/// </summary>
		private readonly IMapper _mapper;

		#endregion Local Variables

		#region Constructors

		public CloudStorageMailExporter(Configuration configuration, UserConfiguration userConfiguration, UserStatistics userStatistics,
			CloudStorageService storageService, IImportMonitor importMonitor)
			: base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Mail)
		{
			ThrowIf.Argument.IsNull(importMonitor, nameof(importMonitor));
			_importMonitor = importMonitor;
			var config = new MapperConfiguration(cfg => cfg.CreateMap<CloudStorageMailMetadata, InternalMailMessage>());
			_mapper = config.CreateMapper();
		}

		#endregion Constructors

		#region Processing Methods

		private static readonly Logger Logger = LogManager.GetLogger(nameof(CloudStorageMailExporter));

		/// <summary>
		/// Defaults to mail. For GoogleChat the chat date range is used instead of the email range,
		/// and the status text says Chats.
		/// </summary>
		public void ProcessMailOrChat(StorageObjectType objectType = StorageObjectType.Mail)
		{
			_userStatistics.UpdateStatus("Exporting from Cloud Storage " + (objectType == StorageObjectType.GoogleChat ? "Chats" : "Mail"), MigrationState.InProgress);
			// Created fresh for each run and cleared in finally, so duplicates are detected only
			// within this call.
			_exportedIds = new HybridSet<string>(true);
			try
			{
				if (_configuration.IsPartialMigration)
				{
					ProcessPartialMigration(objectType);
					return;
				}
				var start = objectType == StorageObjectType.GoogleChat ?
					_configuration.ChatMessagesFromDate : _configuration.EmailFromDate;
				var end = objectType == StorageObjectType.GoogleChat ?
					_configuration.ChatMessagesToDate : _configuration.EmailToDate;
				var metaDataPrefixes = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, objectType, start, end, StorageFileObjectType.None);
				foreach (var metaDataPrefix in metaDataPrefixes)
				{
					// Each listed batch is processed inline, so a stop signal thrown from
					// ProcessMetaData ends the listing and arrives in the catch below.
					_storageService.ListObjects(metaDataPrefix,
						o =>
						{
							foreach (var cloudStorageObject in o)
							{
								ProcessMetaData(cloudStorageObject);
							}
						}, true);
				}
			}
			catch (Exception ex)
			{
				// On a stop the exception is still rethrown but not logged as an error, since
				// ProcessMetaData throws CoreExportException whenever the stop flag is set.
				if (!Controller.Stop)
				{
					Logger.Error(ex, "ProcessMailOrChat (Exporting): Failed getting email items.");
				}
				throw;
			}
			finally
			{
				_exportedIds.Clear();
			}
		}

		/// <summary>
		/// Only Mail and GoogleChat have id lists; any other type leaves the list empty and just
		/// logs a warning. Any per-id failure reported by PartialMigration is recorded as a Mail
		/// export failure regardless of objectType. An error while recording it is logged, not
		/// thrown.
		/// </summary>
		private void ProcessPartialMigration(StorageObjectType objectType)
		{
			var l = new List<string>();
			if (objectType == StorageObjectType.Mail)
			{
				l = _configuration.PartialMigrationMailIds;
			}
			else if (objectType == StorageObjectType.GoogleChat)
			{
				l = _configuration.PartialMigrationChatIds;
			}
			if (l?.Count > 0)
			{
				Logger.Info("ProcessPartialMigration exporting [{0}] ids to query from the database; received [{1}] ids.",
					objectType, l.Count);
				_storageService.PartialMigration(l, ProcessMetaData, (ex, messageId) =>
				{
					try
					{
						var resultExport = ItemExporterBase.GetItemResultExport(_configuration, messageId, _userStatistics.UserId, MessageType.Mail);
						_userStatistics.EmailExportFailure++;
						ItemExporterBase.SaveItemError(resultExport, null, MessageType.Mail, ex);
					}
					catch (Exception ex2)
					{
						Logger.Error(ex2, "Unable to save error (id: [{0}]) - Partial Migration.", messageId);
					}
				});
			}
			else
			{
				Logger.Warn("ProcessPartialMigration: Unable to export [{0}] ids.  Partial Migration Ids were empty.", objectType);
			}
		}

		/// <summary>
		/// Checks the stop flag first so that listing halts. It then reads the metadata by object
		/// id and skips unreadable metadata, ids already exported in this run and items outside the
		/// configured date range. Memory is checked before an exporter is built.
		/// </summary>
		private void ProcessMetaData(InternalCloudStorageObject cloudStorageObject)
		{
			if (Controller.Stop)
			{
				throw new CoreExportException("Controller stop signal received.");
			}
			var metadata = GetObjectFromMetadata<CloudStorageMailMetadata>(cloudStorageObject.Id);
			if (metadata == null)
			{
				Logger.Warn("ProcessMetaData: Failed to convert metadata to mail message - url: [{0}].", cloudStorageObject.Url);
				return;
			}
			// Add returning false means this id was already handled during the current run.
			if (!_exportedIds.Add(metadata.Id))
			{
				return;
			}
			if (metadata.IsChat ?
					!MailFilter.CheckChatDateIsInRange(_configuration, metadata.MessageId, metadata.InternalSubject, metadata.InternalDate) :
					!MailFilter.CheckMailDateIsInRange(_configuration, metadata.MessageId, metadata.InternalSubject, metadata.InternalDate))
			{
				return;
			}
			MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, Logger, metadata.Id);
			// The exporter is always created with MessageType.Mail; SaveMail itself switches to
			// ChatMessage when the mapped message is a chat.
			using (var exporter = new CloudStorageItemExporter(_configuration, _userConfiguration, _userStatistics, metadata.Id, MessageType.Mail))
			{
				var mail = _mapper.Map(metadata, typeof(CloudStorageMailMetadata), MailMessageFactory.GetConcreteType()) as IInternalMailMessage;
				mail.SetConfiguration(_configuration);
				var isArchive = false;
				// IsArchive is an optional metadata entry, and a missing entry means non-archive.
				// A present value must parse as a boolean or bool.Parse throws, which SaveMail
				// does not catch because it happens here.
				if (cloudStorageObject.Metadata.ContainsKey("IsArchive"))
				{
					isArchive = bool.Parse(cloudStorageObject.Metadata["IsArchive"]);
				}
				exporter.SaveMail(isArchive, _storageService, cloudStorageObject.GetRefObjectName(), mail, _storageService.CloudStorageDomain, _importMonitor, SetMessageContent);
			}
		}

		/// <summary>
		/// Downloads the stored body into a temp file named by MailMessageUtils. Archived items in
		/// deprovisioning mode arrive as an archive stream. For these, the MD5 is compared when
		/// both hashes are present, and the key material is copied onto the message. Every other
		/// item is read as MIME bytes and parsed into the message.
		/// </summary>
		public static void SetMessageContent(bool isArchive, Configuration configuration, ICloudStorageService storageService, string objectName, IInternalMailMessage mail)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsNull(storageService, nameof(storageService));
			ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
			ThrowIf.Argument.IsNull(mail, nameof(mail));

			if (string.IsNullOrEmpty(objectName)) return;
			var tempFile = MailMessageUtils.GetTempFileName(configuration, mail);
			var type = isArchive && configuration.IsDeprovisioningMode ? StreamType.Archive : StreamType.Mime;
			var info = storageService.DownloadObject(objectName, type, tempFile);
			var content = info.Stream;
			if (isArchive && configuration.IsDeprovisioningMode)
			{
				// MessageId is now mandatory, for the restore to work.
				if (!mail.MessageId.EndsWith("-Archive"))
				{
					// For example, an id "abc-Deleted" becomes "abc-Archive"; an id containing
					// neither suffix is left unchanged.
					mail.MessageId = mail.MessageId.Replace("-Deleted", "-Archive");
				}
				using (var fileCryptoStream = content as Rfc822CryptoStream)
				{
					if (!string.IsNullOrEmpty(mail.Md5Hash) && !string.IsNullOrEmpty(info.SourceHash))
					{
						if (!info.SourceHash.Equals(mail.Md5Hash))
						{
							throw new InvalidSignatureException("MD5 of .eml doesn't match source.");
						}
						Logger.Trace("SetMessageContent: MD5 of .eml [{0}] matches expected hash.", mail.Md5Hash);
					}
					// The backing file is marked to persist, and the AES key, IV and random block
					// are copied onto the message before the using block disposes the stream.
					fileCryptoStream.BackingFileOperation = BackingFileOperation.Persist;
					mail.StoreIVBytes = fileCryptoStream.Aes.IV;
					mail.StoreKeyBytes = fileCryptoStream.Aes.Key;
					mail.StoreRandomValue = fileCryptoStream.RandomBlock;
				}
			}
			else
			{
				using (var cryptoStream = content as ResettableCryptoStream)
				{
					var bytes = cryptoStream.CopyAsByteArray();
					if (bytes != null)
					{
						mail.SetFromMimeBytes(bytes);

						// remove attachments
						if (!configuration.IsDeprovisioningMode && !configuration.MigrateAttachments)
						{
							if (configuration.LabelModifiedMessages &&
								!string.IsNullOrEmpty(configuration.ModifiedMessagesLabel))
							{
								mail.AddLabel(configuration.ModifiedMessagesLabel);
							}
							mail.DropAttachments();
						}
					}
				}
			}
		}

		#endregion Processing Methods
	}
}

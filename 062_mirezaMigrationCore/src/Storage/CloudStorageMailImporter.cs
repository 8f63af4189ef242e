/*
 * Writes mail and chat messages loaded from the database into cloud storage as a MIME object plus
 * a JSON metadata object, and then publishes the metadata. ProcessMessages runs
 * LoadAndProcessMessage over the ids in parallel. Each message is loaded, date-filtered and looked
 * up in the storage cache, so an already-stored item is recorded as created without uploading. New
 * items get optional archive folder naming and are uploaded under a retry policy, and a result row
 * is written for success or failure. A failed upload attempt removes the objects it had already
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using AutoMapper;
using NLog;
using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Migration.Core.MaaS.Models;

namespace mireza.Migration.Core.Storage
{
	public class CloudStorageMailImporter : CloudStorageImporter
	{
		#region Local Variables

		/// <summary>
		/// Maps the factory's concrete message type onto CloudStorageMailMetadata for the JSON
		/// object and the published metadata.
		/// </summary>
		private readonly IMapper _mapper;
		/// <summary>
		/// Wraps each upload attempt so that a failed attempt is run again from the start of the
		/// stream.
		/// </summary>
		private readonly RetryExecuterBase _streamUploadRetryExecuter;

		#endregion Local Variables

		#region Constructor

		public CloudStorageMailImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService mailStorageService)
			: base(configuration, userConfiguration, userStatistics, mailStorageService, StorageObjectType.Mail, MailMessageFactory.GetConcreteType())
		{
			var config = new MapperConfiguration(cfg => cfg.CreateMap<InternalMailMessage, CloudStorageMailMetadata>());
			_mapper = config.CreateMapper();
			_streamUploadRetryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(20, 5000, 10000));
		}

		#endregion Constructor
		#region Processing Methods

		private static readonly Logger Logger = LogManager.GetLogger(nameof(CloudStorageMailImporter));

		/// <summary>
		/// Up to 50 messages are processed at once, so everything reached from
		/// LoadAndProcessMessage runs concurrently and shares _userStatistics, the storage service
		/// and the retry executer. An exception escaping Parallel.ForEach, such as a failed load,
		/// is wrapped in CoreImportException and passed to the callback instead of being thrown.
		/// </summary>
		public void ProcessMessages(List<string> ids, CloudStorageThreadExceptionCallback threadExceptionCallback)
		{
			try
			{
				_userStatistics.UpdateStatus("Importing into Cloud Storage", MigrationState.InProgress);
				Logger.Debug("ProcessMessages (Importing): Processing IMAP messages...");
				var options = new ParallelOptions
				{
					MaxDegreeOfParallelism = 50
				};

				Parallel.ForEach(ids, options, LoadAndProcessMessage);
			}
			catch (Exception ex)
			{
				var message = "ProcessMessages (Importing): Failed getting email items. " + ex.Message;
				Logger.Error(ex, message);
				threadExceptionCallback(new CoreImportException(message, ex));
			}
		}

		/// <summary>
		/// A message outside the date range is skipped silently. A load failure throws
		/// DatabaseException, which escapes to ProcessMessages and stops the parallel loop.
		/// </summary>
		private void LoadAndProcessMessage(string id)
		{
			MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, Logger, id);
			using (var message = MailMessageFactory.Create(_configuration, _userId))
			{
				if (message.Load(id))
				{
					if (MailFilter.CheckMessageDateIsInRange(_configuration, message))
					{
						ProcessMessage(message);
					}
				}
				else
				{
					throw new DatabaseException("Unable to load message [" + id + "] from the database.");
				}
			}
		}

		/// <summary>
		/// Errors from the duplicate check, folder naming or upload are caught here and recorded as
		/// a 500 result with the message's retry info, so one bad message does not stop the loop. A
		/// duplicate is recorded as 201 with size 0 after its temp file is cleaned up.
		/// </summary>
		private void ProcessMessage(IInternalMailMessage m)
		{
			var messageType = m.IsChat ? MessageType.ChatMessage : MessageType.Mail;
			var details = $"Date and Time:  {m.EmailDate}{Environment.NewLine}Subject:  {m.InternalSubject}";
			try
			{
				Logger.Debug("ProcessMessage: Message [{0}] - Message-Id is [{1}].", m.Id, m.InternalMessageId);

				if (DoesMessageAlreadyExist(m.Id, m.InternalDate, ObjectTypeFromMessage(m), m.SourceId))
				{
					MailMessageUtils.CleanupTempFile(_configuration, m);
					ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
						new[]
						{
							new BatchResult(m.Id, (int)HttpStatusCode.Created, "Migration object already processed to DSS.",
								details, null, null)
						}, messageType, new IImportMessage[] {new ImportMessageBase(m.Id, 0)}, _userId, false, false, true);
					return;
				}

				if (_configuration.ArchiveFolderStructure)
				{
					Logger.Debug("ProcessMessage: Message [{0}] - Setting folder structure...", m.Id);
					m.FolderName = ItemExporterBase.GetFullFolderName(_configuration, _userConfiguration, m);
					// Remove reserved folder names
					m.IsInbox = false;
					m.IsSent = false;
					m.IsDraft = false;
					m.IsTrash = false;
				}

				Logger.Debug("ProcessMessage: Message [{0}] - Getting stream...", m.Id);
				using (var mimeStream = MailMessageUtils.GetDataStream(_configuration, m))
				{
					// Every retry reuses the same stream, rewinding it to offset 0 before
					// uploading again.
					_streamUploadRetryExecuter.Execute(() =>
					{
						mimeStream.Seek(0, SeekOrigin.Begin); // Read from start of file
						ProcessMessage(m, mimeStream);
					}, $"process mime stream with attempt id sha1 {m.Id}", false, false);
				}

				// Success is recorded with the message size only after an upload attempt has
				// completed.
				ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
					new[] { new BatchResult(m.Id, (int)HttpStatusCode.OK, "saved message", details, null, null) },
					messageType, new IImportMessage[] { new ImportMessageBase(m.Id, m.MessageSize) }, _userId, false, false, true);
			}
			catch (Exception e)
			{
				Logger.Error(e, "ProcessMessage: Unable to post importing message [{0}].", m.Id);
				ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics,
					new[] { new BatchResult(m.Id, (int)HttpStatusCode.InternalServerError, e.Message, details, null, m.FailedItemRetry) },
					messageType, _userId);
			}
		}

		/// <summary>
		/// Uploads the MIME body first and the JSON metadata second, tracking each object name. If
		/// any step fails, the names recorded so far are cleaned up and the exception is rethrown
		/// to the retry executer.
		/// </summary>
		private void ProcessMessage(IInternalMailMessage m, Stream stream)
		{
			var uploadedObjectNames = new List<string>();
			try
			{
				Logger.Debug("ProcessMessage: Message [{0}] - Uploading stream to cloud storage...", m.Id);
				var storageObjects =
					BuildContentReferences(true, m.Id, ObjectTypeFromMessage(m), StorageContentType.Mime, m.InternalDate, string.Empty, StorageFileObjectType.None, null, m.SourceId);
				_storageService.UploadObject(storageObjects.File, stream, true, m.Md5Hash);
				uploadedObjectNames.Add(storageObjects.File.ObjectName);

				Logger.Debug("ProcessMessage: Message [{0}] - Serializing class and uploading JSON object to cloud storage...", m.Id);
				var mapped = _mapper.Map(m, MailMessageFactory.GetConcreteType(),
					typeof(CloudStorageMailMetadata));
				using (var metaStream = _storageService.GenerateJsonMetaDataStream(mapped, Formatting.Indented))
				{
					_storageService.UploadObject(storageObjects.Json, metaStream, false);
					uploadedObjectNames.Add(storageObjects.Json.ObjectName);
				}

				//  for initial backup jobs upload EML file reference name in the CloudStorageMailMetadata object.
				if (_configuration.MaasSettings.JobType == MigrationJobType.InitialBackup && mapped is CloudStorageMailMetadata)
				{
					((CloudStorageMailMetadata) mapped).BlobReference = storageObjects.File.ObjectName;
				}
				// Upload this after the MIME and JSON objects are uploaded otherwise
				// the message could get processed in MigrationHistoryWorker possibly
				PublishItemMetadata(mapped, storageObjects.Json.ObjectName, MessageType.Mail);
			}
			catch (Exception ex)
			{
				MaybeCleanupUploadedObjects(m.Id, uploadedObjectNames);
				Logger.Error(ex, "ProcessMessage: Message [{0}] - Error building references.", m.Id);
				throw;
			}
		}

		#endregion Processing Methods

		/// <summary>
		/// Builds a metadata object name from the user, the import domain, the type, the date and a
		/// SHA1 hash, then reports whether the storage cache holds it. For initial backups with a
		/// source id, the hash covers source id, a space and the id, for example "S 42" for source
		/// "S" and id "42". Otherwise only the id is hashed.
		/// </summary>
		public bool DoesMessageAlreadyExist(string id, DateTime? date, StorageObjectType objectType, string sourceId = null)
		{
			var msgHash = _configuration.IsInitialBackup && !string.IsNullOrEmpty(sourceId) ? StringUtil.SHA1(sourceId + " " + id) : StringUtil.SHA1(id);
			var name = _storageService.BuildMetadataObjectName(_userId, _configuration.ImportDomain, objectType, date, msgHash);
			return _storageService.GetCloudStorageObjectFromCache(name, id) != null;
		}

		private static StorageObjectType ObjectTypeFromMessage(IInternalMailMessage m)
		{
			return m.IsChat ? StorageObjectType.GoogleChat : StorageObjectType.Mail;
		}
	}
}

/*
 * Imports one user's documents into cloud storage. Each document record is loaded by id, its
 * content and a JSON metadata object are uploaded, and a per-item result is recorded through
 * ItemResultsHelper. ProcessDocuments is the entry point: it batches ids and drops duplicates by
 * original location. It then either hands a chunk of folders to ProcessOneDocument in parallel, or
 * starts one thread per document up to DocumentsThreadCount. Both paths lead to
 * MigrateDocumentWithRetry, which runs SourceToCloudMigration under the shared retry executor and,
 * for Google exports, may run one more round that ignores hash mismatches.
 */
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core.Exceptions;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Utils;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace mireza.Migration.Core.Storage
{
	/// <summary>
	/// Implements the documents importer cloud storage importer.
	/// </summary>
	/// <seealso cref="CloudStorageImporter" />
	public class CloudStorageDocumentImporter : CloudStorageImporter
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Stream type written into every migrated document's StreamType, chosen once in the
		/// constructor from the import platform.
		/// </summary>
		private readonly DocumentLocationType _documentLocationType;

		/// <summary>
		/// One executor per importer instance, used by every document thread and by the
		/// hash-mismatch round; its limits come from the three manual configuration values.
		/// </summary>
		private readonly RetryExecuterBase _retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(10, 100, 10000));

		/// <summary>
		/// Initializes a new instance of the <see cref="CloudStorageDocumentImporter" /> class.
		/// </summary>
		/// <param name="configuration">The core configuration.</param>
		/// <param name="userConfiguration"></param>
		/// <param name="userStatistics">The user statistics tracking object.</param>
		/// <param name="storageService">The configured cloud storage service to use.</param>
		public CloudStorageDocumentImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService) : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Documents, typeof(InternalDocument))
		{
			// Maps the import platform to the location type that migrated documents will carry;
			// any platform not listed falls back to GoogleStorage, the same as GoogleCloudStorage.
			switch (_configuration.MigrationPlatformImport)
			{
				case MigrationPlatformImport.AzureStorage:
					_documentLocationType = DocumentLocationType.AzureStorage;
					return;
				case MigrationPlatformImport.GoogleCloudStorage:
					_documentLocationType = DocumentLocationType.GoogleStorage;
					return;
				case MigrationPlatformImport.AmazonStorage:
					_documentLocationType = DocumentLocationType.AmazonStorage;
					return;
				default:
					_documentLocationType = DocumentLocationType.GoogleStorage;
					return;
			}
		}

		/// <summary>
		/// Processes the documents.
		/// </summary>
		/// <param name="ids">The Ids.</param>
		/// <param name="threadExceptionCallback">The thread exception callback.</param>
		/// <param name="sourceStreamGetter">The source stream getter.</param>
		/// <param name="foldersOnly">The folders only.</param>
		/// <exception cref="CoreImportException">Task stopped</exception>
		public void ProcessDocuments(List<string> ids, CloudStorageThreadExceptionCallback threadExceptionCallback, DisposableStreamGetter sourceStreamGetter, bool foldersOnly)
		{
			try
			{
				_userStatistics.UpdateStatus(Constants.MigrationStatus.Queryingdocuments, MigrationState.InProgress);
				// With no ids given, all database entries for this user are read with the
				// FolderOnly filter set from foldersOnly, so the id list matches the mode being
				// run.
				if (ids == null)
				{
					Dictionary<string, object> filter = new Dictionary<string, object>()
					{
						{ "UserId", _userId },
						{ "FolderOnly", foldersOnly }
					};
					ids = _dbAccess.GetEntries(filter, false).Select<TableEntry, string>((TableEntry o) => o.Id).ToList<string>();
				}
				CloudStorageDocumentImporter._logger.Debug("Z1509", ids.Count);
				// The set lives across all chunks, so a second document with the same original
				// location is logged and skipped even when it sits in a later chunk; only the
				// first one loaded is migrated. It also keeps documentMap.Add from throwing on a
				// duplicate key.
				HashSet<string> knownLocations = new HashSet<string>();
				// Ids are handled 100 at a time: 250 ids give chunks of 100, 100 and 50, and each
				// chunk is finished, with its threads waited for, before the next one is loaded.
				foreach (List<string> chunk in ids.ChunkItems(100))
				{
					CloudStorageDocumentImporter._logger.Debug("Z1510", chunk.Count<string>());
					Dictionary<string, InternalDocument> documentMap = new Dictionary<string, InternalDocument>();
					foreach (string id in chunk)
					{
						InternalDocument internalDocument = new InternalDocument(_configuration, _userId, null);
						internalDocument.Load(id);
						// Fills CloudStorageOriginalLocation only when it is empty; the duplicate
						// check and the map key below depend on it.
						SetDocumentLocationProperties(internalDocument);
						if (knownLocations.Contains(internalDocument.CloudStorageOriginalLocation))
						{
							CloudStorageDocumentImporter._logger.Warn("Z1533", internalDocument.CloudStorageOriginalLocation);
						}
						else
						{
							knownLocations.Add(internalDocument.CloudStorageOriginalLocation);
							documentMap.Add(internalDocument.CloudStorageOriginalLocation, internalDocument);
						}
					}
					Exception lastException = null;
					// Folder mode processes the whole chunk through ProcessFolders and moves
					// straight to the next chunk, skipping the per-document threads below.
					if (foldersOnly)
					{
						try
						{
							ProcessFolders(documentMap, sourceStreamGetter);
							continue;
						}
						catch (Exception exception)
						{
							lastException = exception;
							continue;
						}
					}
					// Count of running worker threads, raised here on the calling thread and
					// lowered by each worker through Interlocked in its finally block.
					int doneSignal = 0;
					foreach (string key in documentMap.Keys)
					{
						// Stop is checked before each document is started; the exception is caught
						// by the outer handler, so with a callback it is reported rather than
						// thrown.
						if (Controller.Stop)
						{
							throw new CoreImportException("Task stopped");
						}
						// A failure from an earlier worker stops further threads from being
						// started for the rest of this chunk.
						if (lastException != null)
						{
							break;
						}
						MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, CloudStorageDocumentImporter._logger, key);
						CloudStorageDocumentImporter._logger.Trace("Z1534", new object[] { doneSignal, _configuration.DocumentsThreadCount });
						// Throttle: with DocumentsThreadCount set to 4, the fifth document waits
						// here, polling every 100 ms, until a worker finishes and the count drops
						// to 3.
						while (doneSignal >= _configuration.DocumentsThreadCount)
						{
							Thread.CurrentThread.Join(100);
						}
						Interlocked.Increment(ref doneSignal);
						CloudStorageDocumentImporter._logger.Trace("Z1535", doneSignal);
						(new Thread(() =>
						{
							// Each thread reads its document from the chunk's map by key; the map
							// is filled before any thread starts and is not modified afterwards.
							InternalDocument document = documentMap[key];
							try
							{
								ProcessDocument(document, sourceStreamGetter);
							}
							catch (Exception exception)
							{
								// Failures of ProcessDocument itself land here, such as a missing
								// stream getter or an unsupported stream type; migration errors
								// are caught and recorded inside MigrateDocument.
								lastException = exception;
							}
							finally
							{
								MemoryUtils.FlushMemory(true, CloudStorageDocumentImporter._logger);
								// The decrement sits in finally, so both the throttle and the
								// end-of-chunk wait are released even when the document fails.
								Interlocked.Decrement(ref doneSignal);
								CloudStorageDocumentImporter._logger.Trace("Document thread finished, running threads: {0}", doneSignal);
							}
						})).Start();
					}
					CloudStorageDocumentImporter._logger.Trace("Z1536", doneSignal);
					// Waits until every worker of the chunk has decremented the counter, then
					// rethrows a recorded failure, so the chunk ends before the next one or the
					// error handler starts.
					while (doneSignal > 0)
					{
						Thread.CurrentThread.Join(100);
					}
					if (lastException != null)
					{
						throw lastException;
					}
				}
			}
			catch (Exception exception)
			{
				// Every failure ends here, including the stop request and a worker exception
				// rethrown above. With a callback it is wrapped in CloudStorageImporterException
				// and passed on, and the method returns normally; without one it is rethrown.
				string message = string.Concat("Callback - Error occured in ProcessDocument:", exception.Message);
				CloudStorageDocumentImporter._logger.Error(message);
				if (threadExceptionCallback != null)
				{
					threadExceptionCallback(new CloudStorageImporterException(message, exception));
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Processes the folders.
		/// </summary>
		private void ProcessFolders(IDictionary<string, InternalDocument> documentMap, DisposableStreamGetter sourceStreamGetter)
		{
			CloudStorageDocumentImporter._logger.Debug("Start process folders on Batch!");
			// Up to 50 folders are handled at once; ProcessOneDocument catches and records its own
			// errors, so one bad folder does not stop the others.
			ParallelOptions parallelOptions = new ParallelOptions()
			{
				MaxDegreeOfParallelism = 50
			};
			Parallel.ForEach<InternalDocument>(documentMap.Values, parallelOptions, delegate (InternalDocument o) {
				CloudStorageDocumentImporter._logger.Debug("Start processing of folder: {0}", o.Id);
				this.ProcessOneDocument(o, sourceStreamGetter);
			});
		}

		/// <summary>
		/// Processes the document using the appropriate method for the Drive Type
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="sourceStreamGetter">The source stream getter.</param>
		private void ProcessDocument(InternalDocument document, DisposableStreamGetter sourceStreamGetter)
		{
			// Every listed type, InternalBucket included, needs a stream getter on this path. Any
			// other type throws NotSupportedException, which the worker thread in ProcessDocuments
			// stores as the chunk's failure.
			switch (document.StreamType)
			{
				case DocumentLocationType.Google:
				case DocumentLocationType.FileSystem:
				case DocumentLocationType.OneDrive:
				case DocumentLocationType.Dropbox:
				case DocumentLocationType.Box:
				case DocumentLocationType.SharePoint:
				case DocumentLocationType.AzureStorage:
				case DocumentLocationType.GoogleStorage:
				case DocumentLocationType.AmazonStorage:
				case DocumentLocationType.InternalBucket:
				case DocumentLocationType.FileFromExportZipStreem:
					{
						if (sourceStreamGetter == null)
						{
							throw new CoreImportException("Stream Getter Invalid");
						}
						CloudStorageDocumentImporter._logger.Debug("Start processing of document: {0} {1}", document.Title, document.Id);
						this.MigrateDocument(document, sourceStreamGetter);
						return;
					}
				default:
					{
						throw new NotSupportedException(string.Format("Unsupported document stream type: {0}", document.StreamType));
					}
			}
		}

		/// <summary>
		/// Migrates one document and records a failure result when it cannot be migrated.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="sourceStreamGetter">The source stream getter.</param>
		private void MigrateDocument(InternalDocument document, DisposableStreamGetter sourceStreamGetter)
		{
			// Catches whatever escapes MigrateDocumentWithRetry, including an error raised while
			// reporting a failure, and records it as a 500 result so the worker thread ends
			// normally.
			try
			{
				MigrateDocumentWithRetry(document, sourceStreamGetter);
			}
			catch (Exception exception)
			{
				CloudStorageDocumentImporter._logger.Warn("Error in migrate document:{0}:{1} {2}", document.Title, document.Id, exception.Message);
				ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new BatchResult[] { new BatchResult(document.Id, 500, exception.Message, null, null, document.FailedItemRetry) }, MessageType.Document, _userId);
			}
		}

		/// <summary>
		/// Processes one document.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="sourceStreamGetter">The source stream getter.</param>
		private void ProcessOneDocument(InternalDocument document, DisposableStreamGetter sourceStreamGetter)
		{
			try
			{
				bool alreadyExisted = false;
				// alreadyExisted is set when the document's metadata object is already in the
				// storage cache; a target of a single backslash means no usable folder path was
				// found.
				string target = GetDocumentTarget(document, ref alreadyExisted);
				// Either case records the document as filtered with code 201 and zero size, and
				// nothing is uploaded.
				if (alreadyExisted || target.Equals("\\"))
				{
					ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new BatchResult[] { new BatchResult(document.Id, 201, "Document filtered", string.Concat("Document Title: ", document.CloudStorageOriginalLocation), null, null) }, MessageType.Document,
						new IImportMessage[] { new ImportMessageBase(document.Id, 0) }, _userId, false, false, true);
				}
				else
				{
					switch (document.StreamType)
					{
						case DocumentLocationType.Google:
						case DocumentLocationType.FileSystem:
						case DocumentLocationType.OneDrive:
						case DocumentLocationType.Dropbox:
						case DocumentLocationType.Box:
						case DocumentLocationType.SharePoint:
						case DocumentLocationType.AzureStorage:
						case DocumentLocationType.GoogleStorage:
						case DocumentLocationType.AmazonStorage:
						case DocumentLocationType.FileFromExportZipStreem:
							{
								if (sourceStreamGetter == null)
								{
									throw new CoreImportException("Stream Getter Invalid");
								}
								MigrateDocumentWithRetry(document, sourceStreamGetter);
								break;
							}
						// InternalBucket documents go through here with no stream getter, while
						// ProcessDocument demands one for the same type.
						case DocumentLocationType.InternalBucket:
							{
								MigrateDocumentWithRetry(document, null);
								break;
							}
						default:
							{
								throw new CoreImportException("Unknown Store Type");
							}
					}
				}
			}
			catch (Exception exception)
			{
				// Errors from the target lookup, an unknown stream type or the migration are
				// recorded as a 500 result, so the parallel folder loop keeps going.
				CloudStorageDocumentImporter._logger.Warn("Error in process document:{0}:{1} {2}", new object[] { document.Title, document.Id, exception.Message });
				ItemResultsHelper.ProcessResults(_configuration, this._dbAccess, this._userStatistics, new BatchResult[] { new BatchResult(document.Id, 500, exception.Message, null, null, document.FailedItemRetry) }, MessageType.Document, this._userId);
			}
		}

		/// <summary>
		/// Migrates the document to cloud storage, retrying on failure.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="sourceStreamGetter">The source stream getter.</param>
		private void MigrateDocumentWithRetry(InternalDocument document, DisposableStreamGetter sourceStreamGetter)
		{
			// Passed as the executor's third argument on the first run; the hash-mismatch round
			// passes false instead.
			bool isGoogleExport = PlatformHelper.IsGoogleExport(_configuration.MigrationPlatform);
			try
			{
				_retryExecuter.Execute(() => SourceToCloudMigration(document, sourceStreamGetter, null), "Migrate document: " + document.Id, isGoogleExport, false);
			}
			catch (Exception exception)
			{
				HandleMigrationFailure(document, sourceStreamGetter, isGoogleExport, exception);
			}
		}

		/// <summary>
		/// Handles a failed migration, retrying once more while ignoring hash mismatches when all retries failed on the same hash.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="sourceStreamGetter">The source stream getter.</param>
		/// <param name="isGoogleExport">Whether the export platform is Google.</param>
		/// <param name="exception">The failure.</param>
		private void HandleMigrationFailure(InternalDocument document, DisposableStreamGetter sourceStreamGetter, bool isGoogleExport, Exception exception)
		{
			try
			{
				// A second round runs only for Google exports, and only when RetryErrorsHelper
				// finds that every retry failed with the same calculated hash; the source stream
				// is then opened with IgnoreHashNotMatchError set. Any other failure, or a failure
				// of this second round, is reported once through ReportMigrationFailure.
				if (isGoogleExport && RetryErrorsHelper.DoAllRetryErrorsHaveSameCalculatedHash(exception))
				{
					CloudStorageDocumentImporter._logger.Debug("Retry migration ignoring hash mismatch for document: {0}", document.Id);
					DisposableStreamGetterOptions options = new DisposableStreamGetterOptions()
					{
						IgnoreHashNotMatchError = true
					};
					_retryExecuter.Execute(() => SourceToCloudMigration(document, sourceStreamGetter, options), "Migrate document: " + document.Id, false, false);
				}
				else
				{
					ReportMigrationFailure(document, exception);
				}
			}
			catch (Exception retryException)
			{
				ReportMigrationFailure(document, retryException);
			}
		}

		/// <summary>
		/// Logs and records the failed migration of a document.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="exception">The failure.</param>
		private void ReportMigrationFailure(InternalDocument document, Exception exception)
		{
			CloudStorageDocumentImporter._logger.Error(exception, "Failed to migrate document: {0}", new object[] { document.Id });
			ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new BatchResult[] { new BatchResult(document.Id, 500, exception.Message, null, null, document.FailedItemRetry) }, MessageType.Document, _userId);
		}

		/// <summary>
		/// Sources to cloud storage migration.
		/// </summary>
		/// <param name="document">The document:</param>
		/// <param name="sourceStreamGetter">The source stream getter.</param>
		/// <param name="options">The source stream getter options.</param>
		private void SourceToCloudMigration(InternalDocument document, DisposableStreamGetter sourceStreamGetter, DisposableStreamGetterOptions options)
		{
			CloudStorageDocumentImporter._logger.Trace("Z1532", document.Id);
			// Names of objects uploaded in this attempt, handed to MaybeCleanupUploadedObjects if
			// a later step fails.
			List<string> uploadedObjects = new List<string>();
			// The source values are kept so a failed attempt can restore them before the retry.
			DocumentLocationType originalStreamType = document.StreamType;
			string originalStreamLocation = document.StreamLocation;
			bool originalIsGoogleDocument = document.IsGoogleDocument;
			string originalOwnerEmail = document.OwnerEmail;
			// ACL users are saved by position rather than as items, because the domain replacement
			// below overwrites User in place on the same AclItem objects.
			List<string> originalAclUsers = document.AclList?.Select((AclItem a) => a.User).ToList();
			try
			{
				// The references hold the content object (File) and the metadata object (Json);
				// the cache lookup and the metadata upload use the Json name.
				CloudStorageContentReferences cloudStorageContentReference = BuildContentReferences(document);
				document.OriginalUriLocation = cloudStorageContentReference.File.ObjectName;
				CloudStorageDocumentImporter._logger.Trace("Upload orgLoc destLoc:{0} {1}", document.OriginalUriLocation, document.CloudStorageOriginalLocation);
				bool migrate = true;
				InternalCloudStorageObject cloudStorageObjectFromCache = _storageService.GetCloudStorageObjectFromCache(cloudStorageContentReference.Json.ObjectName, document.Id);
				// A cached metadata object means this document was uploaded before; it is migrated
				// again only if IsDriveObjectUpdated reports a change, otherwise it is recorded
				// with code 201 as existing at target.
				if (cloudStorageObjectFromCache != null)
				{
					migrate = IsDriveObjectUpdated(document, cloudStorageObjectFromCache, cloudStorageContentReference);
				}
				if (!migrate)
				{
					ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new BatchResult[] { new BatchResult(document.Id, 201, "Document exists at target", string.Concat("Document Name: ", document.CloudStorageOriginalLocation), null, null) }, MessageType.Document,
						new IImportMessage[] { new ImportMessageBase(document.Id, document.FileSize) }, _userId, false, false, true);
					return;
				}
				else if (!document.IsFolder && !document.IsShortcut)
				{
					// Only files get content uploaded; folders and shortcuts get metadata alone. A
					// file over the service's size limit is recorded as failed with zero size and
					// returns without throwing, so the retry executor does not repeat it.
					if (!_storageService.IsValidFileSize(document.FileSize))
					{
						ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new BatchResult[] { new BatchResult(document.Id, 500, "Document exceeds maximum filesize ", string.Format("Document Exceeds Maximum File Size {0} ({1})", document.FileSize, document.CloudStorageOriginalLocation), null, null) }, MessageType.Document,
							new IImportMessage[] { new ImportMessageBase(document.Id, 0) }, _userId, false, false, true);
						return;
					}
					else
					{
						// The getter receives the options: null on the first round,
						// IgnoreHashNotMatchError on the Google rerun. The stream covers bytes 0
						// to FileSize, and DestinationContentHash is passed to the upload.
						using (IDisposableSourceStream disposableSourceStream = sourceStreamGetter.Invoke(options))
						{
							using (Stream stream = disposableSourceStream.Stream.Invoke(document, 0L, document.FileSize))
							{
								CloudStorageDocumentImporter._logger.Trace("Z1530", document.Id);
								_storageService.UploadObject(cloudStorageContentReference.File, stream, true, document.DestinationContentHash);
								CloudStorageDocumentImporter._logger.Trace("Z1529", document.Id);
								uploadedObjects.Add(cloudStorageContentReference.File.ObjectName);
							}
						}
					}
				}
				// ACL users are rewritten on the shared AclItem objects; if the attempt fails,
				// RestoreDocumentSource writes the saved users back.
				if (_configuration.ReplaceDomainAddresses)
				{
					foreach (AclItem aclList in document.AclList)
					{
						string user = aclList.User;
						DomainReplacer.ReplaceDomainAddreses(ref user, DomainReplacementType.Document, _configuration, null);
						aclList.User = user;
					}
				}
				// From here the document describes its uploaded copy: its stream type comes from
				// the constructor, its location is the content object's Uri, and it is no longer a
				// Google document. These must be set before the metadata stream is generated from
				// the document.
				document.StreamType = _documentLocationType;
				document.StreamLocation = cloudStorageContentReference.File.Uri;
				document.IsGoogleDocument = false;
				string ownerEmail = document.OwnerEmail;
				DomainReplacer.ReplaceDomainAddreses(ref ownerEmail, DomainReplacementType.Document, _configuration, null);
				document.OwnerEmail = ownerEmail;
				using (Stream metadataStream = _storageService.GenerateJsonMetaDataStream<InternalDocument>(document, Formatting.Indented, null))
				{
					CloudStorageDocumentImporter._logger.Trace("Z1531", document.Id);
					_storageService.UploadObject(cloudStorageContentReference.Json, metadataStream, false, null);
					CloudStorageDocumentImporter._logger.Trace("Z1528", document.Id);
					uploadedObjects.Add(cloudStorageContentReference.Json.ObjectName);
				}
				// The 200 result carries the document's Hash and FileSize and is recorded only
				// after both uploads and the publish succeed.
				PublishItemMetadata(document, cloudStorageContentReference.Json.ObjectName, MessageType.Document);
				ItemResultsHelper.ProcessResults(_configuration, _dbAccess, _userStatistics, new BatchResult[] { new BatchResult(document.Id, 200, "Document uploaded and migrated", null, null, null)
				{
					Hash=document.Hash
				} }, MessageType.Document,
					new IImportMessage[] { new ImportMessageBase(document.Id, document.FileSize) }, _userId, false, false, true);
			}
			catch (Exception exception)
			{
				// Cleanup and restore run before rethrowing, so the executor's next attempt starts
				// from the loaded document, and objects from this attempt may already be removed.
				this.MaybeCleanupUploadedObjects(document.Id, uploadedObjects);
				RestoreDocumentSource(document, originalStreamType, originalStreamLocation, originalIsGoogleDocument, originalOwnerEmail, originalAclUsers);
				CloudStorageDocumentImporter._logger.Error(exception, "Z1525", new object[] { document.Title, document.Id });
				throw;
			}
		}

		/// <summary>
		/// Restores the source stream fields, owner and ACL users of a document after a failed attempt.
		/// </summary>
		private void RestoreDocumentSource(InternalDocument document, DocumentLocationType streamType, string streamLocation, bool isGoogleDocument, string ownerEmail, List<string> aclUsers)
		{
			document.StreamType = streamType;
			document.StreamLocation = streamLocation;
			document.IsGoogleDocument = isGoogleDocument;
			document.OwnerEmail = ownerEmail;
			// ACL users are matched by index; if fewer users were saved than there are items, the
			// extra items keep their current users. A null saved list, taken from a null ACL,
			// leaves the ACL as it is.
			if (aclUsers != null && document.AclList != null)
			{
				int index = 0;
				foreach (AclItem aclItem in document.AclList)
				{
					if (index >= aclUsers.Count)
					{
						break;
					}
					aclItem.User = aclUsers[index++];
				}
			}
		}

		/// <summary>
		/// Detects if the drive object has been updated.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="driveObject">The drive object.</param>
		/// <param name="driveObjectStorageContentReferences">The drive object storage content references.</param>
		/// <returns></returns>
		private bool IsDriveObjectUpdated(InternalDocument document, InternalCloudStorageObject driveObject, CloudStorageContentReferences driveObjectStorageContentReferences)
		{
			bool objectUpdated = false;
			// With delta migration off, a cached document is never migrated again and false is
			// returned. With it on, a file is compared through HasDriveObjectChanged, and a folder
			// is migrated again only when ForceRemigration is set.
			if (_configuration.DocumentsEnableDeltaDriveMigration)
			{
				if (!document.IsFolder)
				{
					try
					{
						if (HasDriveObjectChanged(document, driveObject, driveObjectStorageContentReferences))
						{
							CloudStorageDocumentImporter._logger.Debug("Migrate drive object: {0} with id {1}", document.CloudStorageOriginalLocation, document.Id);
							objectUpdated = true;
						}
					}
					catch (Exception exception)
					{
						// A failed comparison counts as unchanged, so the document is recorded as
						// already at target instead of failing.
						CloudStorageDocumentImporter._logger.Warn("Failed to detect if the drive object w/ id: {0} has been udpated. Skipping migration of it. Reason {1}.", document.Id, exception.Message);
					}
				}
				else
				{
					objectUpdated = document.ForceRemigration;
				}
			}
			CloudStorageDocumentImporter._logger.Debug("isDriveObjectUpdated: objectUpdated= {0} doc.Id= {1}]", objectUpdated, document.Id);
			return objectUpdated;
		}

		/// <summary>
		/// Determines whether the drive object differs from the specified document.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="driveObject">The drive object.</param>
		/// <param name="driveObjectStorageContentReferences">The drive object storage content references.</param>
		/// <returns></returns>
		private bool HasDriveObjectChanged(InternalDocument document, InternalCloudStorageObject driveObject, CloudStorageContentReferences driveObjectStorageContentReferences)
		{
			// Checks run in order, and the first one that hits returns true. They are: forced
			// re-migration, a non-empty cached hash that differs from document.Hash, a differing
			// target file hash, and a metadata object name that differs, ignoring case, from the
			// cached object's Id. An empty cached hash skips the content check, leaving the later
			// checks to decide.
			string hash = driveObject.GetHash();
			if (!document.IsFolder && document.ForceRemigration)
			{
				return true;
			}
			if (!string.IsNullOrEmpty(hash) && !document.Hash.Equals(hash))
			{
				CloudStorageDocumentImporter._logger.Debug("Drive object contents updated: title = {0}, id= {1},  driveContentHash= {2}, documentHash={3}", new object[] { document.Title, document.Id, hash, document.Hash });
				return true;
			}
			else
			{
				string targetFileHash = driveObject.GetTargetFileHash();
				if (!StringUtil.EqualsWithNullHandling(targetFileHash, document.TargetFileHash))
				{
					CloudStorageDocumentImporter._logger.Debug("Drive object contents (actual file (ref)) updated: {0}, {1},  doc.contentHash= {2},  driveContentHash={3}", new object[] { document.Title, document.Id, targetFileHash, document.TargetFileHash });
					return true;
				}
				if (!driveObjectStorageContentReferences.Json.ObjectName.Equals(driveObject.Id, StringComparison.OrdinalIgnoreCase))
				{
					CloudStorageDocumentImporter._logger.Debug("Drive object ParentId updated: title = {0}, id= {1}, driveObjectId= {2}, documentObjectId= {3}", new object[] { document.Title, document.Id, driveObject.Id, driveObjectStorageContentReferences.Json.ObjectName });
					return true;
				}
				CloudStorageDocumentImporter._logger.Debug("Drive object already uploaded: title = {0}, id= {1},  driveContentHash= {2}", document.Title, document.Id, hash);
				return false;
			}
		}

		/// <summary>
		/// Gets the document destination.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="alreadyExisted">The already existed.</param>
		/// <returns></returns>
		private string GetDocumentTarget(InternalDocument document, ref bool alreadyExisted)
		{
			// The metadata name is built from the user, the import domain, the created date, the
			// SHA1 of the id and the object kind (folder, shortcut or doc), then looked up in the
			// cache to flag documents already migrated.
			string idHash = StringUtil.SHA1(document.Id);
			StorageFileObjectType type = StorageFileObjectType.Doc;
			if (document.IsFolder)
			{
				type = StorageFileObjectType.Folder;
			} else if (document.IsShortcut)
			{
				type = StorageFileObjectType.Shortcut;
			}
			string metadataObjectName = _storageService.BuildMetadataObjectName(_userId, _configuration.ImportDomain, StorageObjectType.Documents, new DateTime?(document.Created), idHash, type);
			if (_storageService.GetCloudStorageObjectFromCache(metadataObjectName, document.Id) != null)
			{
				alreadyExisted = true;
			}
			string target = string.Empty;
			if (document.IsFolder)
			{
				// Exactly one null folder name, with DocumentsTopLevelFolder off, gives an empty
				// target; it becomes a single backslash, which ProcessOneDocument treats as
				// filtered.
				IEnumerable<string> nullFolderNames = from o in document.FolderNames
													  orderby o
													  where o == null
													  select o;
				if ((nullFolderNames.Count<string>() != 1 ? false : !_configuration.DocumentsTopLevelFolder))
				{
					target = string.Empty;
				}
				else
				{
					IEnumerable<string> emptyFolderNames = from o in document.FolderNames
														   orderby o
														   where o == string.Empty
														   select o;
					// Exactly one empty folder name makes the title the whole path, so a folder
					// titled Reports gets a single backslash followed by Reports.
					if (emptyFolderNames.Count<string>() == 1)
					{
						target = document.Title;
					}
					else
					{
						// Otherwise the first non-null, non-empty name in sorted order is joined
						// with the title: folder names B and A with title Docs give A\Docs, and
						// the prefix step below turns it into \A\Docs.
						target = string.Join("\\", new string[] { (from o in document.FolderNames
																   orderby o
																   select o).FirstOrDefault<string>((string cc) => {
																	   if (cc == null)
																	   {
																		   return false;
																	   }
																	   return cc != string.Empty;
																   }), document.Title });
					}
				}
			}
			else
			{
				// For a non-folder the target is only that first folder name, without the title.
				// With no usable name, FirstOrDefault returns null and Join yields an empty
				// string, so the target becomes a lone backslash and the document is filtered.
				target = string.Join("\\", new string[] { (from o in document.FolderNames
														   orderby o
														   select o).FirstOrDefault<string>((string o) => {
															   if (o == null)
															   {
																   return false;
															   }
															   return o != string.Empty;
														   }) });
			}
			if (!target.StartsWith("\\"))
			{
				target = string.Concat("\\", target);
			}
			return target;
		}
	}
}

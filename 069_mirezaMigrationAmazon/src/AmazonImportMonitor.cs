/*
 * Drives the import into Amazon storage for one user. PreProcess imports the user account, then
 * creates one cloud-storage importer for each item kind the user selected, each with its own
 * destination storage service. Exported ids arrive through CheckImport, which batches documents
 * and mail and hands each full batch to a single background "Import" thread. ProcessStoredIds
 * joins that thread and imports what is left on the caller's thread. Calendars, contacts, tasks
 * and notes are imported synchronously by their own Process methods.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Storage;

using NLog;
using PoweredBy.Localization;

using System;
using System.Collections.Generic;
using System.Threading;

namespace mireza.Migration.Amazon
{
	public sealed class AmazonImportMonitor : MonitorBase, IImportMonitor, IDisposable
	{
		/// <summary>
		/// Each importer stays null unless PreProcess created it for a selected kind, and every use
		/// checks for null, so an unselected kind is silently skipped.
		/// </summary>
		private CloudStorageDocumentImporter _documentImporter;
		private CloudStorageMailImporter _mailImporter;
		private CloudStorageCalendarImporter _calendarImporter;
		private CloudStorageAppointmentImporter _appointmentImporter;
		private CloudStorageAddressBookImporter _addressBookImporter;
		private CloudStorageGroupImporter _groupImporter;
		private CloudStorageGroupMemberImporter _groupMemberImporter;
		private CloudStorageContactImporter _contactImporter;
		private CloudStorageTaskImporter _taskImporter;
		private CloudStorageNotesImporter _notesImporter;
		private bool _disposed;

		public AmazonImportMonitor(Configuration configuration)
		{
			_configuration = configuration;
		}

		private static readonly Logger _logger1 = LogManager.GetLogger(Constants.LogName_Migration);

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				_disposed = true;
			}
		}

		/// <summary>
		/// Must run before CheckImport and the Process methods, since it creates the importers they
		/// use. The user account is imported first, whatever kinds were selected.
		/// </summary>
		public void PreProcess(IUserStatistics statistics, bool forceInitialise = true, bool forceInitialiseDocumentImporter = false)
		{
			lock (SyncRoot)
			{
				// false selects the destination side. The account service takes no user and
				// targets the users object type.
				var acctservice = new AmazonCloudStorageService(_configuration, false, null, StorageObjectType.Users);
				var origAcctImporter = new CloudStorageUserImporter(_configuration, User, acctservice);
				origAcctImporter.Init();
				origAcctImporter.ProcessUser();

				// && binds tighter than ||, so a document importer is created when documents are
				// selected, or when mail is selected and the migration type is Documents.
				if (User.ProcessDocuments || User.ProcessMail && _configuration.DocumentsMigrationType == DocumentMigrationType.Documents)
				{
					var service = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Documents);
					_documentImporter = new CloudStorageDocumentImporter(_configuration, User, statistics, service);
				}

				// Chat messages share the mail importer, which is also how HadDestinationItem
				// checks chat duplicates.
				if (User.ProcessMail || User.ProcessGoogleChat)
				{
					var service = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Mail);
					_mailImporter = new CloudStorageMailImporter(_configuration, User, statistics, service);
				}

				// Appointments are imported per calendar returned by the calendar importer, so
				// both importers are created together.
				if (User.ProcessCalendar)
				{
					var service = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Calendars);
					_calendarImporter = new CloudStorageCalendarImporter(_configuration, User, statistics, service);
					service = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Appointments);
					_appointmentImporter = new CloudStorageAppointmentImporter(_configuration, User, statistics, service);
				}

				// Contacts need four importers, each on its own storage object type, and
				// ProcessContacts drives them in a fixed order.
				if (User.ProcessContacts)
				{
					var service = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.AddressBooks);
					_addressBookImporter = new CloudStorageAddressBookImporter(_configuration, User, statistics, service);
					service = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Groups);
					_groupImporter = new CloudStorageGroupImporter(_configuration, User, statistics, service);
					service = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.GroupMembers);
					_groupMemberImporter = new CloudStorageGroupMemberImporter(_configuration, User, statistics, service);
					service = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Contacts);
					_contactImporter = new CloudStorageContactImporter(_configuration, User, statistics, service);
				}

				if (User.ProcessTasks)
				{
					var service = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Tasks);
					_taskImporter = new CloudStorageTaskImporter(_configuration, User, statistics, service);
				}

				if (User.ProcessNotes)
				{
					var service = new AmazonCloudStorageService(_configuration, false, User, StorageObjectType.Notes);
					_notesImporter = new CloudStorageNotesImporter(_configuration, User, statistics, service);
				}
			}
		}

		/// <summary>
		/// Queues an exported id. When the pending batch is already full, it first starts a
		/// background import of that batch and then adds the new id, so the id that triggers a
		/// flush begins the next batch. Message types other than document and mail are ignored.
		/// </summary>
		public void CheckImport(string id, long messageSize, IUserStatistics statistics, MessageType messageType, Dictionary<string, object> keyValues = null)
		{
			lock (SyncRoot)
			{
				CheckException();
				switch (messageType)
				{
					case MessageType.Document:
						_logger1.Trace("Document count: {0}, size: {1}", ExportedDocumentIds.Count, messageSize);
						// Documents flush only when folders are not being processed; with
						// ProcessFolders set, every id waits for ProcessStoredIds. Example: the
						// 11th id finds 10 pending, starts a thread for ids 1 to 10, and becomes
						// the first id of a new batch.
						if (!ProcessFolders && ExportedDocumentIds.Count >= 10)
						{
							_logger1.Trace("Initiating document import (10 limit): {0}", ExportedDocumentIds.Count);
							// A copy is passed because the pending list is cleared straight after,
							// while the thread may still be reading it.
							StartImportThread(statistics, new List<string>(ExportedDocumentIds), messageType);
							ExportedDocumentIds.Clear();
						}
						ExportedDocumentIds.Add(id);
						break;
					case MessageType.Mail:
						_logger1.Trace("Current size: {0}, file Size: {1}", _mailBatchSize, messageSize);
						// An empty batch never flushes, so a single message larger than the size
						// limit still gets a batch of its own.
						if (ExportedMailIds.Count > 0)
						{
							// Flushes when adding this message would pass 1,048,576 bytes, when
							// 100 ids are pending, or when a nonzero EmailMaxBatchCount is
							// reached. Example: 900,000 bytes pending plus a 200,000-byte message
							// exceeds the limit, so the pending ids are sent and the new batch
							// starts at 200,000.
							if (_mailBatchSize + messageSize > 1048576L
								|| ExportedMailIds.Count >= 100
								|| _configuration.EmailMaxBatchCount != 0 && ExportedMailIds.Count >= _configuration.EmailMaxBatchCount
								)
							{
								_logger1.Trace("Initiating mail import (2.5MB Limit): {0}, size: {1}", ExportedMailIds.Count, _mailBatchSize);
								StartImportThread(statistics, new List<string>(ExportedMailIds), messageType);
								ExportedMailIds.Clear();
								_mailBatchSize = 0;
							}
						}
						ExportedMailIds.Add(id);
						_mailBatchSize += messageSize;
						break;
				}
			}
		}

		/// <summary>
		/// Joins any running batch thread first, so importing the remainder never overlaps a
		/// background batch or its statistics updates.
		/// </summary>
		public void ProcessStoredIds(IUserStatistics statistics, MessageType messageType, Dictionary<string, object> keyValues = null)
		{
			lock (SyncRoot)
			{
				CheckException();
				JoinImportThread(statistics);

				switch (messageType)
				{
					case MessageType.Document:
						ImportDocuments(ExportedDocumentIds);
						break;
					case MessageType.Mail:
						if (_mailImporter != null)
						{
							_logger1.Trace("Calling mail-importer.ProcessMessages()");
							_mailImporter.Init();
							_mailImporter.ProcessMessages(new List<string>(ExportedMailIds), SetThreadException);
							CheckException();
							// The pending mail ids and size are reset only when a mail importer
							// exists; otherwise they stay queued.
							ExportedMailIds.Clear();
							_mailBatchSize = 0;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Only one import thread runs at a time. The previous thread is joined, and its errors are
		/// checked, before a new one is created.
		/// </summary>
		private void StartImportThread(IUserStatistics statistics, List<string> ids, MessageType messageType)
		{
			//Synchronize access to user statistics
			JoinImportThread(statistics);
			CheckException();
			ThreadStart threadStart = null;

			switch (messageType)
			{
				case MessageType.Mail:
					if (_mailImporter != null)
					{
						threadStart = () =>
						{
							_logger1.Trace("Calling mail-importer.ProcessMessages()");
							_mailImporter.Init();
							_mailImporter.ProcessMessages(ids, SetThreadException);
						};
					}
					break;

				// Every non-mail type goes to the document importer.
				default:
					if (_documentImporter != null)
					{
						threadStart = () =>
						{
							_logger1.Trace("Calling document-importer.ProcessDocuments()");
							_documentImporter.Init();
							_documentImporter.ProcessDocuments(new List<string>(ids), SetThreadException, SourceStreamGetter, ProcessFolders);
						};
					}
					break;
			}

			// When the matching importer is null, no thread starts and the ids passed in are not
			// imported.
			if (threadStart != null)
			{
				_importThread = new Thread(threadStart) {Name = "Import"};
				_importThread.Start();
			}
		}

		/// <summary>
		/// Calendars are imported first because appointments are processed per returned calendar.
		/// Without a calendar importer the list stays empty and no appointments are imported.
		/// </summary>
		public void ProcessCalendar(IUserStatistics statistics)
		{
			List<InternalCalendar> calendars = new List<InternalCalendar>();

			if (_calendarImporter != null)
			{
				_logger1.Trace("Calling calendar-importer.ProcessCalendar()");
				_calendarImporter.Init();
				calendars = _calendarImporter.ProcessCalendar();
			}

			if (_appointmentImporter != null)
			{
				_logger1.Trace("Calling appointment-importer.ProcessAppointments()");
				_appointmentImporter.Init();

				foreach (var calendar in calendars)
				{
					_appointmentImporter.ProcessAppointments(calendar);
				}
			}
		}

		/// <summary>
		/// Initialises every importer that exists. For each address book it then imports the book,
		/// its contacts and its groups, gathering groups across all books. Group members are
		/// processed once at the end, against that full list.
		/// </summary>
		public void ProcessContacts (IUserStatistics statistics, bool systemAddressBook)
		{
			_logger1.Trace("Calling contacts-importer.ProcessContacts()");

			var addressBooks = new List<InternalAddressBook>();

			if (_addressBookImporter != null)
			{
				_addressBookImporter.Init();

				addressBooks = _addressBookImporter.GetAddressBooks();
			}

			if (_contactImporter != null)
			{
				_contactImporter.Init();
			}

			if (_groupImporter != null)
			{
				_groupImporter.Init();
			}

			if (_groupMemberImporter != null)
			{
				_groupMemberImporter.Init();
			}

			var groups = new List<InternalGroup>();

			foreach (var addressBook in addressBooks)
			{
				if (_addressBookImporter != null)
				{
					_addressBookImporter.ProcessAddressBook (addressBook);
				}

				if (_contactImporter != null)
				{
					_contactImporter.ProcessContacts (addressBook);
				}

				if (_groupImporter != null)
				{
					var newGroups = _groupImporter.ProcessGroups (addressBook);
					groups.AddRange (newGroups);
				}
			}

			if (_groupMemberImporter != null)
			{
				_groupMemberImporter.ProcessGroupMembers (groups);
			}
		}

		public void ProcessTasks(IUserStatistics statistics)
		{
			if (_taskImporter != null)
			{
				_logger1.Trace("Calling tasks-importer.ProcessTask()");
				_taskImporter.Init();
				_taskImporter.ProcessTasks();
			}
		}

		public void ProcessNotes(IUserStatistics statistics)
		{
			if (_notesImporter != null)
			{
				_logger1.Trace("Calling notes-importer.ProcessNotes()");
				_notesImporter.Init();
				_notesImporter.ProcessNotes();
			}
		}

		public void ProcessGroup (InternalSystemGroup group, IUserStatistics statistics)
		{
			_logger1.Warn("Process Group in not supported for Amazon");
		}

		public void ProcessSites (IUserStatistics statistics)
		{
			_logger1.Warn("Process SharePoint Sites is not supported for Amazon");
		}

		public void ProcessSharePointSite (IUserStatistics statistics)
		{
			_logger1.Warn("Process Single SharePoint Site is not supported for Amazon");
		}

		public void ProcessUserItems(IUserStatistics statistics)
		{
			_logger1.Warn("ProcessUserItems is not supported for Amazon");
		}

		public void ProcessDocument(string id, IUserStatistics statistics)
		{
			ImportDocuments(new List<string> { id });
		}

		/// <summary>
		/// Imports the ids synchronously, then clears the list it was given, which is the shared
		/// pending list when called from ProcessStoredIds. With no document importer, the list is
		/// left untouched.
		/// </summary>
		private void ImportDocuments(List<string> ids)
		{
			if (_documentImporter != null)
			{
				_logger1.Debug("Calling document-importer.ProcessDocuments(), Count: {0}", ids.Count > 1 ? "Multiple" : "Single");
				_documentImporter.Init();
				_documentImporter.ProcessDocuments(new List<string>(ids), SetThreadException, SourceStreamGetter, ProcessFolders);
				CheckException();
				ids.Clear();
			}
		}

		public void PostProcess(IUserStatistics statistics)
		{
		}

		public void PostExportComplete(IUserStatistics statistics)
		{
		}

		/// <summary>
		/// Only mail and chat messages can be checked, both through the mail importer. Any other
		/// type, or a missing mail importer, reports that no item exists.
		/// </summary>
		public bool HadDestinationItem(MessageType type, string id, DateTime? date, string sourceId = null)
		{
			if (type == MessageType.Mail || type == MessageType.ChatMessage)
			{
				var objType = type == MessageType.Mail ? StorageObjectType.Mail : StorageObjectType.GoogleChat;
				if (_mailImporter == null)
				{
					return false;
				}
				return _mailImporter.DoesMessageAlreadyExist(id, date, objType, sourceId);
			}
			return false;
		}

		public string GetUserStableId(UserConfiguration user)
		{
			return null;
		}

		#region IMonitorBase Members
		/// <summary>
		/// These explicit interface members forward to the inherited members of the same name, so
		/// callers holding an IImportMonitor set the state that batching and the importers read.
		/// </summary>
		UserConfiguration IImportMonitor.User { get { return User; } set { User = value; } }
		DisposableStreamGetter IImportMonitor.SourceStreamGetter { get { return SourceStreamGetter; } set { SourceStreamGetter = value; } }
		GetRefreshedSourceFileHash IImportMonitor.GetRefreshedFileHash { get { return GetRefreshedFileHash; } set { GetRefreshedFileHash = value; } }
		bool IImportMonitor.ProcessFolders { get { return ProcessFolders; } set { ProcessFolders = value; } }
		#endregion

		#region API Stats
		public IDictionary<string, long> GetApiStats()
		{
			return null;
		}
		#endregion
	}
}

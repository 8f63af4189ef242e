/*
 * Exports one user's content from Amazon storage, one kind at a time, each through its own
 * cloud-storage exporter built on a source-side storage service. A failure in any kind is logged
 * unless a stop was requested, then rethrown to the caller. GetStream lets the import monitor read
 * document bytes through the current document exporter, using a temporary file.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.Storage;
using NLog;
using System;
using System.IO;

namespace mireza.Migration.Amazon
{
	public class AmazonStorageUserExporter : UserExporterBase
	{
		private CloudStorageDocumentExporter _documentExporter;

		/// <summary>
		/// The static constructor assigns the inherited static _logger that every method here
		/// writes to.
		/// </summary>
		static AmazonStorageUserExporter()
		{
			_logger = LogManager.GetLogger(Constants.LogName_Migration);
		}

		public AmazonStorageUserExporter(Configuration configuration)
			: base(configuration)
		{
		}

		/// <summary>
		/// Exports each kind of item the user selected, in turn. Storage accounts (personal, shared
		/// and group storage) hold documents only. A stop request ends the run between kinds.
		/// </summary>
		protected override void ProcessAccount(UserStatistics statistics)
		{
			// The import monitor reads document content through this exporter.
			if (_monitor != null)
			{
				// Set before any export starts, so the monitor can open source streams during the
				// document pass.
				_monitor.SourceStreamGetter = GetStream;
			}

			if (_user.ProcessDocuments && !Controller.Stop)
			{
				ProcessUserDocuments(_user, statistics);
			}

			// Checked after the document step, so storage accounts still export their documents
			// but skip every later kind, whatever else the user selected.
			if (AmazonUserContentMigration())
			{
				return;
			}

			if (_user.ProcessMail && !Controller.Stop)
			{
				ProcessMailOrChat(_user, statistics, StorageObjectType.Mail);
			}

			if (_user.ProcessGoogleChat && !Controller.Stop)
			{
				ProcessMailOrChat(_user, statistics, StorageObjectType.GoogleChat);
			}

			if (_user.ProcessCalendar && !Controller.Stop)
			{
				ProcessUserCalendar(_user, statistics);
			}

			if (_user.ProcessContacts && !Controller.Stop)
			{
				ProcessUserContacts(_user, statistics);
			}

			if (_user.ProcessTasks && !Controller.Stop)
			{
				ProcessUserTasks(_user, statistics);
			}

			if (_user.ProcessNotes && !Controller.Stop)
			{
				ProcessUserNotes(_user, statistics);
			}
		}

		/// <summary>
		/// Delegates to the base class's not-supported handler instead of retrying failed items.
		/// </summary>
		protected override void ProcessAccountFailedItems(UserStatistics statistics)
		{
			ProcessFailedItemsNotSupported();
		}

		private void ProcessUserDocuments(UserConfiguration user, UserStatistics statistics)
		{
			try
			{
				// true selects the export side. The new exporter replaces the _documentExporter
				// field, which GetStream reads when a stream is opened.
				var service = new AmazonCloudStorageService(_configuration, true, user, StorageObjectType.Documents);
				_documentExporter = new CloudStorageDocumentExporter(_configuration, user, statistics, service, _monitor);
				_documentExporter.Init();
				_documentExporter.ProcessDocuments();
			}
			catch (Exception)
			{
				if (!Controller.Stop)
				{
					_logger.Error("Error while export archives, check if the path is accessible");
				}

				// A bare throw; keeps the original stack trace of the failure.
				throw;
			}
		}

		private void ProcessMailOrChat (UserConfiguration user, UserStatistics statistics, StorageObjectType objectType)
		{
			try
			{
				var service = new AmazonCloudStorageService(_configuration, true, user, objectType);
				var mailExporter = new CloudStorageMailExporter(_configuration, user, statistics, service, _monitor);
				mailExporter.Init();
				// The same object type goes to both the service and ProcessMailOrChat, so one
				// exporter class handles both mail and chat storage.
				mailExporter.ProcessMailOrChat(objectType);
			}
			catch (Exception)
			{
				if (!Controller.Stop)
				{
					_logger.Error("Error while export emails, check if the path is accessible");
				}
				throw;
			}
		}

		private void ProcessUserCalendar(UserConfiguration user, UserStatistics statistics)
		{
			try
			{
				var service = new AmazonCloudStorageService(_configuration, true, user, StorageObjectType.Calendars);
				var calendarExporter = new CloudStorageCalendarExporter(_configuration, user, statistics, service);
				calendarExporter.Init();
				// Appointments are exported after calendars, so a calendar failure skips the
				// appointment pass.
				calendarExporter.ProcessCalendars();

				service = new AmazonCloudStorageService(_configuration, true, user, StorageObjectType.Appointments);
				var appointmentExporter = new CloudStorageAppointmentExporter(_configuration, user, statistics, service);
				appointmentExporter.Init();
				appointmentExporter.ProcessAppointments();
			}
			catch (Exception)
			{
				if (!Controller.Stop)
				{
					_logger.Error("Error while export calendars and appointments, check if the path is accessible");
				}
				throw;
			}
		}

		private void ProcessUserContacts(UserConfiguration user, UserStatistics statistics)
		{
			try
			{
				// Address books, groups, group members and contacts are exported in that order,
				// each with a separate service; a failure in any step skips the rest.
				var service = new AmazonCloudStorageService(_configuration, true, user, StorageObjectType.AddressBooks);
				var abExporter = new CloudStorageAddressBookExporter(_configuration, user, statistics, service);
				abExporter.Init();
				abExporter.ProcessAddressBooks();

				service = new AmazonCloudStorageService(_configuration, true, user, StorageObjectType.Groups);
				var groupExporter = new CloudStorageGroupExporter(_configuration, user, statistics, service);
				groupExporter.Init();
				groupExporter.ProcessGroups();

				service = new AmazonCloudStorageService(_configuration, true, user, StorageObjectType.GroupMembers);
				var groupMemberExporter = new CloudStorageGroupMemberExporter(_configuration, user, statistics, service);
				groupMemberExporter.Init();
				groupMemberExporter.ProcessGroupMembers();

				service = new AmazonCloudStorageService(_configuration, true, user, StorageObjectType.Contacts);
				var contactExporter = new CloudStorageContactExporter(_configuration, user, statistics, service);
				contactExporter.Init();
				contactExporter.ProcessContacts();
			}
			catch (Exception)
			{
				if (!Controller.Stop)
				{
					_logger.Error("Error while export contacts, check if the path is accessible");
				}
				throw;
			}
		}

		private void ProcessUserTasks(UserConfiguration user, UserStatistics statistics)
		{
			try
			{
				var service = new AmazonCloudStorageService(_configuration, true, user, StorageObjectType.Tasks);
				var exporter = new CloudStorageTaskExporter(_configuration, user, statistics, service);
				exporter.Init();
				exporter.ProcessTasks();
			}
			catch (Exception)
			{
				if (!Controller.Stop)
				{
					_logger.Error("Error while export tasks, check if the path is accessible");
				}
				throw;
			}
		}

		private void ProcessUserNotes(UserConfiguration user, UserStatistics statistics)
		{
			try
			{
				var service = new AmazonCloudStorageService(_configuration, true, user, StorageObjectType.Notes);
				var exporter = new CloudStorageNoteExporter(_configuration, user, statistics, service);
				exporter.Init();
				exporter.ProcessNotes();
			}
			catch (Exception)
			{
				if (!Controller.Stop)
				{
					_logger.Error("Error while export notes, check if the path is accessible");
				}
				throw;
			}
		}

		/// <summary>
		/// Each call reserves a new temporary file name and returns a FileSourceStream whose
		/// callback asks the document exporter for a byte range of a document, passing that file
		/// name. The local function reads the _documentExporter field when it runs, so it only
		/// works after ProcessUserDocuments has set it.
		/// </summary>
		public IDisposableSourceStream GetStream(DisposableStreamGetterOptions options = null)
		{
			var tempFile = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);

			Stream GetSourceStream(InternalDocument doc, long start, long end)
			{
				return _documentExporter.GetFileStream(doc, start, end, tempFile, 0);
			}

			return new FileSourceStream(tempFile, GetSourceStream);
		}

		protected override void CheckProceedPlatformMigration(UserConfiguration user, UserStatistics statistics)
		{
			//Not required for Amazon
		}

		private bool AmazonUserContentMigration()
		{
			return _user.ObjectType == UserType.PersonalStorage || _user.ObjectType == UserType.SharedStorage || _user.ObjectType == UserType.GroupStorage;
		}
	}
}

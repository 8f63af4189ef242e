/*
 * Writes one source item that was read from cloud storage (mail or chat, appointment, contact,
 * document, group, note or task) into the migration pipeline, and records its per-item result and
 * the user's statistics. Every Save method except SaveDocument first gets a result record through
 * GetItemResultExport. That call returns null, after recording an already-migrated result, when
 * migration history already holds this id. Otherwise the method may fill the item through a
 * caller-supplied callback, assigns it to an inherited field and calls the base Save. Exceptions
 * are counted as failures and written as item errors. SaveDocument rethrows two kinds of them.
 */
using System;
using AutoMapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.MaaS.Models;
using NLog;

namespace mireza.Migration.Core.Storage
{
	/// <summary>
	/// The item id and message type given to the constructor key the history lookup, the result
	/// records and the error records in every Save method, so one instance serves one source item.
	/// </summary>
	public class CloudStorageItemExporter : ItemExporterBase, ICloudStorageItemExporter, IDisposable
	{
		/// <summary>
		/// Shared counters that each Save method increments on success or failure; also handed to
		/// the base Save and to already-migrated result recording.
		/// </summary>
		private readonly IUserStatistics _userStatistics;

		/// <summary>
		/// The user's ImportName becomes the user id for history checks and result records. An
		/// empty id is rejected because it keys the history lookup.
		/// </summary>
		public CloudStorageItemExporter(Configuration configuration, UserConfiguration userConfiguration,
			IUserStatistics userStatistics, string id, MessageType messageType)
			: base(configuration)
		{
			ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
			ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
			ThrowIf.Argument.IsEmpty(id, nameof(id));

			_user = userConfiguration;
			_userId = userConfiguration.ImportName;
			_userStatistics = userStatistics;
			_messageId = id;
			_messageType = messageType;
		}

		private static readonly Logger Logger = LogManager.GetLogger(nameof(CloudStorageItemExporter));

		#region ICloudStorageItemExporter Members

		/// <summary>
		/// IsOwner is set by comparing the appointment's sender with sourceFromAddress before
		/// getContent runs, so the callback already sees it.
		/// </summary>
		public void SaveAppointment(InternalCloudStorageObject cloudStorageObject, InternalAppointment appointment,
			Action<InternalCloudStorageObject, InternalAppointment> getContent, string sourceFromAddress)
		{
			ThrowIf.Argument.IsNull(appointment, nameof(appointment));
			ThrowIf.Argument.IsNull(getContent, nameof(getContent));

			// Null means the item was already migrated and that result has been recorded, so
			// nothing else is done.
			var resultExport = GetItemResultExport(_messageType);
			if (resultExport == null)
			{
				return;
			}
			// Starts as true so that an item the base class reports as processed is still recorded
			// as a success, without fetching or saving it again.
			var success = true;
			try
			{
				if (!ItemHasBeenProcessed(_userId))
				{
					Logger.Debug("SaveAppointment: id [{0}] - Getting appointment from storage...", appointment.Id);
					resultExport.Details = "Appointment: " + appointment.Title;
					appointment.IsOwner = IsAppointmentOwner(appointment.FromAddress, sourceFromAddress);
					// The callback fills the appointment's content in place; anything it throws
					// lands in the catch below as an appointment failure.
					getContent(cloudStorageObject, appointment);
					_appointmentMessage = appointment;
					// A false result skips both the result record and the success counter, and no
					// failure is counted either.
					success = Save(_userStatistics);
					Logger.Debug("SaveAppointment: id [{0}] - Got appointment.", appointment.Id);
				}
				if (success)
				{
					resultExport.Save();
					_userStatistics.AppointmentExportSuccess++;
				}
			}
			catch (Exception ex)
			{
				// Any exception, whether from the callback, the base Save or the result save, is
				// counted and stored against this item's id and type instead of propagating.
				_userStatistics.AppointmentExportFailure++;
				SaveItemError(resultExport, _messageId, _messageType, ex);
				Logger.Warn(ex, $"Unable to save appointment with id [{_messageId}].");
			}
		}

		/// <summary>
		/// Contacts arrive already populated, so no content callback is used. An empty address book
		/// name is replaced with "Imported Contacts" before saving.
		/// </summary>
		public void SaveContact(InternalContact contact)
		{
			ThrowIf.Argument.IsNull(contact, nameof(contact));
			var resultExport = GetItemResultExport(_messageType);
			if (resultExport == null)
			{
				return;
			}

			var success = true;
			try
			{
				if (!ItemHasBeenProcessed(_userId))
				{
					Logger.Debug("SaveContact: id [{0}] - Getting contact from storage...", contact.Id);
					resultExport.Details = $"Contact: {contact.DisplayName}";
					if (string.IsNullOrEmpty(contact.AddressBook))
					{
						contact.AddressBook = "Imported Contacts";
					}
					_contact = contact;
					success = Save(_userStatistics);
					Logger.Debug("SaveContact: id [{0}] - Got contact.", contact.Id);
				}
				if (success)
				{
					resultExport.Save();
					_userStatistics.ContactExportSuccess++;
				}
			}
			catch (Exception ex)
			{
				_userStatistics.ContactExportFailure++;
				SaveItemError(resultExport, _messageId, _messageType, ex);
				Logger.Warn(ex, $"Unable to save contact with id [{_messageId}].");
			}
		}

		/// <summary>
		/// Skips both the migration-history check and ItemHasBeenProcessed, so the base Save runs
		/// on every call. importMonitor is optional. When it is given, CheckImport is called with a
		/// size of 0 whether or not the save succeeded.
		/// </summary>
		public void SaveDocument(InternalDocument document, IImportMonitor importMonitor)
		{
			ThrowIf.Argument.IsNull(document, nameof(document));
			Logger.Debug("SaveDocument: id [{0}] - Retrieving document from cloud storage...", _messageId);
			// Calls the base static overload directly, so no already-migrated result is recorded
			// and the result is never null-checked here.
			var resultExport = ItemExporterBase.GetItemResultExport(_configuration, _messageId, _userId, _messageType);
			try
			{
				Logger.Debug("SaveDocument: id [{0}] - Retrieving document...", document.Id);
				resultExport.Details = $"Document: {document.Title}";
				_document = document;
				if (Save(_userStatistics))
				{
					resultExport.Save();
					_userStatistics.DocumentExportSuccess++;
				}
				if (importMonitor != null)
				{
					importMonitor.CheckImport(document.Id, 0, _userStatistics, _messageType);
				}
				Logger.Debug("SaveDocument: id [{0}] - Got document.", document.Id);
			}
			catch (Exception ex)
			{
				_userStatistics.DocumentExportFailure++;
				SaveItemError(resultExport, _messageId, _messageType, ex);
				Logger.Warn(ex, $"Unable to save document with id [{_messageId}].");
				// A timeout, or a FailMigrationException carried as the inner exception, is
				// rethrown after being recorded so it reaches the caller. Other errors are
				// absorbed.
				if (ex is ThreadJoinTimeoutIsOverException)
				{
					throw;
				}
				if (ex?.InnerException is Common.Exceptions.FailMigrationException)
				{
					throw;
				}
			}
		}

		public void SaveGroup(InternalGroup group)
		{
			ThrowIf.Argument.IsNull(group, nameof(group));
			var resultExport = GetItemResultExport(_messageType);
			if (resultExport == null)
			{
				return;
			}
			var success = true;
			try
			{
				if (!ItemHasBeenProcessed(_userId))
				{
					Logger.Debug("SaveGroup: id [{0}] - Getting group from storage...", group.Id);
					resultExport.Details = $"Group: {group.Name}";
					_group = group;
					success = Save(_userStatistics);
					Logger.Debug("SaveGroup: id [{0}] - Got group.", group.Id);
				}
				if (success)
				{
					resultExport.Save();
					_userStatistics.GroupExportSuccess++;
				}
			}
			catch (Exception ex)
			{
				_userStatistics.GroupExportFailure++;
				SaveItemError(resultExport, _messageId, _messageType, ex);
				Logger.Warn(ex, $"Unable to save group with id [{_messageId}].");
			}
		}

		/// <summary>
		/// The history check, statistics and error type follow message.IsChat, choosing ChatMessage
		/// or Mail. Content is loaded through getContent, and the message is posted only when
		/// CheckRequiredFields accepts it. When an importMonitor is given, ProcessStoredIds runs
		/// after every attempt that passes the history check, including failed ones.
		/// </summary>
		public void SaveMail(bool isArchive, ICloudStorageService cloudStorageService, string objectName, IInternalMailMessage message,
			string domain, IImportMonitor importMonitor, Action<bool, Configuration, ICloudStorageService, string, IInternalMailMessage> getContent)
		{
			ThrowIf.Argument.IsNull(cloudStorageService, nameof(cloudStorageService));
			ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));
			ThrowIf.Argument.IsNull(message, nameof(message));
			ThrowIf.Argument.IsEmpty(domain, nameof(domain));
			ThrowIf.Argument.IsNull(getContent, nameof(getContent));

			var messageType = message.IsChat ? MessageType.ChatMessage : MessageType.Mail;
			var details = $"Date and Time:  {message.EmailDate}{Environment.NewLine}Subject:  {message.InternalSubject}";
			var resultExport = GetItemResultExport(messageType);
			if (resultExport == null)
			{
				return;
			}

			var success = true;
			try
			{
				if (!ItemHasBeenProcessed(_userId))
				{
					resultExport.Details = details;
					getContent(isArchive, _configuration, cloudStorageService, objectName, message);

					// If the required-field check fails, success stays true, so the item is
					// recorded as a success without being posted.
					if (CheckRequiredFields(message, domain, false))
					{
						Logger.Debug("SaveMail (Processing): id [{0}] - Completed Getting the email from cloud storage.", _messageId);
						PostProcessMessage(_userStatistics, _user);

						// MessageId is now mandatory, for the restore to work.
						if (_configuration.IsDeprovisioningRestore && string.IsNullOrEmpty(message.MessageId))
						{
							Logger.Warn("SaveMail: id [{0}] - MessageId is now mandatory, reverting to messageId.", _messageId);
							message.MessageId = _messageId;
						}

						_emailMessage = message;
						// The second argument is false in deprovisioning mode and true otherwise;
						// the base Save decides what it changes.
						success = Save(_userStatistics, !_configuration.IsDeprovisioningMode);
						Logger.Debug("SaveMail (Processing): id [{0}] - Completed Posting the email to management service.", _messageId);
					}
				}
				if (success)
				{
					resultExport.Save();
					if (message.IsChat)
					{
						_userStatistics.ChatMessageExportSuccess++;
					}
					else
					{
						_userStatistics.EmailExportSuccess++;
					}
					if (importMonitor != null)
					{
						// OriginalSize comes from the base class and is reported only after a
						// successful save.
						importMonitor.CheckImport(_messageId, OriginalSize, _userStatistics, _messageType);
					}
				}
			}
			catch (Exception ex)
			{
				// The failure counter and the recorded error type follow IsChat, mirroring the
				// success branch.
				if (message.IsChat)
				{
					_userStatistics.ChatMessageExportFailure++;
					SaveItemError(resultExport, _messageId, MessageType.ChatMessage, ex);
				}
				else
				{
					_userStatistics.EmailExportFailure++;
					SaveItemError(resultExport, _messageId, MessageType.Mail, ex);
				}
				Logger.Warn(ex, "SaveMail (Processing): id [{0}] - Failed Posting the mail to management service.", _messageId);
			}
			if (importMonitor != null)
			{
				importMonitor.ProcessStoredIds(_userStatistics, _messageType);
			}
		}

		/// <summary>
		/// Details is set after getContent, so it shows the subject as the callback left it. The
		/// warning on failure names the note's own id rather than the constructor id.
		/// </summary>
		public void SaveNote(InternalCloudStorageObject cloudStorageObject, InternalNote note,
			Action<InternalCloudStorageObject, InternalNote> getContent)
		{
			ThrowIf.Argument.IsNull(cloudStorageObject, nameof(cloudStorageObject));
			ThrowIf.Argument.IsNull(note, nameof(note));
			ThrowIf.Argument.IsNull(getContent, nameof(getContent));

			var resultExport = GetItemResultExport(_messageType);
			if (resultExport == null)
			{
				return;
			}

			var success = true;
			try
			{
				if (!ItemHasBeenProcessed(_userId))
				{
					Logger.Debug("SaveNote: id [{0}] - Getting note from storage...", _messageId);
					getContent(cloudStorageObject, note);
					resultExport.Details = $"Note: {note.Subject}";
					_note = note;
					success = Save(_userStatistics);
					Logger.Debug("SaveNote: id [{0}] - Got note.", _messageId);
				}
				if (success)
				{
					resultExport.Save();
					_userStatistics.NoteExportSuccess++;
				}
			}
			catch (Exception ex)
			{
				_userStatistics.NoteExportFailure++;
				SaveItemError(resultExport, _messageId, _messageType, ex);
				Logger.Warn(ex, $"Unable to save note with id [{note.Id}].");
			}
		}

		/// <summary>
		/// Details is set before getContent runs, so it uses the title as it was before the
		/// callback filled the task.
		/// </summary>
		public void SaveTask(InternalCloudStorageObject cloudStorageObject, InternalTask task,
			Action<InternalCloudStorageObject, InternalTask> getContent)
		{
			ThrowIf.Argument.IsNull(cloudStorageObject, nameof(cloudStorageObject));
			ThrowIf.Argument.IsNull(task, nameof(task));
			ThrowIf.Argument.IsNull(getContent, nameof(getContent));

			var resultExport = GetItemResultExport(_messageType);
			if (resultExport == null)
			{
				return;
			}
			var success = true;
			try
			{
				if (!ItemHasBeenProcessed(_userId))
				{
					Logger.Debug("SaveTask: id [{0}] - Getting task from storage...", task.Id);
					resultExport.Details = $"Task: {task.Title}";
					getContent(cloudStorageObject, task);
					_taskMessage = task;
					success = Save(_userStatistics);
					Logger.Debug("SaveTask: id [{0}] - Got task.", task.Id);
				}
				if (success)
				{
					resultExport.Save();
					_userStatistics.TaskExportSuccess++;
				}
			}
			catch (Exception ex)
			{
				_userStatistics.TaskExportFailure++;
				SaveItemError(resultExport, _messageId, _messageType, ex);
				Logger.Warn(ex, $"Unable to save task id [{_messageId}].");
			}
		}

		#endregion ICloudStorageItemExporter Members

		#region Private Methods

		/// <summary>
		/// The migration history manager is resolved from the DI container on each call. If it
		/// already holds a result for this user and item, an already-migrated result is recorded
		/// under the given type and null is returned, so callers only need to return. Otherwise a
		/// fresh result record for that type comes from the base class.
		/// </summary>
		private ItemResultExport GetItemResultExport(MessageType type)
		{
			Logger.Debug("GetItemResultExport: id [{1}] - Retrieving [{0}] metadata...", _messageType, _messageId);
			if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, _messageId))
			{
				Logger.Debug("GetItemResultExport: id [{1}] - [{0}] was already previously migrated, skipping.", type, _messageId);
				ItemResult.SaveAlreadyMigratedResult(_configuration, _userStatistics, _messageId, _userId, type);
				return null;
			}
			return ItemExporterBase.GetItemResultExport(_configuration, _messageId, _userId, type);
		}

		#endregion Private Methods
	}
}

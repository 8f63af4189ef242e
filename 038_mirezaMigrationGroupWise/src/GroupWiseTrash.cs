/*
 * Exports the messages in a GroupWise account's trash. ProcessTrash walks the trash entries, takes
 * each entry's Message2 and its folder, and hands them to ProcessTrashItem. ProcessTrashItem
 * builds the folder's full name under the mailbox root and calls ProcessMessage. ProcessMessage
 * filters the item (unknown ID, date range, mail checks, duplicates, earlier fatal failures,
 * migration history, existing destination item) and exports only mail through
 * GroupWiseItemExporter, updating the shared UserStatistics. IDs added to exportedIds stay in the
 * caller's set, so a message recorded here is not exported again under the same user.
 */
using System;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using Interop.GroupwareTypeLibrary;
using NLog;

namespace mireza.Migration.GroupWise
{
	/// <summary>
	/// Class for processing trash items
	/// </summary>
	internal class GroupWiseTrash
	{
		private static readonly Logger _logger = LogManager.GetLogger("GroupWiseTrash");
		private readonly Account8 _account;
		private readonly Trash _trash;
		private readonly string _userId;
		private readonly UserConfiguration _userConfiguration;
		private readonly IImportMonitor _monitor;
		private readonly Configuration _configuration;
		/// <summary>
		/// Instantiate the object
		/// </summary>
		/// <param name="configuration">Configuration object</param>
		/// <param name="account">Logged on account</param>
		/// <param name="userConfiguration">User configuration object</param>
		/// <param name="trash">Folder object</param>
		/// <param name="monitor">Import monitor object</param>
		public GroupWiseTrash(Configuration configuration, Account8 account, UserConfiguration userConfiguration, Trash trash, IImportMonitor monitor)
		{
			_configuration = configuration ?? throw new ArgumentNullException("configuration");
			_account = account ?? throw new ArgumentNullException("account");
			_userConfiguration = userConfiguration ?? throw new ArgumentNullException("userConfiguration");
			// _userId is the user's import name. It is appended to every message ID and is the
			// user key for results and history lookups.
			_userId = _userConfiguration.ImportName;
			_trash = trash ?? throw new ArgumentNullException("trash");
			_monitor = monitor ?? throw new ArgumentNullException("monitor");
		}

		/// <summary>
		/// Process the trash
		/// </summary>
		/// <param name="statistics">User statistics</param>
		/// <param name="exportedIds">Collection of messages already exported</param>
		public void ProcessTrash(UserStatistics statistics, ref HybridSet<string> exportedIds)
		{
			try
			{
				_logger.Trace("Processing trash messages");

				statistics.UpdateStatus("Processing Trash...", MigrationState.InProgress);

				var trashedItems = _trash.TrashEntries;

				// An empty trash only logs. Failures for a single entry are caught inside the
				// loop, so one bad entry does not stop the rest.
				if (trashedItems?.Count != 0)
				{
					// The trash entry collection is indexed from 1, so i runs from 1 to Count
					// inclusive; for example, Count 3 reads items 1, 2 and 3.
					for (int i = 1; i < trashedItems.Count + 1; i++)
					{
						string messageId = string.Empty;

						try
						{
							var trashItem = trashedItems.Item(i);

							// Entries without a Message2 message are skipped without logging or
							// recording a result.
							if (trashItem?.Message is Message2 item)
							{
								messageId = item.MessageID;
								_logger.Trace("Processing trash item with id '{MessageId}'", messageId);
								ProcessTrashItem(statistics, ref exportedIds, item, GetItemFolder(trashItem));
							}
						}
						catch (Exception ex)
						{
							_logger.Error(ex, "Unable to get trash message at position {Position}", i);

							// The failure is recorded by its position rather than a message ID,
							// because the entry could not be read.
							ItemResult.SaveMessageError(_configuration, statistics, _userId, $"Unable to get trash message at position {i}", ex, null);
						}
					}
				}
				else
				{
					_logger.Info("No trash entries");
				}
			}
			catch(Exception ex)
			{
				_logger.Error(ex, "Error processing trash items");
			}
		}

		/// <summary>
		/// Get the folder object for the trash item
		/// </summary>
		/// <param name="entry">Trash object</param>
		/// <returns>Folder object for the trash item</returns>
		private Folder6 GetItemFolder(TrashEntry entry)
		{
			Folder6 item = null;

			try
			{
				// A folder that is not a Folder6, or that throws on access, yields null. Callers
				// treat null as no parent folder.
				item = entry.Folder as Folder6;
			}
			catch(Exception ex)
			{
				_logger.Warn(ex, "Error access folder of trash entry");
			}
			

			return item;
		}

		/// <summary>
		/// Starts the export process of a trash item
		/// </summary>
		/// <param name="statistics">Statistics object</param>
		/// <param name="exportedIds">Collection of message ids already exported</param>
		/// <param name="item">Item to export</param>
		/// <param name="parentFolder">Parent folder of message</param>
		private void ProcessTrashItem(
			UserStatistics statistics,
			ref HybridSet<string> exportedIds,
			Interop.GroupwareTypeLibrary.Message2 item,
			Interop.GroupwareTypeLibrary.Folder6 parentFolder)
		{
			try
			{
				bool personal = false;
				bool distribution = false;
				bool rules = false;

				var rootFolderName = _account.MailBox.Name;
				// With no folder the name is empty. The personal, distribution and rules flags
				// filled by GetFullName are not used here.
				var parentFolderName = parentFolder == null ? string.Empty : GroupWiseFolder.GetFullName(_configuration, parentFolder, rootFolderName, ref personal, ref distribution, ref rules);

				ProcessMessage(statistics, exportedIds,             	// parameters
										  item, parentFolder, parentFolderName);       // information about the message object

			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed here, so they never reach the per-entry error
				// recording in ProcessTrash.
				_logger.Error(ex);
				return;
			}

		}

		/// <summary>
		/// Process a message and export it
		/// </summary>
		/// <param name="statistics">Statistics object</param>
		/// <param name="exportedIds">Collection of message ids already exported</param>
		/// <param name="message">Message to export</param>
		/// <param name="parentFolder">Message parent folder object</param>
		/// <param name="folderFullName">Message parent folder name, eg: "Inbox/Testing"</param>
		private void ProcessMessage(UserStatistics statistics, HybridSet<string> exportedIds, Message2 message, Folder6 parentFolder, string folderFullName)
		{
			#region Local Function

			string messageId = GroupWiseItemExporter.GetMessageID(message);

			// ProcessError counts a failure under the exporter's message type; only mail,
			// appointment and task are counted. It appends the account's last error code unless
			// the exception is a NullReferenceException. It then records the item as failed with
			// code 500 and pauses one second.
			void ProcessError(GroupWiseItemExporter itemExporter, ItemResultExport itemResult, Exception ex)
			{
				if (itemExporter.MessageType == MessageType.Mail)
				{
					statistics.EmailExportFailure++;
				}
				else if (itemExporter.MessageType == MessageType.Appointment)
				{
					statistics.AppointmentExportFailure++;
				}
				else if (itemExporter.MessageType == MessageType.Task)
				{
					statistics.TaskExportFailure++;
				}
				string errorMessage = ex.Message;

				if (!(ex is NullReferenceException))
				{
					string lastError = GetLastError();

					if (!string.IsNullOrEmpty(lastError))
					{
						errorMessage += " Code: " + lastError;
					}
				}

				ItemExporterBase.SaveItemError(itemResult, messageId, itemExporter.MessageType, 500, errorMessage, ex, null);

				System.Threading.Thread.Sleep(1000);
			}

			#endregion

			_logger.Debug("Starting to process message with ID: {MessageId}, Creation Date: {CreationDate}, Delivered Date: {DeliveredDate}, Sender: {Sender}, Subject: {Subject}, Message Class: {MessageClass}", messageId, GroupWiseItemExporter.GetMessageCreationDate(message), GroupWiseItemExporter.GetMessageDeliveredDate(message), GroupWiseItemExporter.GetMessageSender(message), GroupWiseItemExporter.GetMessageSubject(message), GroupWiseItemExporter.GetMessageClassName(message));

			// GetMessageID gives the string Unknown when no ID can be read. Such items cannot be
			// deduplicated or tracked, so they are dropped.
			if (messageId.Equals("Unknown"))
			{
				_logger.Warn("Unable to obtain message ID, cannot process item ");
				return;
			}

			MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, message.MessageID);

			// From here on, IDs are made per user; for example, message ABC for import name user1
			// becomes ABC_user1. All later checks and results use this form.
			messageId = $"{messageId}_{_userId}";

			if (!MailFilter.CheckMailDateIsInRange(_configuration, messageId, message.Subject?.PlainText, message.CreationDate))
			{
				return;
			}

			//Calendar and Task may not have recipient and overriden delegate will return true
			if (!GroupwiseHelper.CanProcessMailMessage(_configuration, parentFolder, message, _logger))
			{
				return;
			}

			// Add returns false for an ID already in the shared set. The ID is added before the
			// skip-list, history and destination checks below, so an item skipped by those checks
			// is still marked as exported.
			if (!exportedIds.Add(messageId))
			{
				_logger.Debug("Message already processed, skipping: {MessageId}", messageId);
				return;
			}

			// Without a parent folder, the item is treated as being in a personal folder.
			var folderObjectType = parentFolder == null ? FolderTypeConstants.FolderTypePersonal : parentFolder.ObjType;

			using (var itemExporter = new GroupWiseItemExporter(_configuration, message, messageId, folderFullName, _userConfiguration, folderObjectType, false, false, false))
			{
				// With auto-restart enabled, IDs in SkipsIds are recorded as already migrated with
				// their stored reason instead of being retried.
				if (_configuration.AutoRestartCrashedUsers && UserExporterBase.SkipsIds.ContainsKey(messageId))
				{
					_logger.Debug("Item with id '{MessageId}' already previously fatally failed, skipping", messageId);

					ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, messageId, _userId, itemExporter.MessageType, true, false, UserExporterBase.SkipsIds[messageId]);

					return;
				}

				var history = DIProvider.Resolve<IMigrationHistoryWorkerManager>();

				if (history.HadHistoryResult(_configuration, _userId, messageId))
				{
					_logger.Debug("Item with id '{MessageId}' has already been migrated, skipping", messageId);

					ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, messageId, _userId, itemExporter.MessageType, true, true, "Already Migrated");

					return;
				}

				// The destination check always asks about the Mail type, whatever the exporter
				// reports for the item.
				if(_monitor.HadDestinationItem(MessageType.Mail, messageId, null, null))
				{
					_logger.Debug("Item with Id '{Id}' has already been migrated as identified by destination matched ID, skipping", messageId);

					ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, messageId, _userConfiguration.ImportName, itemExporter.MessageType, true, true, "Already Exists");

					return;
				}


				var exportResult = ItemExporterBase.GetItemResultExport(_configuration, messageId, _userId, itemExporter.MessageType);

				exportResult.Details = $"Date: {message.CreationDate}, Subject: {message.Subject?.PlainText}";

				try
				{
					// Only mail is exported, and only when mail processing is on. Other types
					// leave the method without any result being saved.
					if (itemExporter.MessageType == MessageType.Mail && _userConfiguration.ProcessMail)
					{
						bool ok = true;

						if (!itemExporter.ItemHasBeenProcessed(_userId))
						{
							if (itemExporter.ProcessMailMessage(statistics))
							{
								if (!itemExporter.Save(statistics, true, null))
								{
									ok = false;
								}
							}
							else
							{
								ok = false;
							}
						}
						else
						{
							// An item the exporter reports as already processed is still saved as
							// a success and counted, with code 201.
							exportResult.Code = 201;
							exportResult.Reason = "Email already exists";
						}

						if (ok)
						{
							exportResult.Save(true, true);
							statistics.EmailExportSuccess++;

							_monitor?.CheckImport(messageId, itemExporter.OriginalSize, statistics, MessageType.Mail, null);
						}
					}

				}
				catch (OutOfMemoryException ex)
				{
					_logger.Error(ex, "ProcessMessage error");

					// On out of memory, the built email is disposed before the failure is
					// recorded.
					itemExporter?.EmailMessage?.Dispose();

					ProcessError(itemExporter, exportResult, ex);
				}
				catch (Exception ex)
				{
					ProcessError(itemExporter, exportResult, ex);
				}
			}
		}

		private string GetLastError()
		{
			try
			{
				// Reads the account's last error. Any failure while reading it gives an empty
				// string, which ProcessError ignores.
				return _account.get_AccountProperty(AccountPropertiesConstants.AccountLastError);
			}
			catch
			{
				return string.Empty;
			}
		}
	}
}

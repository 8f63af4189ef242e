/*
 * Imports a user's migrated items (mail, documents, chat messages, Google Spaces, groups,
 * calendars, contacts and tasks) into a Google destination. PreProcess has to run first because it
 * builds the Gmail, user, document and Drive importers that the other methods call. CheckImport
 * buffers item ids by message type under SyncRoot. When a mail or document buffer is full, it
 * hands a copy of the buffer to a single background import thread. ProcessStoredIds waits for that
 * thread and then imports whatever is still buffered on the calling thread. Failures from
 * background imports come back through SetThreadException and are checked with CheckException
 * before each buffer is cleared.
 */
namespace mireza.Migration.Google
{
	using Common;

	using mireza.Migration.Core;
	using mireza.Migration.Core.Interfaces;
	using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
	using mireza.Migration.Google.Import.Spaces;

	using NLog;

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;

	/// <summary>
	/// One instance serves one User; the shared buffers, batch size, import thread and importers
	/// are inherited or held here and are guarded by SyncRoot in the two batching entry points.
	/// </summary>
	public class GMailImportMonitor : MonitorBase, IImportMonitor, IDisposable
	{
		/// <summary>
		/// Space ids wait here until ProcessStoredIds runs for GoogleSpace; CheckImport never
		/// flushes them early.
		/// </summary>
		protected readonly List<string> ExportedGoogleSpaceIds = new();

		private static readonly Logger mLogger = LogManager.GetLogger("GMailImportMonitor");

		private GoogleUserImporter _googleUserImporter;
		private GmailImporter _mailImporter;
		private ImportDocumentsMigrator _documentImporter;
		private DriveFileImporter _office365DestinationImporter;
		private IGoogleSpacesImporter _googleSpacesImporter;
		/// <summary>
		/// Set by the first ProcessGroup call when both space import modes are on, and never reset,
		/// so every later group on this instance is finalized.
		/// </summary>
		private bool _googleSpaceImportsInitialized;

		public GMailImportMonitor(Configuration configuration)
		{
			_configuration = configuration;
		}

		public void PreProcess(IUserStatistics statistics, bool forceInitialise = true, bool forceInitialiseDocumentImporter = false)
		{
			// Runs before the batch size is worked out in CheckImport, so the organizer count used
			// there is the pruned one.
			EnsureTeamDriveOrganizersAreVerifiedUsers();

			_googleUserImporter = new GoogleUserImporter(_configuration, User);
			_mailImporter = new GmailImporter(_configuration, User, _googleUserImporter.GetMailService(), _googleUserImporter.GetAdminService());

			// Document and Drive importers are created only for Google import platforms; on other
			// platforms they stay null, and the document branches skip work.
			if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
			{
				// A shared drive is allowed either for a TeamDrive user or when the platform
				// helper allows Space documents to go to a shared drive.
				var allowTeamDrive = User.ObjectType == UserType.TeamDrive;
				if (PlatformHelper.CanMigrateGoogleSpaceDocumentsSharedDrive(User, _configuration.MigrationPlatform, _configuration.MigrationPlatformImport))
				{
					allowTeamDrive = true;
				}

				_documentImporter = new ImportDocumentsMigrator(_configuration, User, _googleUserImporter.GetAdminService(), new GoogleDriveAclReader(_configuration), allowTeamDrive);

				_office365DestinationImporter = new DriveFileImporter(_configuration, User, _googleUserImporter.GetAdminService(), null, allowTeamDrive, null, null);
			}

			// Check this is not an export to a group, site or calendar
			if (_configuration.CheckUsersExist && User.ExportObjectType != UserType.Group && User.ExportObjectType != UserType.TeamSite && User.ExportObjectType != UserType.TeamSite && User.ExportObjectType != UserType.Calendar)
			{
				// The group's Id and ImportId both come from the import name and domain, its name
				// from GivenName and its description from FamilyName; ImportGroup then makes sure
				// the group exists before members are synced.
				if (User.ObjectType == UserType.Group || User.ObjectType == UserType.ContactGroup)
				{
					// Ensure this group exists
					var group = new InternalSystemGroup
					{
						Id = GroupHelper.GetGroupId(User.ImportName, _configuration.ImportDomain),
						ImportId = GroupHelper.GetGroupId(User.ImportName, _configuration.ImportDomain),
						Name = User.GivenName,
						Description = User.FamilyName,
						EmailPermission = GroupPermissionLevel.Member
					};

					_googleUserImporter.GetSystemGroupHandler(statistics).ImportGroup(group);
				}
			}
		}

		/// <summary>
		/// The item that triggers a flush is added after the flush, so it becomes the first item of
		/// the next batch.
		/// </summary>
		public void CheckImport(string id, long messageSize, IUserStatistics statistics, MessageType messageType, Dictionary<string, object> keyValues = null)
		{
			lock (SyncRoot)
			{
				CheckException();

				switch (messageType)
				{
					case MessageType.Mail:
						{
							// Must process the exports when the aggregate size is greater than 1Meg or 100 items.
							mLogger.Debug("CheckImport for Gmail: " + _mailBatchSize + " new file size: " + messageSize);
							// Example: with 900,000 bytes buffered and a 200,000-byte message
							// arriving, 1,100,000 > 1,048,576, so the buffered ids are flushed and
							// the new message starts a fresh batch of 200,000. One hundred
							// buffered ids also trigger a flush, whatever their size.
							if (_mailBatchSize + messageSize > 1048576 || ExportedMailIds.Count >= 100)
							{
								mLogger.Debug("CheckImport for Mail: " + ExportedMailIds.Count + " mailbatch: " + _mailBatchSize);
								// A copy is passed because the shared list is cleared right after,
								// while the background thread is still reading its ids.
								ProcessStoredIdsCallback(statistics, new List<string>(ExportedMailIds), messageType, _mailBatchSize);

								// Clear the exports
								ExportedMailIds.Clear();
								_mailBatchSize = 0;
							}

							// Add to the exports
							ExportedMailIds.Add(id);
							_mailBatchSize += messageSize;
							break;
						}

					case MessageType.Document:
						{
							var batchSize = 200;
							// Example: three default organizers on a team drive give 15 * (3 - 1)
							// = 30 documents per batch; with zero or one organizer the default of
							// 200 stays.
							if (User.ObjectType == UserType.TeamDrive && _configuration.TeamDriveDefaultOrganizers != null && _configuration.TeamDriveDefaultOrganizers.Count > 1)
							{
								batchSize = 15 * (_configuration.TeamDriveDefaultOrganizers.Count - 1);
							}

							mLogger.Debug("CheckImport for Gdocs. ExportedDocCount: " + ExportedDocumentIds.Count + " docFileSize: " + messageSize + " batchSize:" + batchSize);

							// While folders are being processed no early flush happens, so every
							// document id stays buffered until ProcessStoredIds.
							if (!ProcessFolders && ExportedDocumentIds.Count >= batchSize)
							{
								mLogger.Debug("CheckImport for Gdocs ProcessStoredIds for count: " + ExportedDocumentIds.Count);
								ProcessStoredIdsCallback(statistics, new List<string>(ExportedDocumentIds), messageType, 0);
								ExportedDocumentIds.Clear();
							}

							// Add to the list
							ExportedDocumentIds.Add(id);
							break;
						}

					// Chat and space ids only accumulate here; they are imported as one group by
					// ProcessStoredIds.
					case MessageType.ChatMessage:
						ExportedChatMessageIds.Add(id);
						break;

					case MessageType.GoogleSpace:
						ExportedGoogleSpaceIds.Add(id);
						break;
				}
			}
		}

		public void ProcessStoredIds(IUserStatistics statistics, MessageType messageType, Dictionary<string, object> keyValues = null)
		{
			lock (SyncRoot)
			{
				CheckException();

				// Waiting for the background batch first keeps it from running alongside this
				// final import on the same importers.
				JoinImportThread(statistics);

				switch (messageType)
				{
					case MessageType.Mail:
						mLogger.Debug("Processing gmail messages");

						// Mail left over from batching is imported on this thread; a failure is
						// reported through SetThreadException and checked before the buffer is
						// cleared.
						_mailImporter.ImportMessages(statistics, new(ExportedMailIds), new Action<Exception>(SetThreadException));

						// Clear the exports
						CheckException();
						ExportedMailIds.Clear();
						_mailBatchSize = 0;
						break;

					case MessageType.Document:
						ProcessStoredIds(ExportedDocumentIds, statistics);
						break;

					case MessageType.ChatMessage:
						mLogger.Debug("Processing {0} chat message(s)", ExportedChatMessageIds.Count);

						// A copy is passed because the buffer is cleared once the import returns.
						var chatIds = new List<string>(ExportedChatMessageIds);
						// Teams chats going to Google Spaces use the Spaces importer; every other
						// chat is turned into a conversation document.
						if (_configuration.IsTeamsToSpacesImport() && User.ObjectType == UserType.TeamChatMessages)
						{
							ImportMessages(statistics, keyValues, chatIds);
						}
						else
						{
							ProcessChatMessages(statistics, keyValues, chatIds, new Action<Exception>(SetThreadException));
						}

						CheckException();
						ExportedChatMessageIds.Clear();
						break;

					case MessageType.GoogleSpace:
						ProcessGoogleSpaces(statistics);
						break;
				}
			}
		}

		#region Private methods

		/// <summary>
		/// Process the stored ids in a background thread
		/// </summary>
		/// <param name="statistics">Current user statistics</param>
		private void ProcessStoredIdsCallback(IUserStatistics statistics, List<string> breachItems, MessageType messageType, long batchSize)
		{
			// Joining first means at most one background import thread exists, and CheckException
			// surfaces any failure from the thread that just finished before a new one starts.
			JoinImportThread(statistics);
			CheckException();

			ThreadStart mailCallThread = null;
			if (messageType == MessageType.Mail)
			{
				mailCallThread = delegate
				{
					// Mail imports run through the named semaphore with -1 and a condition that is
					// true only when the batch is larger than 10,485,760 bytes.
					SemaphoreLocker.LockAndExecute(
						"GMailImportMonitor.ProcessStoredIdsCallback",
						-1,
						delegate
						{
							_mailImporter.ImportMessages(statistics, breachItems, new Action<Exception>(SetThreadException));
						},
						delegate { return batchSize > 10485760;});
					
				};
			}
			else if (_documentImporter != null)
			{
				// Document batches take the same steps as the synchronous path: RunMigration, then
				// ImportDocuments on a copy of the ids.
				mailCallThread = delegate
				{
					_documentImporter.RunMigration(statistics);
					_documentImporter.ImportDocuments(
					new List<string>(breachItems),
					new Action<Exception>(SetThreadException),
					SourceStreamGetter,
					ProcessFolders,
					GetRefreshedFileHash);
				};
			}

			if (mailCallThread != null)
			{
				// The started thread is stored in _importThread so the next flush or
				// ProcessStoredIds can join it.
				_importThread = new Thread(mailCallThread)
				{
					Name = @"GmailNext "
				};
				_importThread.Start();
			}
		}
		#endregion

		public void ProcessCalendar(IUserStatistics statistics)
		{
			_googleUserImporter.ImportCalendars(statistics);
		}

		public void ProcessContacts(IUserStatistics statistics, bool systemAddressBook)
		{
			_googleUserImporter.ImportContacts(statistics, systemAddressBook);
		}

		public void ProcessTasks(IUserStatistics statistics)
		{
			_googleUserImporter.ImportTasks(statistics);
		}

		public void ProcessUserItems(IUserStatistics statistics)
		{
			// The first-login password is changed before the user's groups are imported.
			_googleUserImporter.ChangeFirstLoginPassword();
			_googleUserImporter.ImportGroups(statistics);
		}

		public void ProcessGroup(InternalSystemGroup group, IUserStatistics statistics)
		{
			ThrowIf.Argument.IsNull(group, nameof(group));
			ThrowIf.Argument.IsNull(statistics, nameof(statistics));

			// For Teams-to-Spaces chat users the group is handled as a space; for all others its
			// members are synced with the system group handler.
			if (_configuration.IsTeamsToSpacesImport() && this.User.ObjectType == UserType.TeamChatMessages)
			{
				if (this._googleSpacesImporter == null)
				{
					this._googleSpacesImporter = new TeamsSpaceImporter(_configuration, User, statistics, _office365DestinationImporter);
				}

				// With both modes on, the first group is initialized and each later one is
				// finalized. With neither mode on, nothing happens.
				if (_configuration.GoogleSpacesInitializeImportModeMigration && _configuration.GoogleSpacesFinalizeImportModeMigration)
				{
					if (_googleSpaceImportsInitialized)
					{
						// The cast through object compiles whatever the static type is, and it
						// throws InvalidCastException at run time if the group is not an
						// InternalO365Group.
						this._googleSpacesImporter.FinalizeSpaceImport((InternalO365Group)(object)group);
					}
					else
					{
						this._googleSpacesImporter.InitializeSpaceImport((InternalO365Group)(object)group);
						_googleSpaceImportsInitialized = true;
					}
				}
				else if (_configuration.GoogleSpacesInitializeImportModeMigration && !_configuration.GoogleSpacesFinalizeImportModeMigration)
				{
					this._googleSpacesImporter.InitializeSpaceImport((InternalO365Group)(object)group);
				}
				else if (!_configuration.GoogleSpacesInitializeImportModeMigration && _configuration.GoogleSpacesFinalizeImportModeMigration)
				{
					this._googleSpacesImporter.FinalizeSpaceImport((InternalO365Group)(object)group);
				}
			}
			else
			{
				_googleUserImporter.GetSystemGroupHandler(statistics).SyncGroupMembers(group);
			}
		}

		public void ProcessSites(IUserStatistics statistics)
		{
			mLogger.Warn("Google does not support sites/mailboxes");
		}

		public void ProcessNotes(IUserStatistics statistics)
		{
			// Nothing to do here...
		}

		public void ProcessDocument(string id, IUserStatistics statistics)
		{
			// A single document goes through the same synchronous path as a buffered batch.
			ProcessStoredIds(new List<string>() { id }, statistics);
		}

		/// <summary>
		/// Import the documents.
		/// </summary>
		///
		/// <param name="ids">
		/// List of MigrationDocs to process
		/// </param>
		/// <param name="statistics">
		/// Current user statistics
		/// </param>
		private void ProcessStoredIds(List<string> ids, IUserStatistics statistics)
		{
			if (_documentImporter != null)
			{
				mLogger.Debug($"documentImporter for {ids.Count} document");
				_documentImporter.RunMigration(statistics);
				_documentImporter.ImportDocuments(
					new List<string>(ids),
					new Action<Exception>(SetThreadException),
					SourceStreamGetter,
					ProcessFolders,
					GetRefreshedFileHash);

				CheckException();
				// Clearing the passed list is what empties ExportedDocumentIds when this is called
				// from ProcessStoredIds.
				ids.Clear();
			}
		}

		public void PostProcess(IUserStatistics statistics)
		{
			// Default organizers are removed from team drives only after all documents have been
			// imported, and only when the configuration asks for it.
			if (User.ObjectType == UserType.TeamDrive && _configuration.RemoveTeamDriveDefaultOrganizers)
			{
				_documentImporter.RemoveDefaultOrganizers();
			}
		}

		public void ProcessChatMessages(IUserStatistics statistics, Dictionary<string, object> channelDetail, List<string> chatIds, Action<Exception> threadExceptionCallback)
		{
			// All exceptions, including argument checks, are logged and swallowed, so a bad room
			// only costs that room's messages and the caller carries on.
			try
			{
				ThrowIf.Argument.IsNull(statistics, nameof(statistics));
				ThrowIf.Argument.IsEmpty(channelDetail, nameof(channelDetail));
				ThrowIf.Argument.IsNull(chatIds, nameof(chatIds));

				mLogger.Debug($"Processing Chats {chatIds.Count} message.");
				// An empty batch returns before any keys are read or documents are built.
				if (chatIds.Count == 0)
				{
					return;
				}

				string teamChatRoom = string.Empty;
				string teamChatRoomDisplay = string.Empty;
				InternalDocument chatConversationDocument;
				string chatTopic = string.Empty;
				string id = string.Empty;

				// Check for channel information
				if (channelDetail.TryGetValue("roomUnique", out object roomProperty))
				{
					teamChatRoom = Convert.ToString(roomProperty);
				}

				if (channelDetail.TryGetValue("roomName", out object roomDisplayName))
				{
					teamChatRoomDisplay = Convert.ToString(roomDisplayName);
				}

				if (channelDetail.TryGetValue("topic", out object topic))
				{
					chatTopic = Convert.ToString(topic);
				}

				if (channelDetail.TryGetValue("spaceId", out object channelId))
				{
					id = Convert.ToString(channelId);
				}

				// All four channel values must be present and non-empty; a missing one throws into
				// the catch below.
				ThrowIf.Argument.IsEmpty(teamChatRoom, "roomUnique");
				ThrowIf.Argument.IsEmpty(teamChatRoomDisplay, "roomName");
				ThrowIf.Argument.IsEmpty(chatTopic, "topic");
				ThrowIf.Argument.IsEmpty(id, "spaceId");

				MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, mLogger, teamChatRoom);

				var userResult = ItemExporterBase.GetItemResultExport(this._configuration, teamChatRoom, User.ImportName, MessageType.Document);
				chatConversationDocument = Office365ConversationBuilder.CreateConversationDocument(_configuration, User.ImportName, teamChatRoom, teamChatRoomDisplay, chatTopic, id, null);
				// The conversation file is built from the chat ids; when no bytes come back,
				// nothing is saved or imported for this room.
				byte[] conversationAttachment = Office365ConversationBuilder.CreateFile(_configuration, statistics, teamChatRoom, teamChatRoomDisplay, chatIds, User.ImportName);

				if (conversationAttachment != null)
				{
					chatConversationDocument.FileSize = conversationAttachment.Length;
					chatConversationDocument.FileBytes = conversationAttachment;

					// The document is saved before the Drive importer is given its Id, and the
					// result record is saved with it.
					chatConversationDocument.Save(true);
					userResult.Save(false, true);

					_office365DestinationImporter.ImportUserDocuments(statistics, chatConversationDocument.Id, new List<AclItem>(), true, true);
				}
			}
			catch (Exception exp)
			{
				mLogger.Error(exp, $"Failed to process the Teams room {exp.Message}");
			}
		}

		public void ProcessGoogleSpaces(IUserStatistics statistics)
		{
			// When rehydration is disabled the method returns early, so the buffered space ids are
			// left in place.
			if (!_configuration.GoogleImportRehydrateSpaces)
			{
				mLogger.Trace($"[GoogleExportEngine] GoogleImportRehydrateSpaces is disabled thus not processing import Google spaces.");

				return;
			}

			mLogger.Debug($"Processing Google Spaces {ExportedGoogleSpaceIds.Count} message(s).");

			// The Spaces importer is created lazily here, in ProcessGroup or in ImportMessages,
			// whichever runs first.
			if (_googleSpacesImporter == null)
			{
				this._googleSpacesImporter = new TeamsSpaceImporter(_configuration, User, statistics, _office365DestinationImporter);
			}

			this._googleSpacesImporter.ImportGoogleSpaces(ExportedGoogleSpaceIds);

			CheckException();
			ExportedGoogleSpaceIds.Clear();
		}

		public void PostExportComplete(IUserStatistics statistics)
		{
		}

		private void ImportMessages(IUserStatistics statistics, Dictionary<string, object> channelDetail, List<string> chatIds)
		{
			// Space messages are imported only in initialize mode; otherwise the chat ids are
			// dropped when the caller clears the buffer.
			if (!_configuration.GoogleSpacesInitializeImportModeMigration)
			{
				return;
			}

			if (_googleSpacesImporter == null)
			{
				this._googleSpacesImporter = new TeamsSpaceImporter(_configuration, User, statistics, _office365DestinationImporter);
			}

			if (channelDetail.ContainsKey("roomUnique") && channelDetail.ContainsKey("googleSpaceMappingComputed"))
			{
				var teamChatRoom = channelDetail["roomUnique"].ToString();
				var ignoreMissingMapping = channelDetail["googleSpaceMappingComputed"];
				var parsedIgnoreMissingMapping = false; 
				// bool.TryParse accepts "True" or "false" in any case; any other value skips the
				// room with a trace message.
				if (bool.TryParse(ignoreMissingMapping.ToString(), out parsedIgnoreMissingMapping))
				{
					this._googleSpacesImporter.ImportSpaceMessages(teamChatRoom, parsedIgnoreMissingMapping, chatIds);
				}
				else
				{
					mLogger.Trace($"[ProcessChatMessages] Skipping {teamChatRoom} export, can't parse 'googleSpaceMappingComputed' to boolean.");
				}
			}
			else
			{
				mLogger.Trace($"[ProcessChatMessages] Skipping export, expected 'roomUnique','googleSpaceMappingComputed' and were not found.");
			}
		}

		private void EnsureTeamDriveOrganizersAreVerifiedUsers()
		{
			try
			{
				// A null or empty organizer list needs no checking.
				if (_configuration.TeamDriveDefaultOrganizers == null || !CollectionHelpers.HasListElements(_configuration.TeamDriveDefaultOrganizers))
				{
					// Do Nothing
					return;
				}

				var adminservice = GoogleAdminServiceFactory.GetAdminService(this._configuration, _configuration.ImportDomain, _configuration.GMailAdminName, false);
				adminservice.LoadCachedGroups(User.ImportName, CancellationToken.None, out var vUserGroups);
				// Without group data for the user, no organizer is checked and the list stays as
				// configured.
				if (vUserGroups == null || !vUserGroups.Any())
				{
					mLogger.Warn($"[EnsureTeamDriveOrganizersAreVerifiedUsers] User {User.ImportName} does not belong to any group using defaults.");
					return;
				}

				// The loop runs over a copy because it removes entries from the configuration's
				// own list, which is shared with every later reader of the configuration.
				foreach (var defaultOrganizer in _configuration.TeamDriveDefaultOrganizers.ToList())
				{
					// An organizer whose address matches one of the user's cached groups (ignoring
					// case) is removed.
					if (vUserGroups.Any(organizer => string.Equals(organizer, defaultOrganizer, StringComparison.InvariantCultureIgnoreCase)))
					{
						if (_configuration.TeamDriveDefaultOrganizers.Remove(defaultOrganizer))
						{
							mLogger.Warn($"[EnsureTeamDriveOrganizersAreVerifiedUsers] Removing default organizer {defaultOrganizer} for {User.ImportName} as its user ID.");
						}
					}
					else
					{
						// Any other organizer is kept only if the admin service reports it as
						// existing.
						var vDefaultOrgState = adminservice.UserExists(defaultOrganizer);
						if (vDefaultOrgState != UserCheckState.Exists && _configuration.TeamDriveDefaultOrganizers.Remove(defaultOrganizer))
						{
							mLogger.Warn($"[EnsureTeamDriveOrganizersAreVerifiedUsers] Removing default organizer {defaultOrganizer} for {User.ImportName} as it does not exist.");
						}
					}
				}
			}
			catch (Exception vE)
			{
				// On failure the list keeps whatever removals were already made.
				mLogger.Error(vE, $"[EnsureTeamDriveOrganizersAreVerifiedUsers] Failed to ensure team drive organizers exist.");
			}
		}

		public bool HadDestinationItem(MessageType type, string id, DateTime? date, string sourceId = null)
		{
			// Always false, so no item is ever reported as already present at the destination.
			return false;
		}

		public string GetUserStableId(UserConfiguration user)
		{
			// A stable id is looked up only for users of Unknown object type; all other types get
			// null.
			if (user.ObjectType != UserType.Unknown)
			{
				return null;
			}

			// The address is built with the import domain, but the admin service is opened for the
			// GMail domain.
			var email = EmailAddressUtil.GetEmail(user.ImportName, _configuration.ImportDomain);
			try
			{
				mLogger.Debug("[GetUserStableId] getting UID for: {0}", email);
				var userId = GoogleAdminServiceFactory.GetAdminService(this._configuration, _configuration.GMailDomain, _configuration.GMailAdminName, false).GetUser(email)?.Id;
				mLogger.Debug("[GetUserStableId] got UID for: {0}: '{1}'", email, userId);
				return userId;
			}
			catch (Exception err)
			{
				mLogger.Warn(err, "[GetUserStableId] error getting Google UID for user: {0} - {1}", email, err.Message);
			}

			// Null is returned when the lookup fails; a user without an Id also gives null.
			return null;
		}

		/// <summary>
		/// Returns the static statistics dictionary from GoogleExtensions, not one kept per
		/// monitor.
		/// </summary>
		public IDictionary<string, long> GetApiStats() => GoogleExtensions.ApiStats;

		#region IDisposable

		private bool disposedValue;

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// disposedValue makes repeated Dispose calls harmless; importers that were never created
		/// are skipped by the null checks.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// Dispose of all to the importers to also dispose the service clients
					_mailImporter?.Dispose();
					_documentImporter?.Dispose();
					_office365DestinationImporter?.Dispose();
				}

				disposedValue = true;
			}
		}

		#endregion IDisposable

		/// <summary>
		/// The interface members forward to the MonitorBase state that the import methods read.
		/// </summary>
		UserConfiguration IImportMonitor.User { get => base.User; set => base.User = value; }

		DisposableStreamGetter IImportMonitor.SourceStreamGetter { get => base.SourceStreamGetter; set => base.SourceStreamGetter = value; }

		GetRefreshedSourceFileHash IImportMonitor.GetRefreshedFileHash { get => base.GetRefreshedFileHash; set => base.GetRefreshedFileHash = value; }

		bool IImportMonitor.ProcessFolders { get => base.ProcessFolders; set => base.ProcessFolders = value; }
	}
}

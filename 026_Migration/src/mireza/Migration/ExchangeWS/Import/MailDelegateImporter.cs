using System;
using System.Collections.Generic;

using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;

using NLog;

namespace mireza.Migration.ExchangeWS.Import
{
	///<summary>
	/// Used for importing the mailbox delegates
	///</summary>
	public class MailDelegateImporter
	{
		// Load configuration settings
		private readonly Configuration m_Settings;

		// Email address of the user to import data.
		private readonly string m_UserId;

		// Statistics record of the user
		private readonly UserStatistics m_Stats;

		private readonly IMigrationHistoryWorkerManager historyWorkerManager;

		//hold all the delegates from the database for this user
		private InternalMailDelegateSettings m_DelegateInfo;

		/// <summary>
		/// Constructor getting the configuration settings and the statistics record 
		/// for the user to process.
		/// </summary>
		/// <param name="configuration"></param>
		/// <param name="userId"></param>
		public MailDelegateImporter(Configuration configuration, string userId)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsEmpty(userId, nameof(userId));
			// Set global configuration
			m_Settings = configuration;
			m_UserId = userId;
			// Get the user statistics object
			m_Stats = StatisticsManager.GetUserStatistics(configuration, userId);
			// Get the history item manager
			historyWorkerManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
			m_DelegateInfo = new InternalMailDelegateSettings(configuration, userId);
		}
		private static readonly Logger s_Log = LogManager.GetLogger(typeof(MailDelegateImporter).FullName);

		///<summary>
		///Main point of execution for abstract.  The rest of the methods in this class are used to support this method.
		///</summary>
		public InternalMailDelegateSettings ProcessDelegates()
		{
			s_Log.Debug("ProcessDelegates()");
			InternalMailDelegateSettings idInfo = null;

			try
			{
				//get the entries from the database
				var db = DbAccessFactory.Create(m_Settings, typeof(InternalMailDelegateSettings), m_UserId);
				// Entries are keyed by the storage key plus the user id, so only this user's
				// delegate rows are read.
				var entries = db.GetEntries(BackendConstants.MailDelegatePropertyStorageKey + m_UserId, m_UserId);
				s_Log.Debug("Found {0} MailDelegate rows.", entries.Length);
				// Only the first row that loads and processes without error is used; the method
				// returns on that row's success.
				foreach (var entry in entries)
				{
					// Each row gets its own settings object, so a failed row is recorded from what
					// that row loaded.
					idInfo = new InternalMailDelegateSettings(m_Settings, m_UserId);
					if (idInfo.Load(entry.Id))
					{
						s_Log.Debug("Processing {0}", entry.Id);
						try
						{
							// Process the delegates to look up import and export addreses
							ProcessDelegateList(MailDelegates.SendAs, idInfo.SendAsDelegates);
							ProcessDelegateList(MailDelegates.SendOnBehalf, idInfo.SendOnBehalfDelegates);
							ProcessDelegateList(MailDelegates.FullAccess, idInfo.FullAccessDelegates);

							var mailboxIdentity = idInfo.MailboxIdentity;
							// The mailbox identity gets the same export domain replacement as the
							// delegate addresses, so both match the target domain.
							DomainReplacer.ReplaceDomainAddreses(ref mailboxIdentity, DomainReplacementType.Export, m_Settings);
							m_DelegateInfo.MailboxIdentity = mailboxIdentity;

							// The result is the accumulated m_DelegateInfo, not the row just
							// loaded, holding the mapped export addresses.
							return m_DelegateInfo;
						}
						catch (Exception ex)
						{
							var msg = ex.Message;
							if (ex.InnerException != null)
								msg += ": " + ex.InnerException.Message;

							s_Log.Warn(ex, "Exception processing mail delegates, skipping this delegate row: {0}.", msg);

							// A failed row marks all of its delegates with result 500 and then
							// moves on to the next row.
							RecordMailDelegateImportItemFailedResults(idInfo);
						}
					}
					else
						s_Log.Error("Failed to load settings for {0}", entry.Id);
				}
			}
			catch (Exception ex)
			{
				// A failure reading the database ends processing for the user; whatever
				// m_DelegateInfo holds so far is still returned.
				s_Log.Warn(ex, "Exception processing mail delegates, skipping this user. {0}", ex.Message);
			}

			// When no row succeeds, this holds the mailbox identity null or unset and only the
			// delegates added before any failure.
			return m_DelegateInfo;
		}

		// Record all the delegates as failued
		public void RecordMailDelegateImportItemFailedResults(InternalMailDelegateSettings delegates)
		{
			// Every delegate is recorded with result 500, whatever type it has.
			ThrowIf.Argument.IsNull(delegates, nameof(delegates));

			foreach (var user in delegates.SendAsDelegates)
			{
				RecordItemAlreadyProcessed(MailDelegates.SendAs, user);
			}

			foreach (var user in delegates.SendOnBehalfDelegates)
			{
				RecordItemAlreadyProcessed(MailDelegates.SendOnBehalf, user);
			}

			foreach (var user in delegates.FullAccessDelegates)
			{
				RecordItemAlreadyProcessed(MailDelegates.FullAccess, user);
			}
		}

		/// <summary>
		/// Stores the statistics for a permissions entry and item id
		/// </summary>
		/// <param name="delegateType"></param>
		/// <param name="delegateUser"></param>
		/// <param name="itemResult"></param>
		/// <param name="ex"></param>
		public void RecordMailDelegateImportItemResult(string delegateType, string delegateUser, int itemResult, Exception ex = null)
		{
			ThrowIf.Argument.IsEmpty(delegateType, nameof(delegateType));
			ThrowIf.Argument.IsEmpty(delegateUser, nameof(delegateUser));
			ThrowIf.Argument.IsNull(itemResult, nameof(itemResult));

			// get the export email from the dictionary so that we can add the domain if we need to, otherwise the delegate google migration item id's are not found in SaveHistoryResult
			var exportDelegateUser = m_DelegateUser[delegateType + "|" + delegateUser];

			//get the item id so all calls use the same string
			var itemId = MailDelegateHelper.BuildItemId(delegateType, exportDelegateUser);

			// create the stats record
			ItemResult.SaveOtherImportResult(m_Settings, m_Stats, itemId, m_UserId, "MailDelegate" + delegateType, ex, itemResult);

			// only successful imports are added to the history
			if (itemResult != 200) return;

			//add delegate item to the history worker database
			historyWorkerManager.SaveHistoryResult(
															m_Settings,
															m_UserId,
															itemId,
															string.Empty,
															default(MessageType),
															0L,
															200
														);

		}

		//try adding any failures where we start the processing to the database so that we have a record of it
		private void RecordItemAlreadyProcessed(string type, string user)
		{
			// The same id format is used as in RecordMailDelegateImportItemResult, so a later
			// result for the delegate lands on the same item.
			var tface = MailDelegateHelper.BuildItemId(type, user);
			ItemResult.SaveOtherImportResult(m_Settings, m_Stats, tface, m_UserId, "MailDelegate" + type, null, 500);
		}

		/// <summary>
		/// Maps "type|export address" to the stored address; it lives for the importer's lifetime
		/// and is shared across rows.
		/// </summary>
		private Dictionary<string, string> m_DelegateUser = new Dictionary<string, string>();

		/// <summary>
		/// Prepare the delegate addresses of one type for the import
		/// </summary>
		/// <param name="type"></param>
		/// <param name="delegates"></param>
		private void ProcessDelegateList(string type, List<string> delegates)
		{
			foreach (var user in delegates)
			{
				// The address is first mapped to the export domain and then passed through domain
				// replacement, giving the form used by the target.
				var exportAsUserAddress = AsUserEmailHelper.ImportExportAsEmailAddress(user, m_Settings.ExportDomain, false);
				DomainReplacer.ReplaceDomainAddreses(ref exportAsUserAddress, DomainReplacementType.Export, m_Settings);
				// Duplicates are checked per type after mapping, so two stored addresses that map
				// to the same target address are added once.
				var key = type + "|" + exportAsUserAddress;

				//don't add duplicates
				if (!m_DelegateUser.ContainsKey(key))
				{
					m_DelegateUser.Add(key, user);
				}
				else
				{
					s_Log.Debug("Duplicate f0und: {0}", key);
					continue;
				}

				// A type that matches none of the three constants is still put in the dictionary
				// but is not added to any list.
				if (type == MailDelegates.SendAs)
					m_DelegateInfo.SendAsDelegates.Add(exportAsUserAddress);
				else if (type == MailDelegates.SendOnBehalf)
					m_DelegateInfo.SendOnBehalfDelegates.Add(exportAsUserAddress);
				else if (type == MailDelegates.FullAccess)
					m_DelegateInfo.FullAccessDelegates.Add(exportAsUserAddress);
			}
		}
	}
}

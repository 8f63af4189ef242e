/*
 * Exports three kinds of per-user mailbox data read through an Exchange service object: the
 * signature stored in the user configuration, the out of office settings and the delegates. Each
 * public Migrate method checks its configuration flag and then calls a worker. The worker builds
 * an item id from a format string and the user's import name, skips any id that migration history
 * already holds, maps the Exchange data onto an Internal* object and saves it. Results go through
 * ItemResult with 200 for success and 500 for failure, so errors inside the workers are recorded
 * instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core;

/// <summary>
/// Migrates signatures, out of office settings and delegates of an Exchange mailbox
/// </summary>
internal sealed class ExchangeWsItemMigrator : ExchangeItemExporter
{
	/// <summary>
	/// The logger
	/// </summary>
	private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(StringTable.xp(1968584918));

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="configuration">The configuration</param>
	/// <param name="service">The Exchange service</param>
	/// <param name="user">The user</param>
	public ExchangeWsItemMigrator(Configuration configuration, mireza.Migration.ExchangeWS.ExchangeService service, UserConfiguration user)
		: base(configuration)
	{
		// _userId is taken from ImportName and goes into every item id and result record.
		exchangeService = service;
		_user = user;
		_userId = user.ImportName;
	}

	/// <summary>
	/// Migrate the signatures
	/// </summary>
	/// <param name="statistics">The user statistics</param>
	public void MigrateSignatures(UserStatistics statistics)
	{
		if (_configuration.ExchangeWsSignatures)
		{
			// With the file system as platform, signatures are skipped with a warning and no
			// result is recorded.
			if (_configuration.MigrationPlatform == MigrationPlatformExport.FileSystem)
			{
				_logger.Warn(StringTable.xp(1968584758));
				return;
			}

			ImportSignature(statistics, StringTable.xp(1968584715), StringTable.xp(1968584814));
		}
	}

	/// <summary>
	/// Migrate the out of office settings
	/// </summary>
	/// <param name="statistics">The user statistics</param>
	/// <param name="mailbox">The mailbox</param>
	public void MigrateOutOfOffice(UserStatistics statistics, string mailbox)
	{
		if (_configuration.ExchangeWsOutOfOffice)
		{
			ExportOutOfOffice(statistics, StringTable.xp(1968584774), mailbox, StringTable.xp(1968585659));
		}
	}

	/// <summary>
	/// Migrate the delegates
	/// </summary>
	/// <param name="statistics">The user statistics</param>
	/// <param name="mailbox">The mailbox</param>
	public void MigrateDelegates(UserStatistics statistics, string mailbox)
	{
		if (_configuration.ExchangeWsDelegates)
		{
			ExportDelegates(statistics, StringTable.xp(1968585631), mailbox, StringTable.xp(1968585713));
		}
	}

	/// <summary>
	/// Export the delegates of a mailbox
	/// </summary>
	/// <param name="statistics">The user statistics</param>
	/// <param name="idFormat">The format of the item id</param>
	/// <param name="mailbox">The mailbox</param>
	/// <param name="itemName">The item name</param>
	private void ExportDelegates(UserStatistics statistics, string idFormat, string mailbox, string itemName)
	{
		_logger.Debug(StringTable.xp(1968585705) + itemName + StringTable.xp(1968585690));

		try
		{
			// All responses are converted by ToList before anything is saved. A conversion error,
			// such as a response without a delegate user, therefore reaches the outer catch and no
			// delegate of this mailbox is exported.
			List<InternalDelegateUser> delegates = exchangeService.GetDelegates(mailbox, 0).DelegateUserResponses
				.ToArray()
				.Select(ToInternalDelegateUser)
				.ToList();

			if (delegates.Count == 0)
			{
				_logger.Debug(StringTable.xp(1968585674) + itemName + StringTable.xp(1968585533));
			}
			else
			{
				// The delegate's position fills the first format argument and the user id the
				// second. The index also advances for delegates skipped by history, so ids follow
				// list position: the third delegate gets index 2.
				int index = 0;

				foreach (InternalDelegateUser delegateUser in delegates)
				{
					string itemId = string.Format(idFormat, index++, _userId);
					_logger.Debug(StringTable.xp(1968585492) + itemId);

					if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, itemId))
					{
						_logger.Debug(StringTable.xp(1968680362) + itemId + StringTable.xp(1968680327));
						ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemId, _userId, MessageType.Other, true, true, StringTable.xp(1968680427));
						continue;
					}

					// A failed save is recorded for that delegate alone, and the loop goes on.
					try
					{
						delegateUser.Id = itemId;
						delegateUser.Save();
						_logger.Debug(StringTable.xp(1968585590) + itemName);
						ItemResult.SaveOtherExportResult(_configuration, statistics, itemId, _userId, itemName, null, 200);
					}
					catch (Exception ex)
					{
						_logger.Warn(ex, StringTable.xp(1968585552) + itemName + StringTable.xp(1968585394) + ex.Message);
						ItemResult.SaveOtherExportResult(_configuration, statistics, itemId, _userId, string.Format(StringTable.xp(1968585403), itemName, delegateUser), ex, 500);
					}
				}
			}
		}
		catch (Exception ex)
		{
			_logger.Warn(ex, StringTable.xp(1968585386) + itemName + StringTable.xp(1968585394) + ex.Message);
			// When the list cannot be read, one failure is recorded under an id that has a table
			// string in place of the index.
			ItemResult.SaveOtherExportResult(_configuration, statistics, string.Format(idFormat, StringTable.xp(1968585345), _userId), _userId, itemName, ex, 500);
		}
	}

	/// <summary>
	/// Export the out of office settings of a mailbox
	/// </summary>
	/// <param name="statistics">The user statistics</param>
	/// <param name="idFormat">The format of the item id</param>
	/// <param name="mailbox">The mailbox</param>
	/// <param name="itemName">The item name</param>
	private void ExportOutOfOffice(UserStatistics statistics, string idFormat, string mailbox, string itemName)
	{
		string itemId = string.Format(idFormat, _userId);
		_logger.Debug(StringTable.xp(1968585705) + itemName + StringTable.xp(1968585462) + itemId);

		// The history check runs before the try, so an exception from it reaches the caller rather
		// than becoming a 500 result.
		if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, itemId))
		{
			_logger.Debug(StringTable.xp(1968680362) + itemId + StringTable.xp(1968680327));
			ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemId, _userId, MessageType.Other, true, true, StringTable.xp(1968680427));
			return;
		}

		try
		{
			// A null part of the response, such as a missing InternalReply, throws, and the catch
			// records that as a failure.
			Independentsoft.Exchange.OutOfOfficeResponse response = exchangeService.GetOutOfOffice(mailbox, 0);

			var outOfOffice = new InternalOutOfOffice(_configuration);
			outOfOffice.Id = itemId;
			outOfOffice.UserId = _userId;
			// Messages are stripped of HTML, and null texts or languages become empty strings.
			// Start and end times are converted to UTC and formatted by ToString, which follows
			// the current culture.
			outOfOffice.InternalReply = StringUtil.StripHtmlAgility(response.OutOfOffice.InternalReply.Message ?? string.Empty);
			outOfOffice.InternalReplyLanguage = response.OutOfOffice.InternalReply.Language ?? string.Empty;
			outOfOffice.ExternalReply = StringUtil.StripHtmlAgility(response.OutOfOffice.ExternalReply.Message ?? string.Empty);
			outOfOffice.ExternalReplyLanguage = response.OutOfOffice.ExternalReply.Language ?? string.Empty;
			outOfOffice.StartTime = response.OutOfOffice.Duration.StartTime.ToUniversalTime().ToString();
			outOfOffice.EndTime = response.OutOfOffice.Duration.EndTime.ToUniversalTime().ToString();
			outOfOffice.Subject = StringTable.xp(1968585448);
			outOfOffice.State = response.OutOfOffice.State;
			outOfOffice.Audience = response.ExternalAudience;
			outOfOffice.Save();

			_logger.Debug(StringTable.xp(1968585590) + itemName);
			ItemResult.SaveOtherExportResult(_configuration, statistics, itemId, _userId, itemName, null, 200);
		}
		catch (Exception ex)
		{
			_logger.Warn(ex, StringTable.xp(1968585386) + itemName + StringTable.xp(1968585394) + ex.Message);
			ItemResult.SaveOtherExportResult(_configuration, statistics, itemId, _userId, itemName, ex, 500);
		}
	}

	/// <summary>
	/// Import the signature of the mailbox
	/// </summary>
	/// <param name="statistics">The user statistics</param>
	/// <param name="idFormat">The format of the item id</param>
	/// <param name="itemName">The item name</param>
	public void ImportSignature(UserStatistics statistics, string idFormat, string itemName)
	{
		string itemId = string.Format(idFormat, _userId);
		_logger.Debug(StringTable.xp(1968585705) + itemName + StringTable.xp(1968585462) + itemId);

		if (MigrationHistoryManager.HadHistoryResult(_configuration, _userId, itemId))
		{
			_logger.Debug(StringTable.xp(1968680362) + itemId + StringTable.xp(1968680327));
			ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemId, _userId, MessageType.Other, true, true, StringTable.xp(1968680427));
			return;
		}

		try
		{
			string plainSignature = null;
			string htmlSignature = null;
			bool autoAddSignature = false;

			// Without a user configuration or entries, both signatures stay null, so nothing is
			// saved and no result is recorded.
			Independentsoft.Exchange.UserConfiguration userConfiguration = exchangeService.GetUserConfiguration(0);

			if (userConfiguration != null && userConfiguration.Entries != null)
			{
				Independentsoft.Exchange.UserConfigurationDictionaryEntry[] entries = userConfiguration.Entries.ToArray();

				// Entries match on the first value of their key, and the first match wins. The Any
				// check keeps an empty key list from failing at index 0, and a missing or empty
				// entry yields an empty string.
				Independentsoft.Exchange.UserConfigurationDictionaryEntry entry = entries.FirstOrDefault(e => e.Key.Values.Any() && e.Key.Values[0] == StringTable.xp(1968584855));

				if (entry != null && entry.Value != null && entry.Value.Values != null && entry.Value.Values.Count > 0)
				{
					plainSignature = entry.Value.Values[0];
				}
				else
				{
					plainSignature = string.Empty;
				}

				entry = entries.FirstOrDefault(e => e.Key.Values.Any() && e.Key.Values[0] == StringTable.xp(1968584835));

				if (entry != null && entry.Value != null && entry.Value.Values != null && entry.Value.Values.Count > 0)
				{
					htmlSignature = entry.Value.Values[0];
				}
				else
				{
					htmlSignature = string.Empty;
				}

				entry = entries.FirstOrDefault(e => e.Key.Values.Any() && e.Key.Values[0] == StringTable.xp(1968584959));

				if (entry != null && entry.Value != null && entry.Value.Values != null && entry.Value.Values.Count > 0 && !string.IsNullOrEmpty(entry.Value.Values[0]))
				{
					// autoAddSignature stays false when no entry exists and when TryParse fails.
					bool.TryParse(entry.Value.Values[0], out autoAddSignature);
				}
			}

			// When both signatures are empty, nothing is saved and no result is recorded for this
			// id.
			if (!string.IsNullOrEmpty(htmlSignature) || !string.IsNullOrEmpty(plainSignature))
			{
				var signature = new InternalSignature(_configuration);
				signature.Id = itemId;
				signature.UserId = _userId;
				signature.Value = plainSignature;
				signature.HtmlSignature = htmlSignature;
				signature.AutoAddSignature = autoAddSignature.ToString();
				signature.Save();

				_logger.Debug(StringTable.xp(1968585590) + itemName);
				ItemResult.SaveOtherExportResult(_configuration, statistics, itemId, _userId, itemName, null, 200);
			}
		}
		catch (Exception ex)
		{
			_logger.Warn(ex, StringTable.xp(1968585386) + itemName + StringTable.xp(1968585394) + ex.Message);
			ItemResult.SaveOtherExportResult(_configuration, statistics, itemId, _userId, itemName, ex, 500);
		}
	}

	/// <summary>
	/// Convert a delegate response to an internal delegate user
	/// </summary>
	/// <param name="response">The delegate response</param>
	/// <returns>The internal delegate user</returns>
	private InternalDelegateUser ToInternalDelegateUser(Independentsoft.Exchange.DelegateUserResponse response)
	{
		// Copies the primary SMTP address, the private items flag, the meeting copy setting and
		// the per-folder permission levels. Id is left for ExportDelegates to set just before
		// saving.
		var delegateUser = new InternalDelegateUser(_configuration);
		delegateUser.Value = response.DelegateUser.UserId.PrimarySmtpAddress;
		delegateUser.UserId = _userId;
		delegateUser.ViewPrivateItems = response.DelegateUser.ViewPrivateItems;
		delegateUser.InboxFolderPermissionLevel = response.DelegateUser.InboxFolderPermissionLevel;
		delegateUser.CalendarFolderPermissionLevel = response.DelegateUser.CalendarFolderPermissionLevel;
		delegateUser.ContactsFolderPermissionLevel = response.DelegateUser.ContactsFolderPermissionLevel;
		delegateUser.JournalFolderPermissionLevel = response.DelegateUser.JournalFolderPermissionLevel;
		delegateUser.NotesFolderPermissionLevel = response.DelegateUser.NotesFolderPermissionLevel;
		delegateUser.ReceiveCopiesOfMeetingMessages = response.DelegateUser.ReceiveCopiesOfMeetingMessages;
		delegateUser.TasksFolderPermissionLevel = response.DelegateUser.TasksFolderPermissionLevel;
		return delegateUser;
	}
}

/*
 * Brings groups from the import domain into the export domain through one GoogleAdminService,
 * which is bound to ImportDomain and GMailAdminName. ImportGroup drives the work. It first calls
 * CheckGroupHistory, which looks up migration history and, when there is no entry and
 * CheckUsersExist is set, makes sure the group exists, creating it only if CreateUsers is set.
 * ImportGroup then reads the export group, adds missing aliases and members, and reports each one
 * as a BatchResult through ItemResultsHelper.ProcessResults. Results use 200 for something added
 * now, 201 for something already present and 500 for a GoogleApiException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Migration.Core;
using mireza.Migration.Google;
using Google;
using NLog;

internal sealed class GroupImporter
{
	private readonly Configuration config;
	private readonly UserStatistics statistics;
	private readonly string importName;
	private readonly UserConfiguration importUser;
	private readonly GoogleAdminService adminService;
	private Logger logger = LogManager.GetLogger(StringResolver.GetString(1459991244));

	public GroupImporter(Configuration config, UserStatistics statistics, UserConfiguration importUser)
	{
		this.config = config ?? throw new ArgumentNullException(StringResolver.GetString(1459955123));
		this.statistics = statistics ?? throw new ArgumentNullException(StringResolver.GetString(1459955108));
		this.importUser = importUser ?? throw new ArgumentNullException(StringResolver.GetString(1459955033));
		this.importName = this.importUser.ImportName;

		// A single admin service serves every call this importer makes, so both public methods
		// work against the same domain and admin account.
		this.adminService = new GoogleAdminService(this.config, this.config.ImportDomain, this.config.GMailAdminName, false);
	}

	/// <summary>
	///   Checks whether the group was already imported and, if not and configured to do so,
	///   ensures it exists in the export domain, creating it if missing and allowed.
	/// </summary>
	/// <param name="importGroup"> The group to import. </param>
	/// <returns>true if the group already has a history result.</returns>
	public bool CheckGroupHistory(InternalSystemGroup importGroup)
	{
		var groupId = GroupHelper.GetGroupId(importGroup.ImportId, this.config.ImportDomain);
		// The history key is derived only from ImportId and ImportDomain, so the same group maps
		// to the same history entry on every run.
		var historyUid = GroupHelper.GetGroupItemId(groupId);
		this.logger.Debug(StringResolver.GetString(1459955026) + groupId + StringResolver.GetString(1459955070));
		var result = MigrationHistoryManager.HadHistoryResult(this.config, this.importName, historyUid);
		// A history hit skips the admin service entirely: the group is recorded again as 201 and
		// counted as a group import success.
		if (result)
		{
			this.logger.Debug(StringResolver.GetString(1459955040) + groupId + StringResolver.GetString(1459954966));
			ItemResult.SaveGenericResult(
				this.statistics,
				new ItemResultImport(this.config, this.importName),
				historyUid,
				this.importName,
				MessageType.Group,
				StringResolver.GetString(1460003284),
				null,
				201);
			this.statistics.GroupImportSuccess += 1;
		}
		else
		{
			// With no history and CheckUsersExist off, nothing is checked or created and the
			// method still returns false.
			if (this.config.CheckUsersExist)
			{
				this.logger.Debug(StringResolver.GetString(1459954908));
				try
				{
					this.statistics.UpdateStatus(StringResolver.GetString(1459954825), MigrationState.Verifying);
					if (this.adminService.GroupExists(groupId))
					{
						this.logger.Debug(StringResolver.GetString(1459954861));
						ItemResultsHelper.ProcessResults(this.config, null, this.statistics, new[] { new BatchResult(historyUid, 201, StringResolver.GetString(1459954764), null, null) }, MessageType.Group, null, this.statistics.UserId, false, false);
					}
					else
					{
						// Creation depends on CreateUsers; when it is off, a missing group is a
						// hard error that aborts ImportGroup for this group.
						if (this.config.CreateUsers) 
						{
							this.adminService.CreateGroup(importGroup);
							this.logger.Debug(StringResolver.GetString(1459954755));
							// This blocks the calling thread for a full minute for each group
							// created here.
							System.Threading.Tasks.Task.Delay(TimeSpan.FromMinutes(1)).Wait(); // Replication delay
							ItemResultsHelper.ProcessResults(this.config, null, this.statistics, new[] { new BatchResult(historyUid, 200, StringResolver.GetString(1459999650), null, null) }, MessageType.Group, null, this.statistics.UserId, false, false);
						}
						else
						{
							this.logger.Warn(string.Format(StringResolver.GetString(1459954724), this.config.CreateUsers));
							throw new InvalidOperationException(StringResolver.GetString(1459954616));
						}
					}
				}
				catch (Exception ex)
				{
					this.logger.Error(ex, StringResolver.GetString(1459954556));
					throw;
				}
			}
		}

		// The return value reflects only the history lookup, not whether the group was found or
		// created in this call.
		return result;
	}

	/// <summary>
	///   Ensures a group's existence and correctness for import.
	/// 
	///   This method ensures a group's existence in the export domain,
	///   creating the group if needed and configured to do so.
	///   Then, missing aliases and members are added to the group in the export domain.
	/// </summary>
	/// <param name="importGroup"> The group to import. </param>
	public void ImportGroup(InternalSystemGroup importGroup)
	{
		try
		{
			// The null check sits inside the try, so it is also logged by the outer catch before
			// it propagates.
			if (importGroup == null) throw new ArgumentNullException(StringResolver.GetString(1459954530));
			this.logger.Debug(StringResolver.GetString(1459954455) + importGroup.Name);
			this.statistics.UpdateStatus(StringResolver.GetString(1459954492), MigrationState.Verifying);
			var groupMembers = new List<InternalSystemGroupMember>();
			// Here historyUid holds the group id itself, and every admin call below uses it as the
			// group key.
			var historyUid = GroupHelper.GetGroupId(importGroup.ImportId, this.config.ImportDomain);
			var groupItemId = GroupHelper.GetGroupItemId(historyUid);
			// Stop is polled before the history check and before each member. The BatchException
			// is logged by the outer catch and rethrown.
			if (Controller.Stop)
			{
				throw new BatchException(StringResolver.GetString(1459999795));
			}
			var groupExistsSuccessfully = this.CheckGroupHistory(importGroup);
			// This is true whenever the import group lists at least one member. With no members,
			// only aliases are handled and the method returns early.
			var hasBeenImportedBefore = importGroup.Members != null && importGroup.Members.Count > 0;
			// GetGroup must run after CheckGroupHistory so that a group created there is visible.
			// Reading it earlier would leave exportGroupExists false and skip the alias step.
			var exportGroup = this.adminService.GetGroup(historyUid);
			var exportGroupExists = exportGroup != null;
			// groupMembers is filled from the export domain only when the import group has
			// members. In every other case it stays empty, and each member is treated as new.
			if (groupExistsSuccessfully)
			{
				if (hasBeenImportedBefore)
				{
					this.logger.Debug(StringResolver.GetString(1459954471));
					// A history entry with no group in the export domain is treated as
					// inconsistent, so the import of this group stops with an error.
					if (!exportGroupExists)
					{
						this.logger.Warn(StringResolver.GetString(1459954410));
						throw new InvalidOperationException(StringResolver.GetString(1459954277));
					}
					groupMembers = this.adminService.GetGroupMembers(historyUid);
					this.logger.Debug(string.Format(StringResolver.GetString(1459954069), groupMembers.Count));
				}
			}
			else if (exportGroupExists)
			{
				this.logger.Debug(StringResolver.GetString(1459954098));
				if (hasBeenImportedBefore)
				{
					this.logger.Debug(StringResolver.GetString(1459954045));
					groupMembers = this.adminService.GetGroupMembers(historyUid);
					this.logger.Debug(string.Format(StringResolver.GetString(1459954069), groupMembers.Count));
				}
			}
			this.logger.Debug(string.Format(StringResolver.GetString(1459953949), this.config.GoogleNicknames));
			var hasAliases = importGroup.Aliases != null && importGroup.Aliases.Count > 0;
			// Aliases are added only when GoogleNicknames is on, the export group exists and the
			// import group lists at least one alias.
			var addAliases = this.config.GoogleNicknames && exportGroupExists && hasAliases;
			if (addAliases)
			{
				this.logger.Debug(StringResolver.GetString(1459953961));
				this.statistics.UpdateStatus(StringResolver.GetString(1459953871), MigrationState.Verifying);
				var aliasResults = new List<BatchResult>();
				foreach (var groupAlias in importGroup.Aliases)
				{
					this.logger.Debug(StringResolver.GetString(1459953902) + groupAlias + StringResolver.GetString(1459995094));
					var groupAliasId = GroupHelper.GetGroupAliasId(historyUid, groupAlias);
					try
					{
						// Aliases are matched case-insensitively under the current culture, so an
						// existing alias that differs only in case is reported as 201 and not
						// added again.
						if (exportGroup.Aliases != null &&
							exportGroup.Aliases.Any(e => string.Compare(e, groupAlias, StringComparison.CurrentCultureIgnoreCase) == 0))
						{
							this.logger.Debug(StringResolver.GetString(1459953809) + groupAlias + StringResolver.GetString(1459953844));
							aliasResults.Add(new BatchResult(groupAliasId, 201, StringResolver.GetString(1459954764), null, null));
						}
						else
						{
							this.logger.Debug(StringResolver.GetString(1459953756) + groupAlias + StringResolver.GetString(1459995094));
							this.adminService.AddGroupAlias(historyUid, groupAlias);
							this.logger.Debug(StringResolver.GetString(1459953729) + groupAlias + StringResolver.GetString(1459953783));
							aliasResults.Add(new BatchResult(groupAliasId, 200, StringResolver.GetString(1459999650), null, null));
						}
					}
					catch (GoogleApiException ex)
					{
						var message = string.Format(StringResolver.GetString(1459953683), groupAlias, ex.HttpStatusCode, ex.Error?.Message);
						this.logger.Warn(ex, message);
						aliasResults.Add(new BatchResult(groupAliasId, 500, StringResolver.GetString(1459953701), message, null));
					}
				}
				if (aliasResults.Count > 0)
				{
					// Alias results are reported as MessageType.Group with importName as the user
					// argument.
					ItemResultsHelper.ProcessResults(this.config, null, this.statistics, aliasResults.ToArray(), MessageType.Group, null, this.importName, false, false);
				}
			}

			// Without members there is nothing more to do, since member results are only produced
			// below.
			if (!hasBeenImportedBefore)
			{
				this.logger.Debug(StringResolver.GetString(1459953624));
				return;
			}

			this.logger.Debug(string.Format(StringResolver.GetString(1459953658), importGroup.Members.Count));
			this.statistics.UpdateStatus(StringResolver.GetString(1459953558), MigrationState.Verifying);
			var results = new List<BatchResult>();
			foreach (var member in importGroup.Members)
			{
				if (Controller.Stop)
				{
					throw new BatchException(StringResolver.GetString(1459999795));
				}
				var memberExportId = member.MemberId;
				// The member id is rewritten for the export domain before its item id is built,
				// because it is compared against members read from the export domain.
				DomainReplacer.ReplaceDomainAddreses(ref memberExportId, DomainReplacementType.Group, this.config, null);
				var memberHistoryId = GroupHelper.GetGroupMemberItemId(historyUid, memberExportId, member.MemberType, member.MemberStatus, false);
				// A member counts as already imported when some export member yields the same item
				// id from the group id, its member id, type and status.
				var alreadyImported = groupMembers.Any(
					gm =>
					GroupHelper.GetGroupMemberItemId(
					historyUid,
					gm.MemberId,
					gm.MemberType,
					gm.MemberStatus,
					false) == memberHistoryId);
				if (!alreadyImported)
				{
					try
					{
						this.logger.Debug(StringResolver.GetString(1459953585) + memberExportId + StringResolver.GetString(1459969714) + member?.MemberType + StringResolver.GetString(1459995094));
						// AddGroupMember receives the original member object. The replaced id is
						// used only for logging and for the item id.
						this.adminService.AddGroupMember(importGroup, member);
						this.logger.Debug(StringResolver.GetString(1459953493) + memberExportId + StringResolver.GetString(1459953783));
						results.Add(new BatchResult(memberHistoryId, 200, StringResolver.GetString(1459999650), null, null));
					}
					catch (GoogleApiException ex)
					{
						var message = string.Format(StringResolver.GetString(1459953472), memberExportId, ex.HttpStatusCode);
						this.logger.Warn(message);
						results.Add(new BatchResult(memberHistoryId, 500, StringResolver.GetString(1459953701), message, null));
					}
				}
				else
				{
					this.logger.Debug(StringResolver.GetString(1459953431) + memberExportId + StringResolver.GetString(1459969714) + member?.MemberType + StringResolver.GetString(1459953844));
					results.Add(new BatchResult(memberHistoryId, 201, StringResolver.GetString(1459954764), null, null));
				}
			}
			if (results.Count > 0)
			{
				// Member results are reported as MessageType.GroupMember in one batch after the
				// loop.
				ItemResultsHelper.ProcessResults(this.config, null, this.statistics, results.ToArray(), MessageType.GroupMember, null, this.importName, false, false);
			}
		}
		catch (Exception ex)
		{
			this.logger.Error(ex, StringResolver.GetString(1459953461));
			throw;
		}
	}
}

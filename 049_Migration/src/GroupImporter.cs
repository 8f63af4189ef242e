/*
 * Brings one source group into the Google target domain. It makes sure the group exists, adds any
 * missing aliases and members, and records the outcome of each item through the statistics object.
 * SyncGroupMembers is the entry point: it calls ImportGroup first, then reads the target group and
 * its current members so that only absent items are added. Item ids built by GroupHelper are the
 * key for migration-history lookups and for matching source members against target members. Each
 * item is reported as 200 when created, 201 when already present, or 500 when a Google API call
 * fails.
 */
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Google;

using NLog;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Handles the Update Command for a specific group.
/// </summary>
internal sealed class GoogleGroupImporter
{
    private readonly Configuration config;

    private readonly IUserStatistics statistics;

    /// <summary>
    /// Taken from the user configuration's ImportName. It is the batch key for history lookups and
    /// is passed as userId when alias and member results are reported.
    /// </summary>
    private readonly string importBatchId;

    private readonly UserConfiguration userConfiguration;

    /// <summary>
    /// Built once in the constructor and shared by every call on this instance.
    /// </summary>
    private readonly GoogleAdminService googleAdminService;

    private Logger logger = LogManager.GetLogger(nameof(GoogleGroupImporter));

    public GoogleGroupImporter(
        Configuration config,
        IUserStatistics statistics,
        UserConfiguration userConfiguration)
    {
        this.config = config ?? throw new ArgumentNullException(nameof(config));
        this.statistics = statistics ?? throw new ArgumentNullException(nameof(statistics));
        this.userConfiguration = userConfiguration ?? throw new ArgumentNullException(nameof(userConfiguration));

        this.importBatchId = userConfiguration.ImportName;

        // Bound to the configured import domain and admin account. The last argument is passed as
        // false.
        this.googleAdminService = GoogleAdminServiceFactory.GetAdminService(
            this.config,
            this.config.ImportDomain,
            this.config.GMailAdminName,
            false);
    }

    /// <summary>Prepares the group.</summary>
    /// <param name="group">The group.</param>
    /// <returns>bool.</returns>
    public bool ImportGroup(InternalSystemGroup group)
    {
        // Returns true only when migration history already holds a result for this group's item
        // id. A group found in Google or created during this call still returns false. When
        // CheckUsersExist is off and there is no history, nothing is checked or created, and false
        // is returned.
        var groupId = GroupHelper.GetGroupId(group.ImportId, this.config.ImportDomain);

        var groupItemId = GroupHelper.GetGroupItemId(groupId);

        this.logger.Debug("PrepareGroup {GroupId}", groupId);

        // Resolved through the DI provider on every call. It is keyed by batch id and group item
        // id.
        var hasGroupBackupResult = DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(
            this.config,
            this.importBatchId,
            groupItemId);

        if (hasGroupBackupResult)
        {
            this.logger.Debug("Group already imported / EXISTING, Skip GROUP {GroupId}", groupId);

            // Records a 201 OK result from history alone, without any call to Google. It also
            // counts the group as a success.
            ItemResult.SaveGenericResult(
                this.statistics,
                new ItemResultImport(this.config, this.importBatchId),
                groupItemId,
                this.importBatchId,
                MessageType.Group,
                MigrationConstants.BatchRequestOKMessage,
                null,
                201);

            this.statistics.GroupImportSuccess++;
        }
        else if (this.config.CheckUsersExist)
        {
            this.logger.Debug("Need to migrate!");

            try
            {
                this.statistics.UpdateStatus("Checking if group exists in target system", MigrationState.InProgress);

                // first ensure that the group exists

                if (this.googleAdminService.GroupExists(groupId))
                {
                    this.logger.Debug("Group already imported / Existing, Skip GROUP {GroupId}");

                    // Reports the group as already present (201). Unlike the member and alias
                    // results, this one is tagged with statistics.UserId.
                    ItemResultsHelper.ProcessResults(
                        this.config,
                        null,
                        this.statistics,
                        new[]
                        {
                                new BatchResult(groupItemId, 201, MigrationConstants.BatchRequestOKMessage)
                        },
                        MessageType.Group,
                        null,
                        this.statistics.UserId);
                }
                else if (this.config.CreateUsers)
                {
                    // The created group object is discarded. SyncGroupMembers fetches the group
                    // again afterwards.
                    _ = this.googleAdminService.CreateGroup(group);

                    this.logger.Debug("waiting before proceeding to adding members!");

                    // Blocks the calling thread for a full minute. Each newly created group
                    // therefore adds at least a minute before its aliases and members are
                    // processed.
                    Task.Delay(TimeSpan.FromMinutes(1)).Wait();

                    ItemResultsHelper.ProcessResults(
                        this.config,
                        null,
                        this.statistics,
                        new[]
                        {
                                new BatchResult(groupItemId, 200, MigrationConstants.BatchRequestCreatedMessage)
                        },
                        MessageType.Group,
                        null,
                        this.statistics.UserId);
                }
                else
                {
                    this.logger.Warn(
                            "Google Domains is Missing and CreateUsers Flag {CreateUsers}, Kill GROUP!",
                            this.config.CreateUsers);

                    // Reached only when the group is missing and CreateUsers is off. The catch
                    // below logs this and rethrows it, which aborts the whole sync for this group.
                    throw new InvalidOperationException(
                        $"Flag 'Match users in destination tenant' is enabled, but the group is missing, and flag 'Create Users if needed' is disabled");
                }
            }
            catch (Exception ex)
            {
                // Every exception from the existence check or the creation is logged and rethrown
                // unchanged, so it is never swallowed.
                this.logger.Error(ex, "Error: Google Domain Not Ready / Try again");

                throw;
            }
        }

        return hasGroupBackupResult;
    }

    /// <summary>
    /// Updates the user group
    /// </summary>
    /// <param name="group"></param>
    public void SyncGroupMembers(InternalSystemGroup group)
    {
        try
        {
            // Checked inside the try, so the argument exception also passes through the logging
            // catch at the end.
            if (group is null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            this.logger.Debug("Processing GROUP {GroupName}", group.Name);

            this.statistics.UpdateStatus("Importing Group Settings", MigrationState.InProgress);

            // Stays empty whenever the target members are not read. In that case every source
            // member counts as missing and is sent to AddGroupMember.
            List<InternalSystemGroupMember> targetGroupMembers = new List<InternalSystemGroupMember>();

            var groupId = GroupHelper.GetGroupId(group.ImportId, this.config.ImportDomain);

            var groupItemId = GroupHelper.GetGroupItemId(groupId);

            // Checked before any Google call, so a stop request made earlier prevents all work for
            // this group.
            if (Controller.Stop)
            {
                throw new GoogleImporterException(MigrationConstants.ImportStoppedByUserTitle);
            }

            // Check that group exist else create
            var exist = this.ImportGroup(group);

            // Group Ready to be populated.
            var hasMembers = group.Members != null && group.Members.Count > 0;

            // Fetched after ImportGroup, so a group created there is seen here. A null result
            // means the group is absent from the target.
            var targetGroup = this.googleAdminService.GetGroup(groupId);

            var targetGroupExists = targetGroup is not null;

            // History says the group was imported. Target members are loaded only if there are
            // source members to compare against them.
            if (exist)
            {
                if (hasMembers)
                {
                    // Get Group Members for NO Database Mode

                    this.logger.Debug("hasMembers");

                    if (targetGroupExists == false)
                    {
                        this.logger.Warn("GroupExists == false");

                        // History and Google disagree here. The group is treated as an error
                        // rather than recreated.
                        throw new InvalidOperationException(
                            "Target group does not exist.But Backup content: Skip Existing!");
                    }

                    targetGroupMembers = this.googleAdminService.GetGroupMembers(groupId);

                    this.logger.Debug("targetGroupMembers.Count:{GroupsCount}", targetGroupMembers.Count);
                }
            }
            else
            {
                // No history, but the group already exists in Google. Reading its members prevents
                // existing ones from being re-added.
                if (targetGroupExists)
                {
                    // Desync status by no database mode or database reset or manual delete in the Google Admin Panel
                    this.logger.Debug("GroupExists:true");

                    if (hasMembers)
                    {
                        this.logger.Debug("hasMembers");

                        targetGroupMembers = this.googleAdminService.GetGroupMembers(groupId);

                        this.logger.Debug("targetGroupMembers.Count:{GroupsCount}", targetGroupMembers.Count);
                    }
                }
            }

            this.logger.Debug("GoogleNicknames:{NicknamesEnabled}", this.config.GoogleNicknames);

            var hasAliases = group.Aliases != null && group.Aliases.Count > 0;

            // Aliases are handled only when nicknames are enabled, the target group exists and the
            // source group has aliases. Otherwise they are skipped silently.
            if (this.config.GoogleNicknames && targetGroupExists && hasAliases)
            {
                this.logger.Debug("GoogleNicknames && targetGroupExists && hasAliases");

                this.statistics.UpdateStatus(
                    "Importing Group Aliases",
                    MigrationState.InProgress);

                var results = new List<BatchResult>();

                foreach (var alias in group.Aliases)
                {
                    this.logger.Debug("alias:{Alias}", alias);

                    var aliasId = GroupHelper.GetGroupAliasId(groupId, alias);

                    try
                    {
                        if (targetGroup.Aliases != null && targetGroup.Aliases.Any(a => string.Compare(a, alias, StringComparison.CurrentCultureIgnoreCase) == 0))
                        {
                            this.logger.Debug("alias:{Alias} already exists", alias);

                            results.Add(new BatchResult(aliasId, 201, MigrationConstants.BatchRequestOKMessage));
                        }
                        else
                        {
                            this.logger.Debug("After.Trace.AddGroupAlias {Alias}", alias);

                            this.googleAdminService.AddGroupAlias(groupId, alias);

                            this.logger.Debug("AddGroupAlias done {Alias}", alias);

                            results.Add(new BatchResult(aliasId, 200, MigrationConstants.BatchRequestCreatedMessage));
                        }
                    }
                    catch (Google.GoogleApiException ex)
                    {
                        var message = $"Alias: {alias} , HttpStatusCode:{ex.HttpStatusCode} , Message: {ex.Error?.Message}";

                        this.logger.Warn(ex, message);

                        results.Add(
                            new BatchResult(aliasId, 500, MigrationConstants.BatchRequestErrorMessage, message));
                    }
                }

                // Any group that reaches the alias loop has at least one alias, so this count is
                // non-zero at that point.
                if (results.Count > 0)
                {
                    ItemResultsHelper.ProcessResults(
                        this.config,
                        null,
                        this.statistics,
                        results.ToArray(),
                        MessageType.Aliases,
                        userId: this.importBatchId);
                }
            }

            // Aliases are handled before this return, so a group without members still gets its
            // aliases.
            if (hasMembers == false)
            {
                this.logger.Debug("hasMembers == false SKIP");

                return;
            }

            this.logger.Debug("group.Members.Count:{GroupsCount}", group.Members.Count);

            this.statistics.UpdateStatus(
                "Importing Group Members",
                MigrationState.InProgress);

            var batchResults = new List<BatchResult>();

            foreach (var member in group.Members)
            {
                // Polled for each member. A stop throws before ProcessResults runs, so results
                // already gathered in this call are not recorded.
                if (Controller.Stop)
                {
                    throw new GoogleImporterException(MigrationConstants.ImportStoppedByUserTitle);
                }

                var memberId = member.MemberId;

                // Rewrites the id in place. The rewritten id is used for the item id and for
                // matching, while AddGroupMember receives the untouched member object.
                DomainReplacer.ReplaceDomainAddreses(ref memberId, DomainReplacementType.DefaultImportDomain, this.config); // Apply domain replacement

                // The item id includes member type and status. The same address with a different
                // type or status therefore counts as a different member.
                var memberItemId = GroupHelper.GetGroupMemberItemId(groupId, memberId, member.MemberType, member.MemberStatus);

                // Target members are matched by rebuilding their item ids without domain
                // replacement. This is a linear scan per source member, so the cost grows with the
                // source count times the target count.
                var memberExist = targetGroupMembers.Any(m => GroupHelper.GetGroupMemberItemId(groupId: groupId, memberId: m.MemberId, memberType: m.MemberType, memberStatus: m.MemberStatus) == memberItemId);

                if (memberExist == false)
                {
                    try
                    {
                        this.logger.Debug("Before.trace.Add memberId:{MemberId} {MemberType}", memberId, member?.MemberType);

                        this.googleAdminService.AddGroupMember(group, member);

                        this.logger.Debug("Member added : {MemberId}", memberId);

                        batchResults.Add(
                            new BatchResult(memberItemId, 200, MigrationConstants.BatchRequestCreatedMessage));
                    }
                    catch (Google.GoogleApiException ex)
                    {
                        // Unlike the alias case, only the HTTP status is kept, not the API error
                        // message.
                        var error = $"Member: {memberId}, HttpStatusCode:{ex.HttpStatusCode}";

                        this.logger.Warn(error);

                        batchResults.Add(
                            new BatchResult(memberItemId, 500, MigrationConstants.BatchRequestErrorMessage, error));
                    }
                }
                else
                {
                    this.logger.Debug("SkipMember memberId:{MemberId} {MemberType}", memberId, member?.MemberType);

                    // An existing member is reported as 201 without any call to Google.
                    batchResults.Add(
                        new BatchResult(memberItemId, 201, MigrationConstants.BatchRequestOKMessage));
                }
            }

            // A group that reaches this point has members, so every one of them produced exactly
            // one result.
            if (batchResults.Count > 0)
            {
                ItemResultsHelper.ProcessResults(
                    this.config,
                    null,
                    this.statistics,
                    batchResults.ToArray(),
                    MessageType.GroupMember,
                    userId: this.importBatchId);
            }
        }
        catch (Exception ex)
        {
            // Logs and rethrows, so the caller still sees the original exception.
            this.logger.Error(ex, " group.Name{Name}");

            throw;
        }
    }
}

using NLog;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Core.Groups
{
    /// <summary>
    /// Class where common methods from different export helpers is located. You could argue that Export should be 
    /// a BaseExporter to avoid duplication. But we leave it for time being.
    /// </summary>
    public abstract class BaseGroupExporterHelper : IGroupsExporterHelper
    {
        /// <summary>
        /// The logging module for purpose of reporting errors
        /// </summary>
        private Logger _logger = LogManager.GetLogger("Core.Groups.BaseGroupExporterHelper");

        /// <summary>
        /// An instance to access .ini file using some simple functions like query
        /// </summary>
        protected readonly Configuration _configuration;

        protected BaseGroupExporterHelper(Configuration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException("configuration");
        }

        /// <summary>
        /// Abstract method that should be implemented in deriving classes per convention-based programming. This
        /// method retrieves a single group from the source system.
        /// </summary>
        /// <param name="groupId">The SourceIdentifier that was exported in exported (.csv)</param>
        /// <returns></returns>
        public abstract InternalSystemGroup GetGroup(string groupId);

        /// <summary>
        /// Abstract method that should be implemented in deriving classes per convention-based programming. This
        /// method retrieves all groups from the source system.
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<InternalSystemGroup> GetGroups();

        /// <summary>
        /// Method responsible of taking a user and reporting onto Google Workspace Groups (according to specification
        /// given in .ini) and is also responsible for updating iterating on Group Members by invoking the 
        /// [SaveGroupMembers] method which is one-way sequential call.
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public void ProcessGroup(UserStatistics statistics, UserConfiguration user, IImportMonitor monitor)
        {
            try
            {
                statistics.UpdateStatus(Common.PROGRESS_GET_GROUP, MigrationState.InProgress);                
                // The group is looked up by the export name but renamed and addressed from the
                // import name, so both names must refer to the same group.
                var group = GetGroup(user.ExportName);
                if (group == null)
                {
                    _logger.Warn($"Unable to retrieve group: {user.ExportName}. Skipping.");
                    // A missing group is logged and then thrown, so the caller sees it as a
                    // failure rather than a silent skip.
                    throw new Exception($"Unable to retrieve group: {user.ExportName}. Skipping.");
                }                
                // Target name, display name and description are taken from the user row's import
                // name, given name and family name, overwriting what the source returned.
                group.ImportId = user.ImportName;
                group.Name = user.GivenName;
                group.Description = user.FamilyName;
                var sourceIdentifier = group.ImportId;
                var importIdentifier = GroupHelper.GetGroupId(group.ImportId, _configuration.ImportDomain);
                var domainAlias = _configuration.ImportDomain;
          
                var itemId = GroupHelper.GetGroupItemId(importIdentifier);

                _logger.Debug($"Saved group itemId: {itemId}");
                // History is keyed by the source identifier plus the item id, so changing either
                // the import name or the import domain makes an earlier run invisible here.
                if (MigrationHistoryManager.HadHistoryResult(_configuration, sourceIdentifier, itemId))
                {
                    // An already migrated group still counts as an export success and is reported
                    // with status 201, yet its members and aliases are still checked below.
                    ItemResult.SaveGenericResult(statistics, new ItemResultExport(_configuration, sourceIdentifier),
                        itemId, sourceIdentifier, MessageType.Group, Common.SUB_STATUS_ALREADY_MIGRATED, exportStatus: 201);
                    
                    statistics.GroupExportSuccess++;
                    _logger.Debug($"Already had Group, so won't export otherwise.");
                }
                else
                {
                    ItemResult.SaveGroupExportResult(_configuration, statistics, itemId, sourceIdentifier,
                        Common.SUB_STATUS_EXPORT_PENDING);
                    _logger.Debug($"Does not have Group, continue with import.");
                }
                

                //now foreach user member that is part of the google group, export again?
                List<InternalSystemGroupMember> members = new List<InternalSystemGroupMember>();
                foreach (var member in group.Members)
                {
                    _logger.Debug("Processing member.");
                    // A null member id becomes empty, so the item id falls back to member type and
                    // status instead of throwing.
                    var memberId = member.MemberId ?? string.Empty;
                   if (!String.IsNullOrEmpty(memberId))
                   {
                       DomainReplacer.ReplaceDomainAddreses(ref memberId, DomainReplacementType.User, _configuration, null);
                   }

                    var memberItemId = GroupHelper.GetGroupMemberItemId(importIdentifier, memberId, member.MemberType, member.MemberStatus);
                    // The stop check runs once per member, after the item id is built and before
                    // any result is saved, so a stop never leaves a half-recorded member.
                    if (Controller.Stop)
                    {
                        throw new Exception("Stop");
                    }

                    try
                    {
                        if (MigrationHistoryManager.HadHistoryResult(_configuration, sourceIdentifier, memberItemId))
                        {
                            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, memberItemId, sourceIdentifier, MessageType.GroupMember, true, true, Common.SUB_STATUS_ALREADY_MIGRATED);
                            _logger.Trace($"Already had GroupMember: {memberId}, so won't export again.");
                        }
                        else
                        {
                            ItemResult.SaveGroupMemberExportResult(_configuration, statistics, memberItemId, sourceIdentifier,
                                Common.SUB_STATUS_EXPORT_PENDING);
                            // Only members with no history go on to import; already migrated ones
                            // are dropped from the group.
                            members.Add(member);
                            _logger.Trace($"Does not have GroupMember: {memberId}, Force export now!");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Failed getting member of group.");
                        // A failure on one member is recorded with status 500, and that member is
                        // left out of the import list without aborting the group.
                        ItemResult.SaveGroupMemberExportResult(_configuration, statistics, memberItemId, sourceIdentifier,
                            Common.SUB_STATUS_EXPORT_PENDING, null, 500);
                    }
                }
                //reset group members (i.e., without already processed members)                
                group.Members = members;

                _logger.Debug($"Exporting Google Nicknames {_configuration.GoogleNicknames}");

                {
                    List<string> aliases = new List<string> { };
                    // With nicknames disabled, or no aliases, the list stays empty and the group
                    // is imported with no aliases at all.
                    if ((_configuration.GoogleNicknames) && (group.Aliases != null) && (group.Aliases.Count > 0))
                    {
                        _logger.Debug($"Google Nicknames import requested. (size {group.Aliases.Count})");

                        for (int i = 0; i < group.Aliases.Count; i++)
                        {
                            if (Controller.Stop)
                            {
                                throw new Exception("Stop");
                            }

                            var nickname = group.Aliases[i];

                            DomainReplacer.ReplaceDomainAddreses(ref nickname, DomainReplacementType.User, _configuration, null);
                            var nicknameItemId = GroupHelper.GetGroupAliasId(importIdentifier, nickname);

                            // Two source aliases can map to the same address after domain
                            // replacement; only the first is kept, and the duplicate is skipped
                            // before any result is saved for it.
                            if (aliases.Contains(nickname))
                            {
                                _logger.Warn($"Will not export duplicate alias {group.Aliases[i]} as {nickname}");
                                continue;
                            }
                            else if (MigrationHistoryManager.HadHistoryResult(_configuration, sourceIdentifier, nicknameItemId))
                            {
                                ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, nicknameItemId, sourceIdentifier, MessageType.Other, true, true, Common.SUB_STATUS_ALREADY_MIGRATED);
                                _logger.Debug($"Already had migration. Story story key: {nicknameItemId}, so won't export again.");
                            }
                            else
                            {
                                ItemResult.SaveOtherExportResult(_configuration, statistics, nicknameItemId, sourceIdentifier,
                                Common.SUB_STATUS_EXPORT_PENDING);
                                aliases.Add(nickname);
                                _logger.Debug($"Will create Google Nickname {nickname} in import phase later.");
                            }

                        }
                    }
                    // Aliases are replaced even when nicknames are off, so source aliases are
                    // never passed through unchanged.
                    group.Aliases = aliases;

                    monitor.ProcessGroup(group, statistics);
                }
            }
            catch (Exception ex)
            {
                // A stop also ends up here; the error is only logged for real failures, but the
                // exception is always rethrown.
                if (!Controller.Stop)
                {
                    _logger.Error(ex, "Failed Exporting.");
                }
                throw;
            }
        }
    }
}

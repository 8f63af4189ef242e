/*
 * Prepares one group for export and hands it to the import monitor. Subclasses supply the group
 * lookup. ProcessGroup fetches the group named by the user's export name and rewrites its identity
 * from the user record. It records a result for the group, each member and each alias in migration
 * history, then filters members and aliases down to those not recorded before. Controller.Stop is
 * checked per member and per alias and raised as CoreImportException. Any failure is rethrown.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core.Groups
{
    public abstract class BaseGroupExporterHelper : IGroupsExporterHelper
    {
        protected readonly Configuration _configuration;

        protected BaseGroupExporterHelper(Configuration configuration)
        {
            this._configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        #region IListExporterHelper Members

        public abstract InternalSystemGroup GetGroup(string groupId);

        public abstract IEnumerable<InternalSystemGroup> GetGroups();

        #endregion IListExporterHelper Members

        private readonly Logger Logger = LogManager.GetLogger("BaseGroupExporterHelper");

        public void ProcessGroup(UserStatistics statistics, UserConfiguration user, IImportMonitor monitor)
        {
            try
            {
                statistics.UpdateStatus("Processing", MigrationState.InProgress);

                var group = GetGroup(user.ExportName);

                if (group == null)
                {
                    Logger.Warn("Unable to get Group information for {0}", user.ExportName);
                    
                    var exceptionMsg = "Unable to get Group information for " + user.ExportName + ". Please check the Exported user";
                    throw new CoreExportException(exceptionMsg);
                }

                // The user record overrides the source data: ImportName becomes the import id,
                // GivenName the name and FamilyName the description.
                group.ImportId = user.ImportName;
                group.Name = user.GivenName;
                group.Description = user.FamilyName;

                // Item ids are built from this domain-normalised id, while history lookups below
                // are keyed on the raw ImportName.
                var targetlistId = GroupHelper.GetGroupId(group.ImportId, this._configuration.ImportDomain);

                var targetlistImportId = user.ImportName;

                
                var listMessageId = GroupHelper.GetGroupItemId(targetlistId);

                Logger.Debug("Processing MessageId {0}", listMessageId);

                // is this a REDO?
                // then check that only not-migrated messages are done again...
                if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, targetlistImportId, listMessageId))
                {
                    // On a repeat run the group is marked AlreadyMigrated with code 201 and
                    // counted as a success. Processing still continues, so members and aliases are
                    // checked and the group still reaches the monitor.
                    ItemResult.SaveGenericResult(statistics, new ItemResultExport(_configuration, targetlistImportId), listMessageId, targetlistImportId, MessageType.Group, MigrationProcessStatus.AlreadyMigrated, null, 201);
                    statistics.GroupExportSuccess++;

                    Logger.Debug("Group ({0}) was already Exported, and not forced to redoing" + Environment.NewLine + "Processing done.");
                }
                else
                {
                    // A first run records the group definition with code 200 before anything is
                    // sent to the monitor.
                    ItemResult.SaveGroupExportResult(_configuration, statistics, listMessageId, targetlistImportId, "Exporting List Definition ", null, 200);
                    Logger.Debug("Processing List Definition" + Environment.NewLine);
                }

                var validMembers = new List<InternalSystemGroupMember>();

                foreach (var groupMember in group.Members)
                {
                    Logger.Debug("Processing Group Member" + Environment.NewLine);

                    // A null member id becomes empty, which skips domain replacement and makes the
                    // item id come from member type and status.
                    var listMemberId = groupMember.MemberId ?? string.Empty;
                    if (!string.IsNullOrEmpty(listMemberId))
                    {
                        DomainReplacer.ReplaceDomainAddreses(ref listMemberId, DomainReplacementType.User, this._configuration, null);
                    }

                    var targetGroupMemberItemId = GroupHelper.GetGroupMemberItemId(targetlistId, listMemberId, groupMember.MemberType, groupMember.MemberStatus);

                    // The stop check sits outside the per-member try, so cancellation ends the
                    // whole group instead of being recorded as one member's failure.
                    if (Controller.Stop)
                    {
                        throw new CoreImportException(CoreExceptionMessages.CancelOperationException);
                    }

                    try
                    {
                        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, targetlistImportId, targetGroupMemberItemId))
                        {
                            // If there was a success (like a member added already), and we do are NOT UPDATING the value, save "AlreadyMigration"
                            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, targetGroupMemberItemId, targetlistImportId, MessageType.GroupMember);
                            Logger.Trace("Member: ({0}) already in list, and not forcing overwriting", listMemberId);
                        }
                        else
                        {
                            // Save the List Item "Created" Already
                            ItemResult.SaveGroupMemberExportResult(_configuration, statistics, targetGroupMemberItemId, targetlistImportId, "List Item Create", null, ItemResult.RESULT_SUCCESS);

                            // Only members with no earlier history result stay in the group, and
                            // their success is recorded before the monitor runs.
                            validMembers.Add(groupMember);
                            Logger.Trace("Created List Item({0}) for New collection...", listMemberId);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Still save with the same target ID,
                        Logger.Error(ex, "Exception saving List Item Exception");
                        // A failed history check or save is recorded with code 500 under the same
                        // item id, and that member is left out.
                        ItemResult.SaveGroupMemberExportResult(_configuration, statistics, targetGroupMemberItemId, targetlistImportId, "List Item Create", null, 500 );
                    }
                }
                // Members must be non-null for the loop above; the list is replaced so the monitor
                // sees only new members.
                group.Members = validMembers;

                Logger.Debug("We Include the Aliases, {0}", _configuration.GoogleNicknames);

                {
                    {
                        var aliases = new List<string>();
                        // Aliases are handled only when GoogleNicknames is on; otherwise the empty
                        // list replaces them.
                        if (this._configuration.GoogleNicknames && group.Aliases != null && group.Aliases.Count > 0)
                        {
                            Logger.Debug("Processing {0} Aliases...", group.Aliases.Count);

                            for (int x = 0; x < group.Aliases.Count; x++)
                            {
                                if (Controller.Stop)
                                {
                                    throw new CoreImportException(CoreExceptionMessages.CancelOperationException);
                                }

                                var aliasAddress = group.Aliases[x];
                                // Domain replacement can map two source aliases to one address;
                                // the duplicate check below skips the second one.
                                DomainReplacer.ReplaceDomainAddreses(ref aliasAddress, DomainReplacementType.User, this._configuration, null);

                                var targetAliasId = GroupHelper.GetGroupAliasId(targetlistId, aliasAddress);

                                if (aliases.Contains(aliasAddress))
                                {
                                    Logger.Warn("Already had this ({0}) mapped to ({1})", group.Aliases[x], aliasAddress);
                                    continue;
                                }

                                // Aliases with a history result are recorded as AlreadyMigrated
                                // and, like members, are kept from the monitor.
                                if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, targetlistImportId, targetAliasId))
                                {
                                    ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, targetAliasId, targetlistImportId, MessageType.Other);
                                    Logger.Debug("Alias item already exported. ({0}) on List({1})", targetAliasId, targetlistImportId);
                                    continue;
                                }

                                ItemResult.SaveOtherExportResult(_configuration, statistics, targetAliasId, targetlistImportId, "exporting List Alias", null, 200);
                                aliases.Add(aliasAddress);
                                Logger.Debug("Saved Alias info for {0}", aliasAddress);
                            }
                        }

                        group.Aliases = aliases;
                        // The monitor is called even on a repeat run, with whatever members and
                        // aliases survived the filtering.
                        monitor.ProcessGroup(group, statistics);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors raised while stopping are not logged, but every exception is rethrown.
                if (!Controller.Stop)
                {
                    Logger.Error(ex, "Errored ProcessingSecureList");
                }
                throw;
            }
        }
    }
}

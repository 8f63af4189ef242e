/*
 * Exports one Microsoft 365 group or team through Graph reader and writer services. ProcessGroup
 * stores the per-run statistics, user configuration and import monitor in fields, then runs
 * ProcessGroupInner. ProcessGroupInner resolves the group by its export address, records its id in
 * _teamId and checks admin membership. It then either records the group with its owners and
 * members for the import monitor, or stops early when documents or channel data are to be handled
 * instead. For Team exports GetTeamChannels fills the shared _channels map, and
 * ExportChannelMessages later walks that map, so it depends on ProcessGroup having run first. For
 * each channel it stores messages and replies as chat items and/or turns them into email items
 * threaded with In-Reply-To and References headers.
 */
using Chilkat;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Groups;
using Microsoft.Graph;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.ExchangeWS.O365Group
{
    public class O365GroupExporterHelper : BaseGroupExporterHelper, IO365GroupsExporterHelper
    {
        private readonly Logger _logger = LogManager.GetLogger("O365GroupExporterHelper");

        /// <summary>
        /// Both services are built once in the constructor from the same init arguments; the writer
        /// is only used when ProcessGroupInner checks admin membership of the group.
        /// </summary>
        private IGraphServiceReader _graphServiceReader;
        private IGraphServiceWriter _graphServiceWriter;

        /// <summary>
        /// Group id resolved in ProcessGroupInner and used as the team id for every channel
        /// message, reply and SharePoint list request; it stays Guid.Empty until that method gets
        /// past the group lookup.
        /// </summary>
        private Guid _teamId;
        /// <summary>
        /// Channel id to display name, filled by GetTeamChannels and read by ExportChannelMessages;
        /// Add throws on a repeated id, which GetTeamChannels catches and logs per channel, after
        /// that channel's entry has already gone into its local list.
        /// </summary>
        private Dictionary<string, string> _channels = new Dictionary<string, string>();
        /// <summary>
        /// These three fields are the per-run context assigned by ProcessGroup; most private
        /// methods below dereference them without their own null checks.
        /// </summary>
        private IImportMonitor _importMonitor;
        /// <summary>
        /// Set from the Graph SharePoint URL lookup in ProcessGroupInner and exposed through
        /// UnifiedGroupMicrosoftTeamUrl; it stays null if that method returns or throws before the
        /// lookup.
        /// </summary>
        private string _sharePointSiteUrl;
        private UserConfiguration _userConfiguration;
        private UserStatistics _userStatistics;

        public O365GroupExporterHelper(Configuration configuration)
            : base(configuration)
        {
            // The page size for Graph paging comes from the export-side configuration value.
            var arg = new GraphServiceInitArgs(true, configuration.MicrosoftGraphPageSizeExport);
            var serviceFactory = new GraphServiceFactory(configuration);
            _graphServiceReader = serviceFactory.CreateServiceReader(arg);
            _graphServiceWriter = serviceFactory.CreateServiceWriter(arg);
        }

        /// <summary>
        /// Team URL
        /// </summary>
        public string UnifiedGroupMicrosoftTeamUrl => _sharePointSiteUrl;

        /// <summary>
        /// Builds one email item from a channel message. The Graph message id is used both as the
        /// item id and as its Message-ID, so a later reply whose References list holds this id
        /// links back to it. The channel name supplies the category and the target folder; without
        /// a channel name the item goes to the inbox instead.
        /// </summary>
        public InternalMailMessage BuildChannelMessage(BuildChannelMessageArgs buildChannelMessageArg)
        {
            // Create a MIME object.
            var email = new InternalMailMessage(_configuration, buildChannelMessageArg.ImportUserId);
            email.Id = buildChannelMessageArg.Message.Id;
            email.Categories = new List<ColoredCategory> { new ColoredCategory { Name = buildChannelMessageArg.ChannelName } };
            email.Subject = buildChannelMessageArg.Subject;
            email.FromAddress = buildChannelMessageArg.FromEmailAddress;
            email.MessageId = buildChannelMessageArg.Message.Id;
            email.EmailDate = buildChannelMessageArg.Message.CreatedDateTime;
            // Any importance value not equal to the string "Normal", null included, marks the item
            // as flagged.
            email.IsFlagged = !"Normal".Equals(buildChannelMessageArg.Message.Importance);
            // The only To recipient is the sender address: joining a one-element array gives that
            // address unchanged, and Trim(',') removes any commas at its ends.
            email.AddMultipleTo(string.Join(",", new string[] { buildChannelMessageArg.FromEmailAddress }).Trim(','));
            email.SetTextBody(O365GroupHelper.BuildEmailChannelBody(buildChannelMessageArg.Message, _configuration, _userConfiguration), "text/html");
            if (!string.IsNullOrEmpty(buildChannelMessageArg.ChannelName))
            {
                email.FolderName = buildChannelMessageArg.ChannelName;
            }
            else
            {
                email.IsInbox = true;
            }
            // Threading headers come from the References list. For example, ["R", "A"] gives
            // In-Reply-To "R" and References "R A"; an empty or null list adds no headers, as for
            // a root message.
            if (buildChannelMessageArg.References != null && buildChannelMessageArg.References.Count > 0)
            {
                email.AddHeaderField("In-Reply-To", buildChannelMessageArg.References.First());
                email.AddHeaderField2("References", string.Join(" ", buildChannelMessageArg.References).Trim());
            }

            return email;
        }

        /// <summary>
        /// Process
        /// </summary>
        public void ExportChannelMessages()
        {
            // Each channel runs in its own try block, so an exception in one channel is logged as
            // a warning and the loop moves on to the next one.
            foreach (var kvp in _channels)
            {
                var channelId = kvp.Key;
                var channelDisplayName = kvp.Value;

                try
                {
                    if (!string.IsNullOrEmpty(channelId) && !string.IsNullOrEmpty(channelDisplayName))
                    {
                        // Null in the third argument fetches the channel's top-level messages; the
                        // same call with a message id in that slot is used below to fetch the
                        // replies.
                        var messages = _graphServiceReader.GetChannelMessages(_teamId, channelId, null);

                        if (messages == null)
                        {
                            _logger.Debug("Messages object was null!");
                            continue;
                        }

                        // Only a warning: processing carries on whatever the RecordDocumentIds
                        // setting is.
                        if (!_configuration.RecordDocumentIds)
                        {
                            _logger.Warn("If sending to Azure Queue or SharePoint was your intention, both settings RecordDocumentIds and StoreChannelMessagesToSharePoint must be enabled.");
                        }

                        // In the SharePoint path, dicMeta carries the channel id and name and, on
                        // the two SharePoint PST platforms, the id and name of a matching
                        // SharePoint list.
                        if (ShouldImportToSharePoint())
                        {
                            var dicMeta = new Dictionary<string, object> { { "ChannelId", channelId }, { "ChannelName", channelDisplayName } };

                            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.SharePointPST
                                || _configuration.MigrationPlatformImport == MigrationPlatformImport.SharePointPSTTransfer)
                            {
                                var sharePointListResults = _graphServiceReader.GetO365GroupSharePointLists(_teamId);

                                if (sharePointListResults != null && sharePointListResults.Count > 0)
                                {
                                    // Picks the first list whose creator display name matches
                                    // "SharePoint App" case-insensitively; with no match, the
                                    // metadata simply lacks the ListId and ListName keys.
                                    var firstResult = sharePointListResults.FirstOrDefault(list => list.CreatedBy != null && list.CreatedBy.User != null && "SharePoint App".Equals(list.CreatedBy.User.DisplayName, StringComparison.OrdinalIgnoreCase));
                                    if (firstResult != null)
                                    {
                                        dicMeta.Add("ListId", firstResult.Id);
                                        dicMeta.Add("ListName", firstResult.DisplayName);
                                    }
                                }
                            }

                            // StoreMessages runs first so that the per-message CheckImport calls
                            // for this channel have happened before the monitor is asked to
                            // process stored ids with this channel's metadata.
                            StoreMessages(messages, _teamId, channelId);
                            _importMonitor?.ProcessStoredIds(_userStatistics, MessageType.ChatMessage, dicMeta);
                        }

                        // Not an else branch: for Team, UnifiedGroup or Conversation objects with
                        // ExportChannelMessageType Both, a channel goes down both the chat-store
                        // path and the email path.
                        if (ShouldExportAsEmail())
                        {
                            ExportChannelMessagesAsEmail(messages, _teamId, channelDisplayName, channelId);
                        }
                    }
                    else
                    {
                        _logger.Debug("channelId or channeldisplayName was null or empty!");
                    }
                }
                catch (Exception e)
                {
                    _logger.Warn(e, $"Channel got exception: {channelId}, {channelDisplayName}");
                }
            }
        }

        public override InternalSystemGroup GetGroup(string groupName)
        {
            try
            {
                // Errors are logged with the group name and rethrown with throw, which keeps the
                // original stack trace for the caller.
                return _graphServiceReader.GetInternalGroupByName(groupName);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error in O365GroupExporterHelper.GetGroup for groupName [{groupName}] {Environment.NewLine}");
                throw;
            }
        }

        public override IEnumerable<InternalSystemGroup> GetGroups()
        {
            try
            {
                // Same pattern as GetGroup: log, then rethrow unchanged.
                return _graphServiceReader.GetGroups();
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Error in O365GroupExporterHelper.GetGroups {Environment.NewLine}");
                throw;
            }
        }

        public void ProcessGroup(UserStatistics userStatistics, UserConfiguration userConfiguration, IImportMonitor importMonitor)
        {
            // Arguments are checked in the order they are assigned, so a null later argument
            // throws ArgumentNullException after earlier fields already hold the new values, and
            // ProcessGroupInner does not run.
            _importMonitor = importMonitor ?? throw new ArgumentNullException("importMonitor");
            _userConfiguration = userConfiguration ?? throw new ArgumentNullException("userConfiguration");
            _userStatistics = userStatistics ?? throw new ArgumentNullException("userStatistics");

            ProcessGroupInner();
        }

        public void TestConnectionGetGroupDetails(string groupName)
        {
            // The result is discarded; the call matters only for whether it throws.
            _graphServiceReader.GetInternalGroupByName(groupName);
        }

        /// <summary>
        /// The result record is created up front but saved, and ChatMessageExportSuccess
        /// incremented, only when ExportChatMessage returns true. CheckImport is called either way,
        /// with size 0. An exception is logged and rethrown, which ends StoreMessages for the rest
        /// of the channel and reaches the per-channel catch in ExportChannelMessages.
        /// </summary>
        private void EndChatMessagesExportToPST(InternalChatMessage chatMessage)
        {
            try
            {
                //Save the item to the export tracking log (ItemResults)
                ItemResultExport itemResult = ItemExporterBase.GetItemResultExport(_configuration, chatMessage.Id, _userConfiguration.ImportName, MessageType.ChatMessage);
                itemResult.Details = string.Empty;

                MessageExporter messageHelper = new MessageExporter(_configuration, _userConfiguration, chatMessage.Id, MessageType.ChatMessage);
                if (messageHelper.ExportChatMessage(chatMessage, _userStatistics))
                {
                    itemResult.Save();
                    _userStatistics.ChatMessageExportSuccess++;
                }

                if (_importMonitor != null)
                {
                    _importMonitor.CheckImport(chatMessage.Id, 0, _userStatistics, MessageType.ChatMessage);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error in EndChatMessagesExportToPST");
                throw;
            }
        }

        /// <summary>
        /// Converts one message to an email and exports it unless MessageExporter reports it as
        /// already processed. A failed ExportEmail or Save returns false with nothing saved or
        /// counted. An already-processed item keeps ret true, so it is saved with code 201, counted
        /// as a success and passed to CheckImport like a new export.
        /// </summary>
        private bool Export(string subject, ChannelMessage.Message arg, List<string> toEmailAddress, string fromEmailAddress, ref List<string> references, string channelName)
        {
            bool ret = true;
            // The record defaults to code 200 and stores the subject as its details; the
            // already-processed branch below overrides the code and reason.
            var result = new ItemResultExport(_configuration, _userConfiguration.ImportName)
            {
                Id = arg.Id,
                Code = 200,
                Reason = string.Empty,
                DetailedType = MessageType.Email.ToString(),
                Details = subject
            };

            var buildChannelMessageArg = new BuildChannelMessageArgs
            {
                ToEmailAddress = toEmailAddress,
                FromEmailAddress = fromEmailAddress,
                Subject = subject,
                ChannelName = channelName,
                Message = arg,
                ImportUserId = _userConfiguration.ImportName,
                References = references
            };

            var email = BuildChannelMessage(buildChannelMessageArg);

            MessageExporter messageHelper = new MessageExporter(_configuration, _userConfiguration, arg.Id, MessageType.Email);

            if (!messageHelper.ItemHasBeenProcessed(_userConfiguration.ImportName))
            {
                if (messageHelper.ExportEmail(email, _userStatistics))
                {
                    if (!messageHelper.Save(_userStatistics, true))
                    {
                        ret = false;
                    }
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                result.Code = 201;
                result.Reason = $"Item has previously been exported.";
            }

            if (ret)
            {
                result.Save();
                _userStatistics.EmailExportSuccess++;

                if (_importMonitor != null)
                {
                    _importMonitor.CheckImport(arg.Id, messageHelper.OriginalSize, _userStatistics, MessageType.Email);
                }
            }

            // The MessageId is appended on success and failure alike, so later messages built with
            // this list still reference this one.
            references.Add(email.MessageId);
            return ret;
        }

        /// <summary>
        /// Stores each top-level message and its replies as internal chat items through
        /// EndChatMessagesExportToPST. Only top-level messages are checked against the date range;
        /// the replies of a kept message are fetched and stored without a date check of their own.
        /// </summary>
        private void StoreMessages(List<ChannelMessage.Message> messages, Guid groupId, string channelId)
        {
            foreach (var item in messages)
            {
                // Both bounds are inclusive: a message created exactly at ChatMessagesFromDate or
                // ChatMessagesToDate is kept.
                if (item.CreatedDateTime < _configuration.ChatMessagesFromDate || item.CreatedDateTime > _configuration.ChatMessagesToDate)
                {
                    _logger.Warn($"Message [{item.Id}] will not be exported as Email {(item.Subject == null ? " and has no subject" : $" with subject [{item.Subject}]")}, because it [{item.CreatedDateTime}] is not within the selected Email From/To date range.");
                    continue;
                }

                //convert this message to internal Chat message
                var mainMessage = BuildInternalChatMessage(item, channelId, conversationId: null);
                EndChatMessagesExportToPST(mainMessage);

                //Discussion replies export + details of exported discussion threads
                var repliesMessages = _graphServiceReader.GetChannelMessages(groupId, channelId, item.Id);

                if (repliesMessages != null)
                {
                    foreach (var replyMsg in repliesMessages)
                    {
                        var replyMessage = BuildInternalChatMessage(replyMsg, channelId, conversationId: mainMessage.ConversationId);
                        EndChatMessagesExportToPST(replyMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Exports each top-level message and, when that succeeds, its replies as emails. Each
        /// message has its own try block, so a failed thread is logged and skipped. Once all
        /// messages are done, the monitor processes stored Email ids with no metadata.
        /// </summary>
        private void ExportChannelMessagesAsEmail(List<ChannelMessage.Message> messages, Guid groupId, string channelDisplayName, string channelId)
        {
            if (messages == null)
            {
                throw new ArgumentNullException("messages");
            }

            foreach (ChannelMessage.Message item in messages)
            {
                try
                {
                    List<string> toEmailAddress = new List<string>();

                    var fromEmailAddress = _userConfiguration.ImportName + "@" + _configuration.ImportDomain;

                    var selfEmailAddress = GetChatMessageFromUserEmail(item);
                    // An empty subject is replaced by "(No Subject)" plus the creation time.
                    // Because the format uses hh, a message created at 14:05:09 gets the time part
                    // "02-05-09". The channel name is always prefixed, as in "[General] Weekly
                    // sync".
                    var subject = $"[{channelDisplayName}] " + (string.IsNullOrEmpty(item.Subject) ? string.Format("(No Subject) {0:yyyy-MM-dd_hh-mm-ss}", item.CreatedDateTime) : item.Subject);
                    var references = new List<string> { fromEmailAddress, selfEmailAddress };

                    // Export appends the root email's MessageId to toEmailAddress, which then goes
                    // into the reply export as the chain of references for every reply in this
                    // thread.
                    if (Export(subject, item, references, selfEmailAddress, ref toEmailAddress, channelDisplayName))
                    {
                        // Replies are exported only after a successful root export, and all of
                        // them share the root subject with "RE: " in front.
                        ExportChannelMessageRepliesAsEmail(references, $"RE: {subject}", groupId, item.Id, channelDisplayName, ref toEmailAddress, channelId);
                    }
                }
                catch (Exception e)
                {
                    _logger.Warn(e, $"Message failed, moving over. {e.Message}");
                }
            }

            if (_importMonitor != null)
            {
                _importMonitor.ProcessStoredIds(_userStatistics, MessageType.Email, null);
            }
        }

        /// <summary>
        /// Teams owner is part of group owner
        /// </summary>
        private List<InternalSystemGroupMember> GetOwnersAndMembers(Guid groupId)
        {
            // INFO: More details about Teams Rules and documentation https://docs.microsoft.com/en-us/graph/teams-concept-overview#team-app-authorization-rsc-permissions

            var allOwners = new List<InternalSystemGroupMember>();

            // On SharePointPST, members and owners come from separate calls, and members whose
            // MemberId also appears among the owners are dropped before the owners are added. For
            // example, members {a, b, c} and owners {a} give the list b, c, a, with a appearing
            // once as an owner. Other platforms use a single combined owner/member call.
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.SharePointPST)
            {
                var groupsOwners = _graphServiceReader.GetGroupsOwners(groupId);
                var groupsMembers = _graphServiceReader.GetGroupMembers(groupId);

                if (groupsMembers != null)
                {
                    // The owner list is a subset of the member list
                    // A given member may be an owner, and the below line
                    // will eliminate doubles and keep only the owner
                    groupsMembers = groupsMembers.Where(m => groupsOwners == null || !groupsOwners.Any(o => o.MemberId == m.MemberId)).ToList();
                    allOwners.AddRange(groupsMembers);
                }
                else
                {
                    _logger.Debug($"Group [${groupId}] no member returned!");
                }

                if (groupsOwners != null)
                {
                    allOwners.AddRange(groupsOwners);
                }
                else
                {
                    _logger.Debug($"Group [{groupId}] no Owner returned!");
                }
            }
            else
            {
                var groupOwners = _graphServiceReader.GetGroupOwnerMembers(groupId);
                if (groupOwners != null)
                {
                    allOwners.AddRange(groupOwners);
                }
                else
                {
                    _logger.Debug($"Group [{groupId}] no Owner returned!");
                }
            }

            // For each entry, the address is domain-replaced and written back, the role is
            // normalised, an item id is built, and a result is recorded in migration history or as
            // a fresh export.
            for (int i = 0; i < allOwners.Count; i++)
            {
                var member = allOwners[i];
                var memberEmail = member.MemberId;

                {
                    DomainReplacer.ReplaceDomainAddreses(ref memberEmail, DomainReplacementType.None, _configuration);
                }

                member.MemberId = memberEmail;

                // Graph returns role type like "MEMBER" and "Owner" need to change to
                // Display name in parenthesis structure "Group name (MEMBER)" and "Group name (OWNER)"
                //
                // graph sends member types in different cases "OWNER", "owner" making it hard to compare on the
                // client side

                if (_configuration.MigrationPlatformImport != MigrationPlatformImport.PSTPipeline)
                {
                    // ToLower is used for backward comparability with old exports
                    if ("OWNER".Equals(member.MemberType))
                    {
                        // The ToUpper below then applies to every entry, so outside PSTPipeline
                        // "owner" becomes "OWNER" and "Member" becomes "MEMBER"; on PSTPipeline
                        // types keep the case Graph returned.
                        member.MemberType = "owner";
                    }

                    // Teams export fail because will convert to upper case the "owner" role
                    // Force ToUpper will cause failure in import for dynamics mappings file
                    // for backward compatibility adding this config in other migration is accepted
                    member.MemberType = member.MemberType.ToUpper();
                }

                // The id combines the group id, the replaced address, the normalised type and the
                // status, so changing the normalisation above changes the ids and breaks matching
                // against earlier history records.
                var itemResultId = GroupHelper.GetGroupMemberItemId(groupId.ToString(), memberEmail, member.MemberType, member.MemberStatus);

                // Checked for every member; the exception ends the whole group export, and
                // ProcessGroupInner skips its error log when Controller.Stop is set.
                if (Controller.Stop)
                {
                    throw new Exception("Controller stopped!");
                }

                try
                {
                    // A history hit records the member as already migrated; otherwise the member
                    // is recorded as Done with code 200. Any exception is recorded with code 500,
                    // and the loop continues with the next member.
                    if (MigrationHistoryManager.HadHistoryResult(_configuration, _userConfiguration.ImportName, itemResultId))
                    {
                        ItemResult.SaveAlreadyMigratedResult(_configuration, _userStatistics, itemResultId, _userConfiguration.ImportName, MessageType.GroupMember, true, true, "Already in history");
                        _logger.Trace($"Group Member [{memberEmail}] skipped export, for group {groupId} was previously migrated.");
                    }
                    else
                    {
                        ItemResult.SaveGroupMemberExportResult(_configuration, _userStatistics, itemResultId, _userConfiguration.ImportName, "Done", null, 200);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Error adding to export queue... Setting SaveGroupMemberExportResult");
                    ItemResult.SaveGroupMemberExportResult(_configuration, _userStatistics, itemResultId, _userConfiguration.ImportName, "Done", ex, 500);
                }
            }

            return allOwners;
        }

        private void GetTeamChannels(InternalO365Group o365Group, bool objectExist)
        {
            // A null group is logged and also thrown, which ends ProcessGroupInner through its
            // rethrowing catch.
            if (o365Group == null)
            {
                _logger.Warn($"GetTeamChannels group is null is for {_userConfiguration.ExportName}. Operation aborted!");
                throw new Exception($"GetTeamChannels group is null is for {_userConfiguration.ExportName}. Operation aborted!");
            }

            Team team;

            List<Channel> channels = new List<Channel>();
            // Channels are fetched only when ProcessChannels is set; otherwise _channels stays
            // empty and the team gets an empty channel list.
            if (_userConfiguration.ProcessChannels)
            {
                var graphChannels = _graphServiceReader.GetChannels(o365Group.GroupId);

                // Only a PSTPipeline Team export records a per-channel result: 200 when the
                // channel was added, 500 with the exception when adding it failed.
                bool useNameForExportChannels = _configuration.MigrationPlatformImport == MigrationPlatformImport.PSTPipeline
                    && _userConfiguration.ObjectType == UserType.Team;

                foreach (Microsoft.Graph.Channel ch in graphChannels)
                {
                    try
                    {
                        channels.Add(new Channel
                        {
                            Description = ch.Description,
                            DisplayName = ch.DisplayName,
                            Id = ch.Id
                        });

                        _channels.Add(ch.Id, ch.DisplayName);

                        if (useNameForExportChannels)
                        {
                            ItemResult.SaveOtherExportResult(_configuration, _userStatistics, ch.Id, _userConfiguration.ImportName, $"Channel exported with name {ch.DisplayName}", null, 200);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(ex, $"Failed to retrieve channels for team there was a problem getting the channel website.... {ex.Message}");

                        if (useNameForExportChannels)
                        {
                            ItemResult.SaveOtherExportResult(_configuration, _userStatistics, ch.Id, _userConfiguration.ImportName, $"Failed to retrieve channels for team there was a problem getting the channel website.... {ex.Message}", ex, 500);
                        }
                    }
                }
            }

            // When objectExist is true, a blank Team is built and never attached to the group, so
            // only the channel list is filled in. Otherwise the Graph team settings are copied
            // onto o365Group.Team.
            if (objectExist)
            {
                team = new Team();
            }
            else
            {
                var t = _graphServiceReader.GetTeam(o365Group.GroupId);
                team = SetTeamSettings(o365Group, t);
                o365Group.Team = team;
            }
            // SetTeamSettings returns null when Graph returns no team, and in that case the
            // channel list is not assigned anywhere.
            if (team != null)
            {
                team.Channels = new List<Channel>(channels);
            }
        }

        /// <summary>
        /// Each reply is exported with the shared subject, and references grows with every
        /// MessageId that Export appends. For root R and replies A then B, A gets In-Reply-To R
        /// with References "R", and B gets In-Reply-To R with References "R A". A reply's sender is
        /// added to the address list only when its export succeeds.
        /// </summary>
        private void ExportChannelMessageRepliesAsEmail(List<string> fromAndToEmailAddresses, string subject, Guid groupId, string messageId, string channelDisplayName, ref List<string> references, string channelId)
        {
            var repliesMessages = _graphServiceReader.GetChannelMessages(groupId, channelId, messageId);

            if (repliesMessages != null)
            {
                foreach (var item in repliesMessages)
                {
                    var selfEmailAddress = GetChatMessageFromUserEmail(item);

                    if (Export(subject, item, fromAndToEmailAddresses, selfEmailAddress, ref references, channelDisplayName))
                    {
                        fromAndToEmailAddresses.Add(selfEmailAddress);
                    }
                }
            }
        }

        private string GetADNameForUserId(string id)
        {
            // The cache is filled by InitiateUsersCache in ProcessGroupInner; calling this before
            // that throws.
            if (_graphServiceReader.Users == null)
            {
                throw new Exception("Users cache is not initialized!");
            }

            // Reverse lookup: finds the first cache entry whose value equals the user id, ignoring
            // case, and takes its key as the address.
            var emailAddress = _graphServiceReader.Users.FirstOrDefault(u => !string.IsNullOrEmpty(u.Value) && u.Value.Equals(id, StringComparison.OrdinalIgnoreCase));
            string originalEmailAddress = string.Empty;
            // FirstOrDefault on a dictionary returns a default pair with a null key when nothing
            // matches; in that case the empty string is passed on to domain replacement unchanged.
            if (!emailAddress.Equals(default(KeyValuePair<string, string>)) && !string.IsNullOrEmpty(emailAddress.Key))
            {
                originalEmailAddress = emailAddress.Key;
            }

            DomainReplacer.ReplaceDomainAddreses(ref originalEmailAddress, DomainReplacementType.Group, _configuration);
            return originalEmailAddress;
        }

        private InternalChatMessage BuildInternalChatMessage(ChannelMessage.Message arg, string channelId, string conversationId)
        {
            var reactions = new Dictionary<string, string>();

            if (arg.Reactions != null)
            {
                foreach (var reaction in arg.Reactions)
                {
                    reactions[$"{reaction.User.Id}:-{reaction.User.DisplayName}"] = reaction.ReactionType;
                }
            }

            List<ChatAttachment> attachments = new List<ChatAttachment>();

            if (arg.Attachments != null)
            {
                // Only attachments whose ContentType is exactly "reference" (case-sensitive) are
                // kept, copying just the id, name and content type.
                arg.Attachments.Where(a => "reference".Equals(a.ContentType)).ToList().ForEach(to => attachments.Add(new ChatAttachment() { Id = to.Id, Name = to.Name, ContentType = to.ContentType }));
            }

            var userEmail = GetChatMessageFromUserEmail(arg);
            var userDisplayName = GetChatMessageFromUserDisplayName(arg);

            // Missing values get fixed defaults: LastModified falls back to the epoch, a top-level
            // message gets ReplyToId "0", and Reactions keeps only the reaction types in their
            // original order.
            InternalChatMessage msg = new InternalChatMessage
            {
                Id = arg.Id,
                ChannelId = channelId,
                ConversationId = conversationId == null ? arg.Id : conversationId,
                Created = arg.CreatedDateTime,
                LastModified = arg.LastModifiedDateTime ?? DateTimeUtility.EpochTime,
                ReplyToId = arg.ReplyToId == null ? "0" : arg.ReplyToId,
                Body = O365GroupHelper.GetBodyContent(arg),
                FromUserEmail = userEmail,
                FromUserDisplayName = userDisplayName,
                Attachments = attachments,
                Reactions = arg.Reactions != null ? arg.Reactions.Select(r => r.ReactionType).ToList() : new List<string>()
            };

            return msg;
        }

        private string GetChatMessageFromUserDisplayName(ChannelMessage.Message arg)
        {
            // A user display name starting with "Teams Migration Service" is resolved to an
            // address through the user cache. An application sender yields, for example, "Bot
            // (App)-bot". "SYSTEM" remains when there is no sender, or when the user has no
            // display name and there is no application.
            string userDN = "SYSTEM";
            if (arg.From != null)
            {
                if (arg.From.User != null && !string.IsNullOrEmpty(arg.From.User.DisplayName))
                {
                    if (arg.From.User.DisplayName.StartsWith("Teams Migration Service"))
                    {
                        userDN = GetADNameForUserId(arg.From.User.Id);
                    }
                    else
                    {
                        userDN = arg.From.User.DisplayName;
                    }
                }
                else if (arg.From.Application != null)
                {
                    userDN = arg.From.Application.DisplayName + " (App)-" + arg.From.Application.ApplicationIdentityType;
                }
            }
            return userDN;
        }

        private string GetChatMessageFromUserEmail(ChannelMessage.Message arg)
        {
            // Falls back to the configured export admin name when the message has neither a user
            // nor an application sender; a user id is resolved through the cache, and an
            // application's display name goes through group domain replacement.
            string userEmail = _configuration.ExchangeWsAdminNameExport;

            if (arg.From != null && arg.From.User != null)
            {
                userEmail = GetADNameForUserId(arg.From.User.Id);
            }
            else if (arg.From != null && arg.From.Application != null)
            {
                userEmail = arg.From.Application.DisplayName;
                DomainReplacer.ReplaceDomainAddreses(ref userEmail, DomainReplacementType.Group, _configuration);
            }
            else
            {
                _logger.Warn($"ChatMessage From User null! using configured admin {userEmail} instead as userEmail");
            }

            return userEmail;
        }

        /// <summary>
        /// Defensively set exported Team settings to sane values in case newer versions of Graph produce nulls
        ///
        /// <see cref="https://docs.microsoft.com/en-us/graph/api/resources/teamsettings?view=graph-rest-1.0"/>
        /// </summary>
        private Team SetTeamSettings(InternalO365Group o365Group, Microsoft.Graph.Team graphTeam)
        {
            // Returning null here leaves o365Group.Team null and makes GetTeamChannels skip the
            // channel assignment.
            if (graphTeam == null)
            {
                return null;
            }

            string givenName = _userConfiguration.GivenName;
            string familyName = _userConfiguration.FamilyName;

            if (graphTeam.AdditionalData != null)
            {
                // Values from Graph's AdditionalData override the user-configuration names when
                // present and non-null: "mailNickname" replaces familyName and "mail" replaces
                // givenName.
                if (graphTeam.AdditionalData.ContainsKey("mailNickname") && graphTeam.AdditionalData["mailNickname"] != null)
                {
                    familyName = graphTeam.AdditionalData["mailNickname"].ToString();
                }
                if (graphTeam.AdditionalData.ContainsKey("mail") && graphTeam.AdditionalData["mail"] != null)
                {
                    givenName = graphTeam.AdditionalData["mail"].ToString();
                }
            }

            // The settings are copied field by field into the internal Team shape.
            // GiphyContentRating becomes a string, or null when absent, and visibility comes from
            // the internal group, not from Graph.
            Team teamSettings = new Team
            {
                Description = givenName,
                DisplayName = familyName,
                FunSettings = new FunSettings
                {
                    AllowCustomMemes = graphTeam.FunSettings.AllowCustomMemes,
                    AllowGiphy = graphTeam.FunSettings.AllowGiphy,
                    AllowStickersAndMemes = graphTeam.FunSettings.AllowStickersAndMemes,
                    GiphyContentRating = graphTeam.FunSettings.GiphyContentRating?.ToString(),
                },
                GuestSettings = new GuestSettings
                {
                    AllowCreateUpdateChannels = graphTeam.GuestSettings.AllowCreateUpdateChannels,
                    AllowDeleteChannels = graphTeam.GuestSettings.AllowDeleteChannels
                },
                MemberSettings = new MemberSettings
                {
                    AllowAddRemoveApps = graphTeam.MemberSettings.AllowAddRemoveApps,
                    AllowCreateUpdateChannels = graphTeam.MemberSettings.AllowCreateUpdateChannels,
                    AllowCreateUpdateRemoveConnectors = graphTeam.MemberSettings.AllowCreateUpdateRemoveConnectors,
                    AllowCreateUpdateRemoveTabs = graphTeam.MemberSettings.AllowCreateUpdateRemoveTabs,
                    AllowDeleteChannels = graphTeam.MemberSettings.AllowDeleteChannels
                },
                MessagingSettings = new MessagingSettings
                {
                    AllowChannelMentions = graphTeam.MessagingSettings.AllowChannelMentions,
                    AllowOwnerDeleteMessages = graphTeam.MessagingSettings.AllowOwnerDeleteMessages,
                    AllowTeamMentions = graphTeam.MessagingSettings.AllowTeamMentions,
                    AllowUserDeleteMessages = graphTeam.MessagingSettings.AllowUserDeleteMessages,
                    AllowUserEditMessages = graphTeam.MessagingSettings.AllowUserEditMessages   
                },
                Visibility = o365Group.Visibility
            };

            return teamSettings;
        }

        private bool ShouldExportAsEmail()
        {
            // The SharePointPSTTransfer platform never exports channel messages as email, whatever
            // the object type or settings.
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.SharePointPSTTransfer)
            {
                return false;
            }

            // Needs a Team, Mailbox, Conversation or UnifiedGroup object, ProcessChannels, and an
            // export type of Email or Both. A Group object with Both, for example, gets only the
            // SharePoint path.
            bool shouldImport =
                ((_userConfiguration.ObjectType == UserType.Team) ||
                 (_userConfiguration.ObjectType == UserType.Mailbox) ||
                 (_userConfiguration.ObjectType == UserType.Conversation) ||
                 (_userConfiguration.ObjectType == UserType.UnifiedGroup)) &&
                 (_userConfiguration.ProcessChannels && ((_configuration.ExportChannelMessageType == ExportChatMessage.Email) || (_configuration.ExportChannelMessageType == ExportChatMessage.Both)));

            return shouldImport;
        }

        private bool ShouldImportToSharePoint()
        {
            // Needs one of the five listed object types, ProcessChannels, and an export type of
            // Channels or Both. A Mailbox object never qualifies here.
            bool shouldImport =
                ((((_userConfiguration.ObjectType == UserType.Conversation) ||
                   (_userConfiguration.ObjectType == UserType.Group) ||
                   (_userConfiguration.ObjectType == UserType.Team) ||
                   (_userConfiguration.ObjectType == UserType.UnifiedGroup) ||
                   (_userConfiguration.ObjectType == UserType.UnifiedGroupChat)) &&
                    (_userConfiguration.ProcessChannels &&
                     ((_configuration.ExportChannelMessageType == ExportChatMessage.Channels) ||
                      (_configuration.ExportChannelMessageType == ExportChatMessage.Both)))));

            return shouldImport;
        }

        private void ProcessGroupInner()
        {
            try
            {
                InternalO365Group o365GroupResult;

                HashSet<string> ownedObjects = new HashSet<string>();

                // A UnifiedGroup with documents off but mail or calendar on returns before any
                // lookup, so nothing is recorded for this run.
                if (_userConfiguration.ObjectType == UserType.UnifiedGroup &&
                        !_userConfiguration.ProcessDocuments && (_userConfiguration.ProcessCalendar || _userConfiguration.ProcessMail))
                {
                    _logger.Debug($"ProcessGroupInner: skipping current group, Process settings Email:{_userConfiguration.ProcessMail} Calendar:{_userConfiguration.ProcessCalendar}");
                    return;
                }

                //see [O365GroupExporter.ImportToPst] this variable make configuration logic easier to ensure both document and Channel messages are processed
                bool importToSharePoint = (_userConfiguration.ObjectType == UserType.Group
                    || _userConfiguration.ObjectType == UserType.UnifiedGroup
                    || _userConfiguration.ObjectType == UserType.UnifiedGroupChat) && _userConfiguration.ProcessDocuments;

                // Both flags require a Group, UnifiedGroup or UnifiedGroupChat object;
                // importToSharePoint comes from ProcessDocuments and objectExist from
                // ProcessChannels. When either is true, processing ends after the SharePoint URL
                // lookup. A Team object leaves both false and takes the full group-record path.
                bool objectExist = (_userConfiguration.ObjectType == UserType.Group
                    || _userConfiguration.ObjectType == UserType.UnifiedGroup
                    || _userConfiguration.ObjectType == UserType.UnifiedGroupChat) && _userConfiguration.ProcessChannels;

                // Must come before any sender lookup or owned-object check, since
                // GetADNameForUserId throws until the user cache exists.
                _graphServiceReader.InitiateUsersCache(_userConfiguration.ImportName);

                // The admin's owned objects tell CheckAddAdminOwnerMemberGroup whether the admin
                // already owns this group; if the admin is missing from the cache the set stays
                // empty, so IsOwnedObject is false.
                if (_graphServiceReader.Users != null && _graphServiceReader.Users.ContainsKey(_configuration.ExchangeWsAdminNameExport))
                {
                    ownedObjects = _graphServiceReader.GetCachedUserOwnedObjects(_graphServiceReader.Users[_configuration.ExchangeWsAdminNameExport]);
                }

                _logger.Debug($"ProcessGroupInner: importToSharePoint:{importToSharePoint}, objectExist:{objectExist}");
                _userStatistics.UpdateStatus("Evaluating group", MigrationState.InProcess);

                // The group is looked up by an address built from the export name and the export
                // domain.
                var userEmail = AsUserEmailHelper.ImportExportAsEmailAddress(_userConfiguration.ExportName, _configuration.ExchangeWsDomainNameExport, true);
                _logger.Debug($"ProcessGroupInner: userEmail:[{userEmail}]");

                o365GroupResult = _graphServiceReader.GetInternalGroupByName(userEmail);

                // A missing group is turned into an exception, which the outer catch logs and
                // rethrows.
                if (o365GroupResult == null)
                {
                    _logger.Debug($"GetO365GroupOwnerMembers group email is null for group: {userEmail}");
                    throw new Exception($"GetO365GroupOwnerMembers group email is null for group");
                }

                _logger.Debug($"GetO365GroupOwnerMembers Using teamId... being: {userEmail}. {o365GroupResult.GroupId}");

                // Stored here for later channel message, reply and SharePoint list requests in
                // ExportChannelMessages.
                _teamId = o365GroupResult.GroupId;

                O365GroupHelper.CheckAddAdminOwnerMemberGroup(
                    new CheckAddAdminOwnerMemberGroupArgs()
                    {
                        IsExport = true,
                        AdminEmail = _configuration.ExchangeWsAdminNameExport,
                        GraphServiceReader = _graphServiceReader,
                        GraphServiceWriter = _graphServiceWriter,
                        GroupId = o365GroupResult.GroupId,
                        IsOwnedObject = ownedObjects.Contains(o365GroupResult.GroupId.ToString())
                    });

                // The group record and its member listing are written only when neither flag is
                // set. A history hit is saved with code 201 and counted in GroupExportSuccess,
                // while a fresh record is saved as Done with code 200. Name, description and
                // import id are then taken from the user configuration.
                if (!objectExist && !importToSharePoint)
                {
                    var itemResultId = _userConfiguration.ImportName;

                    string msgId = GroupHelper.GetGroupItemId(o365GroupResult.ImportId, _userConfiguration.ExportObjectType.ToString("g"));
                    if (MigrationHistoryManager.HadHistoryResult(_configuration, itemResultId, msgId))
                    {
                        ItemResult.SaveGenericResult(_userStatistics, new ItemResultExport(_configuration, itemResultId), msgId, itemResultId, MessageType.Group, "Already in history", null, 201);
                        _userStatistics.GroupExportSuccess++;
                        _logger.Trace($"Group [{o365GroupResult.Email}] skipped export, was previously migrated.");
                    }
                    else
                    {
                        ItemResult.SaveGroupExportResult(_configuration, _userStatistics, msgId, itemResultId, "Done", null, 200);
                    }

                    o365GroupResult.Members = GetOwnersAndMembers(o365GroupResult.GroupId);
                    o365GroupResult.Name = _userConfiguration.GivenName;
                    o365GroupResult.Description = _userConfiguration.FamilyName;
                    o365GroupResult.ImportId = _userConfiguration.ImportName;
                }

                // This test uses ExportObjectType, not ObjectType, so channel collection depends
                // on the export-side object type.
                if (_userConfiguration.ExportObjectType == UserType.Team)
                {
                    GetTeamChannels(o365GroupResult, objectExist);
                }

                // get sharePoint site url, we need it in the metadata of sharePoint import not Exchange import
                o365GroupResult.SharePointUrl = _graphServiceReader.GetO365GroupSharePointUrl(o365GroupResult.GroupId);
                // Reached on every path that did not throw, so UnifiedGroupMicrosoftTeamUrl is set
                // both for early returns and for full group exports.
                _sharePointSiteUrl = o365GroupResult.SharePointUrl;

                // For document or channel runs this branch only logs and returns; the group itself
                // is not handed to the import monitor.
                if (importToSharePoint || objectExist)
                {
                    if (importToSharePoint)
                    {
                        _logger.Debug("Ready to import sharePoint metadata for " + userEmail + ", MicrosoftGraphO365GroupDefaultTeamUrl:" + _sharePointSiteUrl);
                    }

                    if (objectExist)
                    {
                        _logger.Debug("Ready to import group mailbox data ... " + userEmail);
                    }

                    return;
                }

                var group = _graphServiceReader.GetUnifiedGroupById(o365GroupResult.GroupId);
                // Null Graph flags are treated as false.
                o365GroupResult.AllowExternalSenders = group.AllowExternalSenders ?? false;
                o365GroupResult.AutoSubscribeNewMembers = group.AutoSubscribeNewMembers ?? false;

                O365GroupHelper.CheckRemoveAdmin(true, o365GroupResult.GroupId, o365GroupResult.Members);

                // _importMonitor is non-null here because ProcessGroup rejected a null monitor
                // before calling this method.
                _importMonitor.ProcessGroup(o365GroupResult, _userStatistics);
            }
            catch (Exception e)
            {
                // The error is logged only when no stop was requested, and in both cases the
                // exception is rethrown to the caller.
                if (!Controller.Stop)
                {
                    _logger.Error(e, $"ProcessGroup: failed");
                }

                throw;
            }
        }
    }
}

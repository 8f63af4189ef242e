/*
 * Exports Microsoft Teams conversations for one migration user, either as mail items or as stored
 * chat messages, and queues them with the import monitor. The user cache is filled at
 * construction; it maps email addresses to user entries and is used throughout to resolve authors,
 * participants and quote authors. Channel exports enter through ExportChannelMessages, which reads
 * each channel's root messages and their replies and then, depending on configuration, stores them
 * as chat messages, turns them into threaded mail through ExportChannelMessagesEmail, or both.
 * Private chats enter through ExportPrivateChatMessages, which pages through the user's chats into
 * the same mail path. For Google-to-Slack rehydration, the private chats seen during the mail
 * export are collected in a dictionary that ExportPrivateChatRehydrationMessages saves afterwards,
 * so that method has to run last.
 */
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.Common.Models;
using mireza.Migration.SharePoint.O365Group.Interfaces;
using mireza.Migration.SharePoint.O365Group.Service;
using Microsoft.Graph.Models;
using NLog;
using PoweredBy.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using UserType = mireza.Migration.Core.UserType;

namespace mireza.Migration.SharePoint.O365Group
{
    public class TeamMessageExporter : ITeamMessageExporter
    {
        private readonly Logger _logger = LogManager.GetLogger("mireza.Migration.SharePoint.O365Group.TeamMessageExporter");

        private readonly Configuration _config;
        private readonly IGraphServiceReader _graphServiceReader;
        private readonly UserConfiguration _userConfig;
        private readonly UserStatistics _stats;
        private readonly ITeamMessageBuilder _teamMessageBuilder;
        private readonly IImportMonitor _importMonitor;
        /// <summary>
        /// Rehydration entries keyed by chat id. ExportPrivateChatRehydrationMessage adds each chat
        /// once, SetPrivateChatRelatedDetails attaches exported mail to it, and
        /// ExportPrivateChatRehydrationMessages saves it.
        /// </summary>
        private readonly Dictionary<string, InternalPrivateChatRehydrationMessage> _privateChatRehydrationMessages = new Dictionary<string, InternalPrivateChatRehydrationMessage>();

        /// <summary>
        /// Makes sure the SharePoint list trace logging in ExportChannelMessages happens at most
        /// once for each exporter instance.
        /// </summary>
        private bool _exportedSharePointLists = false;

        public TeamMessageExporter(Configuration configuration, ITeamMessageBuilder teamMessageBuilder, IImportMonitor importMonitor, UserStatistics userStatistics, UserConfiguration userConfiguration, bool initiateUsersCache = true)
        {
            _config = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
            _teamMessageBuilder = teamMessageBuilder ?? throw new ArgumentNullException(nameof(teamMessageBuilder));
            _stats = userStatistics ?? throw new ArgumentNullException(nameof(userStatistics));
            _userConfig = userConfiguration ?? throw new ArgumentNullException(nameof(userConfiguration));

            GraphServiceFactory graphServiceFactory = new GraphServiceFactory();
            // Every Graph read in this class goes through this one reader, including the AllUsers
            // cache that is keyed by email address.
            _graphServiceReader = graphServiceFactory.CreateServiceReader(new ConfigurationResolver(_config, true, false));

            // When this is false the cache is not loaded here, and every AllUsers lookup below
            // only finds what the reader already holds. A missing user then makes the private chat
            // exports return early.
            if (initiateUsersCache)
            {
                // UpdateUserCacheStatus is called back with a count and a completion flag as the
                // cache fills, so progress appears in the user's status.
                _graphServiceReader.InitialiseUsersCache(_userConfig.ExportName, UpdateUserCacheStatus);
            }
        }

        public void ExportPrivateChatMessages()
        {
            _logger.Trace("Start ExportPrivateChatMessages");

            try
            {
                // The export user's address, built from the export name and export domain, is the
                // key into the user cache. Its UniqueId is what the chat API is queried with.
                string userEmail = AsUserEmailHelper.ImportExportAsEmailAddress(_userConfig.ExportName, _config.ExchangeWsDomainNameExport);

                if (!_graphServiceReader.AllUsers.ContainsKey(userEmail))
                {
                    _logger.Warn(@"User not found in cache {0}", userEmail);
                    return;
                }

                UserGroupDetailed group = _graphServiceReader.AllUsers[userEmail];

                if (group == null || string.IsNullOrEmpty(group.UniqueId))
                {
                    _logger.Warn(@"Zero users found in group {0}", userEmail);
                    return;
                }

                // Page size for the chat read. Each page is exported as a separate batch, so the
                // monitor also processes stored ids once per page.
                const int limit = 500;
                string uniqueGuidAsString = group.UniqueId;

                _logger.Trace(@"Get messages for user [{1}, FROM {2} TO {3}] page size {0}", limit, uniqueGuidAsString, _config.ChatMessagesFromDate, _config.ChatMessagesToDate);

                // Each enumerated page is materialised and passed on as a private chat batch with
                // an empty display name. ExportChannelMessagesEmail then replaces that name with
                // each chat's own name.
                foreach (IEnumerable<Common.Models.ChannelMessage.Message> channelMessages in _graphServiceReader.GetAllMessagesForAllChats(uniqueGuidAsString, _config.TeamsApiLicensingModel, _config.ChatMessagesFromDate, _config.ChatMessagesToDate, limit))
                {
                    _logger.Trace(@"Returned messages, page size {0} for user (unique: {1}) ", limit, uniqueGuidAsString);

                    ExportChannelMessagesEmail(channelMessages.ToList(), string.Empty, true);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown while enumerating a page, ends the remaining
                // pages for this user. It is logged and not rethrown.
                _logger.Error(ex, "Error in ExportPrivateChatMessages");
            }
        }

        /// <summary>
        /// Turns root messages into mail items, with each root followed by its replies as a
        /// threaded conversation. For private chats the subject and recipients come from the chat's
        /// details. For channels the subject is built from the channel name and the message
        /// subject.
        /// </summary>
        public void ExportChannelMessagesEmail(List<Common.Models.ChannelMessage.Message> channelMessages, string conversationDisplayName, bool isPrivateChat)
        {
            if (channelMessages == null)
            {
                throw new ArgumentNullException(nameof(channelMessages));
            }

            _logger.Trace(@"Start ExportChannelMessagesEmail Count = [{0}]", channelMessages.Count());

            string privateChatOwner = string.Empty;

            // Private chats need the owner's UniqueId to look up chat details. This is resolved
            // once for each batch, and the whole batch is dropped if the user is not in the cache.
            if (isPrivateChat)
            {
                string userEmail = AsUserEmailHelper.ImportExportAsEmailAddress(_userConfig.ExportName, _config.ExchangeWsDomainNameExport);

                if (!_graphServiceReader.AllUsers.ContainsKey(userEmail))
                {
                    _logger.Warn(@"User not found in cache {0}", userEmail);
                    return;
                }

                UserGroupDetailed group = _graphServiceReader.AllUsers[userEmail];

                if (group == null || string.IsNullOrEmpty(group.UniqueId))
                {
                    _logger.Warn(@"Zero users found in group {0}", userEmail);
                    return;
                }

                privateChatOwner = group.UniqueId;
            }

            foreach (var channelMessage in channelMessages)
            {
                // Each message has its own try block, so one failing message is logged and the
                // rest of the batch still exports.
                try
                {
                    // The thread chain shared between the root and its replies.
                    // ExportChannelMessageEmail appends each exported message id, so every later
                    // reply references the messages before it.
                    List<string> references = new List<string>();

                    // Work out who who the TO is, set subject etc 

                    string importUserEmail = AsUserEmailHelper.ImportExportAsEmailAddress(_userConfig.ImportName, _config.ImportDomain);
                    string fromUserEmail = O365UserEmailResolver.GetFromEmail(channelMessage, _graphServiceReader.AllUsers, _config);
                    // The set keeps the import user and the author from being listed twice when
                    // they are the same address. Chat participants are added to it further down.
                    HashSet<string> toEmails = new HashSet<string> { importUserEmail, fromUserEmail };
                    string subject = string.Empty;
                    string chatId = string.Empty;

                    if (isPrivateChat)
                    {
                        // chats are handled differently
                        if (string.IsNullOrEmpty(channelMessage.ChatId))
                        {
                            // A private chat message without a chat id cannot be matched to its
                            // chat, so it is skipped without logging.
                            continue;
                        }

                        chatId = channelMessage.ChatId;

                        if (!string.IsNullOrEmpty(channelMessage.ReplyToId))
                        {
                            references.Add(channelMessage.ReplyToId);
                        }

                        // Only HTML bodies are checked for a quoted author. When that author's id
                        // resolves to an email address, the builder rewrites the quote with the
                        // address. If the id cannot be resolved, the body is left unchanged.
                        if (channelMessage.Body.ContentType == @"html")
                        {
                            string quoteAuthorId = _teamMessageBuilder.ParseQuoteAuthorId(channelMessage.Body.Content);

                            if (!string.IsNullOrEmpty(quoteAuthorId))
                            {
                                string quoeAuthorEmail = O365UserEmailResolver.GetEmailFromUserId(quoteAuthorId, _graphServiceReader.AllUsers, _config);

                                if (!string.IsNullOrEmpty(quoeAuthorEmail))
                                {
                                    channelMessage.Body.Content = _teamMessageBuilder.ReplaceQuoteAuthor(channelMessage.Body.Content, quoeAuthorEmail);
                                }
                            }
                        }

                        TeamsPrivateChatDetails privateChatDetails = _graphServiceReader.GetPrivateChatDetails(privateChatOwner, chatId);

                        // Chat details are read per message, and a message whose chat has no name
                        // is skipped with an error.
                        if (privateChatDetails == null || string.IsNullOrEmpty(privateChatDetails.ChatName))
                        {
                            _logger.Error("Failed to get the Chat for message [{0}]", channelMessage.ChatId);
                            continue;
                        }

                        conversationDisplayName = privateChatDetails.ChatName;

                        // The creation part is left out when the date is null. For example, a chat
                        // named "Design" with no creation date gives the private-chat label, then
                        // ": Design: " with nothing after it.
                        subject = $"{Teams.Teams_Private_Chat}: {conversationDisplayName}: {(privateChatDetails.ChatCreationDate == null ? string.Empty : $"{Teams.Teams_Private_Chat_Created_On}: {privateChatDetails.ChatCreationDate}")}";

                        List<ConversationMember> participants = privateChatDetails.Participants;

                        if (participants != null && participants.Any())
                        {
                            foreach (ConversationMember conversationMember in participants)
                            {
                                // Only Azure AD members are added. Their address comes from the
                                // user cache by user id, and the member's own Email is used only
                                // as a fallback, after domain replacement maps it for the target.
                                if (conversationMember is AadUserConversationMember mbr)
                                {
                                    string memberEmail = O365UserEmailResolver.GetEmailFromUserId(mbr.UserId, _graphServiceReader.AllUsers, _config);

                                    if (string.IsNullOrEmpty(memberEmail) && !string.IsNullOrEmpty(mbr.Email))
                                    {
                                        memberEmail = mbr.Email;
                                        DomainReplacer.ReplaceDomainAddreses(ref memberEmail, DomainReplacementType.EmailAddress, _config);
                                    }

                                    if (!string.IsNullOrEmpty(memberEmail))
                                    {
                                        toEmails.Add(memberEmail);
                                    }
                                }
                            }
                        }

                        // Called before ExportChannelMessageEmail so the chat's rehydration entry
                        // already exists when SetPrivateChatRelatedDetails looks it up for this
                        // message.
                        ExportPrivateChatRehydrationMessage(privateChatDetails);
                    }
                    else
                    {
                        // When the message has no subject, a generated one is used instead: the
                        // conversation label, the lower-cased "from" word and the creation time.
                        subject = $"{Teams.Teams_Conversation}: {conversationDisplayName}: {(string.IsNullOrEmpty(channelMessage.Subject) ? string.Format(@"{0} {1} {2}", Teams.Teams_Conversation, Teams.Teams_From.ToLower(), channelMessage.CreatedDateTime) : channelMessage.Subject)}";
                    }

                    // Replies are exported only when the root succeeded. A root that is skipped as
                    // already migrated, or that fails, leaves its replies out. Each reply gets the
                    // root's subject with the reply prefix added.
                    if (ExportChannelMessageEmail(subject, channelMessage, toEmails.ToList(), fromUserEmail, ref references, conversationDisplayName, isPrivateChat, chatId))
                    {
                        ExportReplyMessages(toEmails.ToList(), $"{Teams.Teams_RE}: {subject}", conversationDisplayName, ref references, channelMessage.ReplyMessages, isPrivateChat);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, @"Failed to create/export channel message Error {0}", ex.Message);
                }
            }

            _logger.Trace(@"Finish ExportChannelMessagesEmail Count = [{0}]", channelMessages.Count());

            // Stored mail ids are handed to the import monitor once per batch, after every message
            // in it has been tried.
            _importMonitor?.ProcessStoredIds(_stats, MessageType.Mail);
        }

        /// <summary>
        /// Builds one mail item and exports it unless history or an earlier run already covers it.
        /// It returns true when the item is exported or was already exported, and false when
        /// history skips it or the export or save fails. The mail's MessageId is appended to
        /// references on every path except the history skip.
        /// </summary>
        public bool ExportChannelMessageEmail(string subject, Common.Models.ChannelMessage.Message channelMessage, List<string> toEmail, string fromEmailAddress, ref List<string> references, string channelName, bool isPrivateChat, string chatId = null)
        {
            bool itemProcessedSuccessfully = true;

            // The result starts as OK and is saved only if processing succeeds. Its Code and
            // Reason change if the item turns out to be exported already.
            ItemResultExport itemResultExport = new ItemResultExport(_config, _userConfig.ImportName)
            {
                Id = channelMessage.Id,
                Code = (int)ItemResultStatus.OK,
                Reason = "",
                DetailedType = MessageType.ChatMessage.ToString(),
                Details = subject
            };

            IInternalMailMessage mailMessage = _teamMessageBuilder.BuildInternalMailFromChannelMessage(new BuildChannelMessageArgs
            {
                ToEmailAddress = toEmail,
                FromEmailAddress = fromEmailAddress,
                Subject = subject,
                ChannelName = channelName,
                Message = channelMessage,
                ImportUserId = _userConfig.ImportName,
                References = references,
                Configuration = _config,
                UserConfiguration = _userConfig,
                AllUsers = _graphServiceReader.AllUsers
            });

            // The chat flag and rehydration details are set on the mail before the history check.
            // For a message that history skips, the mail is still added to the chat's rehydration
            // entry.
            mailMessage.IsChat = isPrivateChat;

            SetPrivateChatRelatedDetails(chatId, mailMessage);

            IMigrationHistoryWorkerManager historyManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();

            // Items recorded in migration history are saved as already migrated and return false,
            // so the caller exports none of their replies.
            if (historyManager.HadHistoryResult(_config, _userConfig.ImportName, channelMessage.Id))
            {
                _logger.Debug("Skip item {0}", channelMessage.Id);

                ItemResultExport.SaveAlreadyMigratedResult(_config, _stats, channelMessage.Id, _userConfig.ImportName, MessageType.Mail, true, true, string.Empty);

                return false;
            }

            MessageExporter internalMail = new MessageExporter(_config, _userConfig, channelMessage.Id, MessageType.Mail);

            // An item already exported by this exporter is not exported again. It still counts as
            // a success, and its result is saved with the already-exported code and reason.
            if (internalMail.ItemHasBeenProcessed(_userConfig.ImportName))
            {
                itemResultExport.Code = (int)ItemResultStatus.ItemAlreadyExportedMessage;
                itemResultExport.Reason = $"Item {channelMessage.Id} was already exported successfully";
            }
            else
            {
                if (internalMail.ExportMailMessage(mailMessage, _stats))
                {
                    // A save failure after a successful export also counts as a failure. The
                    // result is then left unsaved and the success counter is not incremented.
                    if (!internalMail.Save(_stats))
                    {
                        itemProcessedSuccessfully = false;
                    }
                }
                else
                {
                    itemProcessedSuccessfully = false;
                }
            }

            if (itemProcessedSuccessfully)
            {
                itemResultExport.Save(true, true);

                _stats.EmailExportSuccess++;

                // Only successful items are passed to the import monitor, along with their
                // original size.
                _importMonitor?.CheckImport(channelMessage.Id, internalMail.OriginalSize, _stats, MessageType.Mail);
            }

            // Added even when the export or save failed, so following replies still reference this
            // message id.
            references.Add(mailMessage.MessageId);

            return itemProcessedSuccessfully;
        }

        /// <summary>
        /// Exports each reply in order, sharing the root's subject and reference chain. A reply's
        /// author is added to the recipient list only after its own export succeeds, so later
        /// replies of the same root also go to earlier repliers. No chat id is passed, so replies
        /// are not added to the rehydration entries.
        /// </summary>
        public void ExportReplyMessages(List<string> toEmails, string subject, string channelName, ref List<string> emailReferences, IEnumerable<Common.Models.ChannelMessage.Message> channelMessageReplies, bool isPrivateChat)
        {
            if (channelMessageReplies != null)
            {
                foreach (Common.Models.ChannelMessage.Message messageReply in channelMessageReplies)
                {
                    string fromEmailAddress = O365UserEmailResolver.GetFromEmail(messageReply, _graphServiceReader.AllUsers, _config);

                    if (ExportChannelMessageEmail(subject, messageReply, toEmails, fromEmailAddress, ref emailReferences, channelName, isPrivateChat))
                    {
                        toEmails.Add(fromEmailAddress);
                    }
                }
            }
        }

        public void ExportChannelMessages(Guid groupId)
        {
            // This list is used only to find the last channel that will be exported, which decides
            // the LastChannelOfTeam flag.
            List<InternalChannelFileSystemInfo> allChannels = ChannelFileSystemInfoHelper.GetChannelsFileSystemInfo(_config, _userConfig.ImportName);

            bool emailWillBeExcluded = Email_ExportMayBeExcluded();

            foreach (var channel in ChannelFileSystemInfoHelper.GetChannelsFileSystemInfo(_config, _userConfig.ImportName))
            {
                // A private channel with no destination URL is skipped when email export may be
                // excluded, since its messages have nowhere to go.
                if (ChannelHasMissingInfoToBeConsideredAsDeleted(channel, emailWillBeExcluded))
                {
                    _logger.Warn(@"Channel ""{0}"" (ID {1}) has been skipped because it has missing info to be mapped and is part of a private chat that will not be exported", channel.DisplayName, channel.Id);
                    continue;
                }

                string channelTenantId = channel.Id;
                string channelDisplayName = channel.DisplayName;

                // The id of the last channel in the list that is not skipped. Comparing it with
                // the current id flags the final channel, so the import can finalise the team.
                string lastExportableChannelTenantId = allChannels.Last(cg => !ChannelHasMissingInfoToBeConsideredAsDeleted(cg, emailWillBeExcluded)).Id;

                try
                {
                    if (!string.IsNullOrEmpty(channelTenantId) && !string.IsNullOrEmpty(channelDisplayName)) // Suposed alway to have values
                    {
                        // Reads the channel's root messages with Forbidden in the status list. A
                        // null result is treated below as a channel with no readable messages.
                        List<Common.Models.ChannelMessage.Message> channelMessages = _graphServiceReader.GetChannelMessages(groupId, channelTenantId, new List<HttpStatusCode> { HttpStatusCode.Forbidden });

                        if (channelMessages == null)
                        {
                            _logger.Debug(@"Number of messages was {0}.", @"0");
                            // Chat conversations don't show up as channels, or if the account does not have access to the channel
                            if (!_config.TeamsDirectMigration && !_config.FinalizeTeamsDirectMigration || !_config.IsTeamsToSpacesImport())
                            {
                                continue;
                            }

                            channelMessages = new List<Common.Models.ChannelMessage.Message>();
                        }

                        _logger.Debug($"Number of messages for channel {channelDisplayName} = {channelMessages.Count}.");

                        // The same rule applies when the read succeeded but returned nothing.
                        if (!channelMessages.Any())
                        {
                            _logger.Debug($"{channelDisplayName} Updated but there would be no new messages");

                            if (!_config.TeamsDirectMigration && !_config.FinalizeTeamsDirectMigration || !_config.IsTeamsToSpacesImport())
                            {
                                continue;
                            }
                        }

                        if (!_config.RecordDocumentIds)
                        {
                            _logger.Warn("Enable RecordDocumentIds to get the file IDs.");
                        }

                        // A second read for each root, keyed by its id, loads its replies. The
                        // chat store and the mail export both walk ReplyMessages.
                        foreach (Common.Models.ChannelMessage.Message msg in channelMessages)
                        {
                            msg.ReplyMessages = new List<Common.Models.ChannelMessage.Message>(_graphServiceReader.GetChannelMessages(groupId, channelTenantId, null, msg.Id));

                            _logger.Debug($"Number of replies for [{msg.Id}] = {msg.ReplyMessages.Count}.");
                        }

                        // Passed with stored chat ids to the import monitor so it knows the
                        // channel's identity and privacy.
                        Dictionary<string, object> additionalInfo = new Dictionary<string, object>
                        {
                            { "ChannelTenantId", channelTenantId },
                            { "ChannelDisplayName", channelDisplayName },
                            { "ChannelIsPrivate", channel.IsPrivate }
                        };

                        // Direct Teams migration and Google Spaces initialisation store the
                        // messages as chat items and queue them at once, with LastChannelOfTeam
                        // added only on the last exportable channel during a finalize run.
                        if (_config.TeamsDirectMigration || _config.GoogleSpacesInitializeImportModeMigration)
                        {
                            StorePrivateChatMessages(channelMessages, channelTenantId);

                            if (channelTenantId == lastExportableChannelTenantId)
                            {
                                if (_config.FinalizeTeamsDirectMigration || _config.GoogleSpacesFinalizeImportModeMigration)
                                {
                                    additionalInfo.Add("LastChannelOfTeam", true);
                                }
                            }

                            _importMonitor?.ProcessStoredIds(_stats, MessageType.ChatMessage, additionalInfo);
                        }

                        // Email export may be excluded, so the channel's messages are stored as
                        // chat messages here instead.
                        if (emailWillBeExcluded)
                        {
                            if (PlatformHelper.IsGoogleImport(_config.MigrationPlatformImport))
                            {
                                // For Google imports, the earliest-created SharePoint list of the
                                // group is passed as the space's list. When the group has no lists
                                // at all, storing goes ahead without that information.
                                List<List> sharePointLists = _graphServiceReader.GetO365GroupSharePointLists(groupId);

                                if (sharePointLists != null && sharePointLists.Count > 0)
                                {
                                    if (_logger.IsTraceEnabled && !_exportedSharePointLists)
                                    {
                                        foreach (List sharePointList in sharePointLists)
                                        {
                                            _logger.Trace(@"Space {0} list {1} {2} {3}", groupId, sharePointList.Name, sharePointList.DisplayName, sharePointList.CreatedDateTime);
                                        }

                                        _exportedSharePointLists = true;
                                    }

                                    // Lists are ordered by creation time, so the first one is the
                                    // oldest.
                                    List firstList = sharePointLists.OrderBy(l => l.CreatedDateTime).FirstOrDefault();

                                    if (!string.IsNullOrEmpty(firstList?.Id) && !string.IsNullOrEmpty(firstList?.DisplayName))
                                    {
                                        additionalInfo.Add("SpaceSharePointListId", firstList.Id);
                                        additionalInfo.Add("SpaceSharePointListName", firstList.DisplayName);
                                    }
                                    else
                                    {
                                        _logger.Warn("Space {0} {1} doesn't have a first List. It might not migrate.", channelTenantId, channelDisplayName);
                                        // A first list without an id or display name makes the
                                        // channel skip both storing and mail export, with a
                                        // warning.
                                        continue;
                                    }
                                }
                            }

                            StorePrivateChatMessages(channelMessages, channelTenantId);
                            _importMonitor?.ProcessStoredIds(_stats, MessageType.ChatMessage, additionalInfo);
                        }

                        // Mail export runs for public channels of suitable object types, and never
                        // in direct Teams migration or Teams-to-Spaces imports.
                        if (ThereIsAnObjectTypeThatCanHaveChannelsExported(channelTenantId, channel.IsPrivate) && !_config.TeamsDirectMigration && !_config.IsTeamsToSpacesImport())
                        {
                            ExportChannelMessagesEmail(channelMessages, channelDisplayName, false);
                        }
                    }
                    else
                    {
                        _logger.Debug(@"Ignored channel because of missing information");
                    }
                }
                catch (Exception ex)
                {
                    // A channel's failure is logged and the loop moves on to the next channel.
                    // That includes an exception rethrown by StoreInternalChatMessage, which ends
                    // that channel's remaining messages.
                    _logger.Warn(ex, "Channel {0} {1} might not migrate.", channelTenantId, channelDisplayName);

                    if (_config.TeamsDirectMigration && _config.FinalizeTeamsDirectMigration)
                    {
                        _logger.Warn(ex, "This error while running Teams migration if finalizing the Chat is expected.");
                    }
                }
            }
        }

        /// <summary>
        /// Saves every rehydration entry collected during the private chat mail export. It does
        /// nothing unless rehydration is enabled and the platform is GoogleToSlack, the same
        /// condition that gates filling the dictionary.
        /// </summary>
        public void ExportPrivateChatRehydrationMessages()
        {
            if (!_config.RehydrateTeamsPrivateChats)
            {
                return;
            }

            try
            {
                if (_config.MigrationPlatformImport != MigrationPlatformImport.GoogleToSlack)
                {
                    return;
                }

                foreach (KeyValuePair<string, InternalPrivateChatRehydrationMessage> kvp in _privateChatRehydrationMessages)
                {
                    string chatId = kvp.Key;
                    InternalPrivateChatRehydrationMessage internalPrivateChatRehydrationMessage = _privateChatRehydrationMessages[chatId];

                    try
                    {
                        internalPrivateChatRehydrationMessage.SetConfiguration(_config);
                        // The entry gets the configuration and import user only at save time,
                        // since they were not set when it was collected.
                        internalPrivateChatRehydrationMessage.UserId = _userConfig.ImportName;

                        // The success count and result are recorded only when Save returns true.
                        // The import monitor is notified for the chat either way, with a size of
                        // zero.
                        if (internalPrivateChatRehydrationMessage.Save())
                        {
                            ItemResultExport itemResultExport = ItemExporterBase.GetItemResultExport(_config, internalPrivateChatRehydrationMessage.Id, _userConfig.ImportName, MessageType.ChatMessage);

                            // The details record how many mail messages were attached to the chat
                            // through AddMessageEntry.
                            itemResultExport.Details = $"Exported {internalPrivateChatRehydrationMessage.MessageIDs.Count} messages in Private Chat {internalPrivateChatRehydrationMessage.ChatName} Id {internalPrivateChatRehydrationMessage.Id} {string.Empty}";
                            itemResultExport.Save(true, true);

                            _stats.ChatMessageExportSuccess++;
                        }

                        _importMonitor?.CheckImport(chatId, 0, _stats, MessageType.PrivateChatRehydrationMessage);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, @"Error on ExportPrivateChatRehydrationMessages");

                        ItemResultExport itemResultExport = ItemExporterBase.GetItemResultExport(_config, internalPrivateChatRehydrationMessage.Id, _userConfig.ImportName, MessageType.ChatMessage);

                        itemResultExport.Details = @"Failed to export Private Chat " + internalPrivateChatRehydrationMessage.ChatName + @" Id " + internalPrivateChatRehydrationMessage.Id + @" Error";
                        itemResultExport.Save(true, true);

                        _stats.ChatMessageExportFailure++;
                    }
                }

                // Queued rehydration ids are processed once, after all chats have been tried.
                _importMonitor?.ProcessStoredIds(_stats, MessageType.PrivateChatRehydrationMessage);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, @"Error on ExportPrivateChatRehydrationMessages");
            }
        }

        public void TestPrivateChatsApiConnection()
        {
            _graphServiceReader.TestPrivateChatsApi();
        }

        /// <summary>
        /// Converts and stores root messages and their replies as chat items. Each reply is tied to
        /// its root's conversation id.
        /// </summary>
        private void StorePrivateChatMessages(List<Common.Models.ChannelMessage.Message> channelMessages, string channelTenantId)
        {
            foreach (Common.Models.ChannelMessage.Message channelMessage in channelMessages)
            {
                // Roots created outside the configured date range are skipped together with all
                // their replies, since replies are reached only through their root.
                if (channelMessage.CreatedDateTime < _config.ChatMessagesFromDate || channelMessage.CreatedDateTime > _config.ChatMessagesToDate)
                {
                    _logger.Warn($"Filtering message [{channelMessage.Id}] [{channelMessage.Subject ?? "RootText ??"}] [{channelMessage.CreatedDateTime}] as outside Date range to copy");
                    continue;
                }

                InternalChatMessage m = ConvertGraphChatMessageToInternalChatMessage(channelMessage, channelTenantId);

                StoreInternalChatMessage(m);

                if (channelMessage.ReplyMessages != null && channelMessage.ReplyMessages.Any())
                {
                    foreach (Common.Models.ChannelMessage.Message replyMessage in channelMessage.ReplyMessages)
                    {
                        // Passing the root's ConversationId makes the reply part of the root's
                        // conversation. Roots use their own id.
                        InternalChatMessage reply = ConvertGraphChatMessageToInternalChatMessage(replyMessage, channelTenantId, m.ConversationId);

                        StoreInternalChatMessage(reply);
                    }
                }
            }
        }

        /// <summary>
        /// Exports a single chat item and notifies the import monitor. The result and success
        /// counter are recorded only when the export succeeds.
        /// </summary>
        private void StoreInternalChatMessage(InternalChatMessage m)
        {
            try
            {
                ItemResultExport itemResultExport = ItemExporterBase.GetItemResultExport(_config, m.Id, _userConfig.ImportName, MessageType.ChatMessage);
                itemResultExport.Details = "";

                MessageExporter internalChat = new MessageExporter(_config, _userConfig, m.Id, MessageType.ChatMessage);
                if (internalChat.ExportChatMessage(m, _stats))
                {
                    itemResultExport.Save(true, true);
                    _stats.ChatMessageExportSuccess++;
                }

                // Called whether or not the export succeeded, with a size of zero.
                _importMonitor?.CheckImport(m.Id, 0, _stats, MessageType.ChatMessage);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, @"Exporting chat message failed!");
                // Rethrown after logging, so the caller's loop stops and the error reaches the
                // per-channel handler in ExportChannelMessages.
                throw;
            }
        }

        /// <summary>
        /// Creates a rehydration entry the first time a chat is seen. It returns without a change
        /// if rehydration is off, the platform is not GoogleToSlack, the details are null, or the
        /// chat id is empty.
        /// </summary>
        private void ExportPrivateChatRehydrationMessage(TeamsPrivateChatDetails privateChatDetails)
        {
            if (!_config.RehydrateTeamsPrivateChats)
            {
                return;
            }

            if (_config.MigrationPlatformImport != MigrationPlatformImport.GoogleToSlack)
            {
                return;
            }

            if (privateChatDetails == null)
            {
                return;
            }

            string chatId = privateChatDetails.ChatId;

            if (string.IsNullOrEmpty(chatId))
            {
                return;
            }

            // A chat already in the dictionary is never rebuilt, so repeated messages from the
            // same chat all attach to the first entry.
            if (!_privateChatRehydrationMessages.Keys.Contains(privateChatDetails.ChatId))
            {
                _logger.Trace(@"Add private chat rehydration message ""{0}"" {1} ", privateChatDetails.ChatName, privateChatDetails.ChatId);

                InternalPrivateChatRehydrationMessage internalPrivateChatRehydrationMessage = _teamMessageBuilder.BuildPrivateChatRehydrationMessageExport(privateChatDetails, _graphServiceReader.AllUsers);

                _privateChatRehydrationMessages.Add(chatId, internalPrivateChatRehydrationMessage);
            }
        }

        /// <summary>
        /// Attaches an exported mail item to its chat's rehydration entry. Messages with no chat
        /// id, such as channel messages and replies, are ignored, and errors are logged without
        /// being thrown.
        /// </summary>
        private void SetPrivateChatRelatedDetails(string chatId, IInternalMailMessage mailMessage)
        {
            if (!_config.RehydrateTeamsPrivateChats)
            {
                return;
            }

            try
            {
                if (_config.MigrationPlatformImport != MigrationPlatformImport.GoogleToSlack)
                {
                    return;
                }

                if (string.IsNullOrEmpty(chatId))
                {
                    return;
                }

                if (mailMessage == null)
                {
                    return;
                }

                _logger.Trace(@"Set Private Chat rehydration details {0}", chatId);

                if (_privateChatRehydrationMessages.Keys.Contains(chatId))
                {
                    InternalPrivateChatRehydrationMessage internalPrivateChatRehydrationMessage = _privateChatRehydrationMessages[chatId];

                    if (internalPrivateChatRehydrationMessage != null)
                    {
                        // The entry keeps the first non-empty folder name it receives, and later
                        // messages do not change it.
                        if (string.IsNullOrEmpty(internalPrivateChatRehydrationMessage.EmailFolderName) && !string.IsNullOrEmpty(mailMessage.FolderName))
                        {
                            // only store folders where the message actually is
                            internalPrivateChatRehydrationMessage.EmailFolderName = mailMessage.FolderName;
                        }

                        internalPrivateChatRehydrationMessage.AddMessageEntry(mailMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, @"SetPrivateChatRelatedDetails Error");
            }
        }

        /// <summary>
        /// Maps a Graph message to the internal chat form, resolving the author and body through
        /// the user cache. Missing values get defaults: an empty subject, epoch dates, and "0" for
        /// ReplyToId.
        /// </summary>
        private InternalChatMessage ConvertGraphChatMessageToInternalChatMessage(Common.Models.ChannelMessage.Message message, string channelTenantId, string conversationId = null)
        {
            Dictionary<string, string> reactions = new Dictionary<string, string>();
            if (message.Reactions != null)
            {
                foreach (Common.Models.ChannelMessage.Reaction reaction in message.Reactions)
                {
                    reactions[reaction.User.Id + @" - " + reaction.User.DisplayName] = reaction.ReactionType;
                }
            }

            List<ChatAttachment> attachments = new List<ChatAttachment>();

            List<HostedContent> hostedContents = new List<HostedContent>();

            // Only attachments whose ContentType is exactly "reference" are carried over. Other
            // attachment types are dropped.
            message.Attachments?
                .Where(attachment => @"reference".Equals(attachment.ContentType))
                .ToList()
                .ForEach(attachment => attachments.Add(new ChatAttachment { Id = attachment.Id, Name = attachment.Name, ContentType = attachment.ContentType }));

            string fromEmail = O365UserEmailResolver.GetFromEmail(message, _graphServiceReader.AllUsers, _config);
            string displayName = O365UserEmailResolver.GetDisplayName(message, _graphServiceReader.AllUsers, _config);
            string content = O365GroupHelper.GetBodyContent(message, _graphServiceReader.AllUsers, _config);

            // Hosted content is copied with its bytes, type and additional data.
            message.HostedContents?.ForEach(hostedContent => hostedContents.Add(new HostedContent { AdditionalData = (Dictionary<string, object>)hostedContent.AdditionalData, ContentBytes = hostedContent.ContentBytes, ContentType = hostedContent.ContentType }));

            InternalChatMessage m = new InternalChatMessage
            {
                Subject = message.Subject ?? string.Empty,
                Body = content,
                CreatedDateTime = message.CreatedDateTime?.UtcDateTime ?? DateTimeUtility.EpochTime,
                LastModified = message.LastModifiedDateTime?.UtcDateTime ?? DateTimeUtility.EpochTime,
                FromUserEmail = fromEmail,
                FromUserDisplayName = displayName,
                ReplyToId = message.ReplyToId ?? @"0",
                Id = message.Id,
                ChannelId = channelTenantId,
                Attachments = attachments,
                ConversationId = conversationId ?? message.Id,
                Reactions = message.Reactions != null ? message.Reactions.Select(r => r.ReactionType).ToList() : new List<string>(),
                HostedContents = hostedContents
            };

            return m;
        }

        /// <summary>
        /// Decides whether a channel's messages go out as mail. A private channel never does.
        /// Otherwise the object type must be Group, ResourceAsFileSystem, TeamSite or Unknown,
        /// channels must be processed, and the export type must include public channels.
        /// </summary>
        private bool ThereIsAnObjectTypeThatCanHaveChannelsExported(string channelId, bool isPrivate)
        {
            if (isPrivate)
            {
                _logger.Debug(@"Channel {0} is private, its messages are not exported as email", channelId);
                return false;
            }

            return _userConfig.ObjectType is UserType.Group or UserType.ResourceAsFileSystem or UserType.TeamSite or UserType.Unknown &&
                   _userConfig.ProcessChannels && _config.ExportChannelMessageType is ExportChatMessage.PublicOnly or ExportChatMessage.ExportAll;
        }

        /// <summary>
        /// True only when all three hold: the channel has no destination URL, it is private, and
        /// email export may be excluded.
        /// </summary>
        private bool ChannelHasMissingInfoToBeConsideredAsDeleted(InternalChannelFileSystemInfo channel, bool emailWillBeExcluded)
        {
            return string.IsNullOrEmpty(channel.DestinationWebUrl) && channel.IsPrivate && emailWillBeExcluded;
        }

        /// <summary>
        /// Always false in direct Teams migration. Otherwise it needs a Group, TeamSite, Unknown,
        /// Document or TeamsDocument object type, channel processing enabled, and an export type of
        /// PrivateOnly or ExportAll.
        /// </summary>
        private bool Email_ExportMayBeExcluded()
        {
            if (_config.TeamsDirectMigration)
            {
                return false;
            }

            return _userConfig.ObjectType is UserType.Group or UserType.TeamSite or UserType.Unknown or UserType.Document or UserType.TeamsDocument &&
                   _userConfig.ProcessChannels && _config.ExportChannelMessageType is ExportChatMessage.PrivateOnly or ExportChatMessage.ExportAll;
        }

        /// <summary>
        /// Shows cache progress as the status text. For example, a value of 120 with complete false
        /// gives "Caching: 120", and the final call with complete true gives "Complete: 120".
        /// </summary>
        private void UpdateUserCacheStatus(int value, bool complete)
        {
            _stats.UpdateStatus(
                                string.Format($"{(complete ? @"Complete" : @"Caching")}: {value}"),
                                MigrationState.InProgress
                               );
        }
    }
}

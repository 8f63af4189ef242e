/*
 * Turns stored private chat rehydration entries into Teams group chats through Microsoft Graph,
 * and reuses a chat already tagged for an entry when one is known. The Configuration-based
 * constructor primes the Graph users cache. It then scans the chats of the user whose email
 * EmailAddressUtil.GetEmail builds from userId and ImportDomain, parsing a rehydration identifier
 * from the tail of recent message bodies into teamsChatIds. ImportRehydrationMessages loads each
 * entry by id, resolves its member emails to user ids, adds the user named by ExchangeWsAdminName,
 * and asks EnsureChatId for a chat id, which takes the map first and creates a chat otherwise.
 * Each outcome goes to a save method together with saveHistory, and failures are logged rather
 * than thrown.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.O365Group.Interfaces;
using mireza.Migration.SharePoint.O365Group.Service;
using Microsoft.Graph.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.SharePoint.O365Group
{
    /// <summary>
    /// Class TeamPrivateChatRehydrationMessageImporter.
    /// </summary>
    /// <seealso cref="O365Group.Interfaces.ITeamPrivateChatRehydrationMessageImporter" />
    public partial class TeamPrivateChatRehydrationMessageImporter : ITeamPrivateChatRehydrationMessageImporter
    {
        /// <summary>
        /// The logger
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(nameof(ITeamPrivateChatRehydrationMessageImporter));
        /// <summary>
        /// The configuration
        /// </summary>
        private readonly IConfigurationResolver configurationResolver;
        /// <summary>
        /// The graph service writer
        /// </summary>
        private readonly IGraphServiceWriter graphServiceWriter;
        /// <summary>
        /// The graph service reader
        /// </summary>
        private readonly IGraphServiceReader graphServiceReader;
        /// <summary>
        /// The teams message builder
        /// </summary>
        private readonly ITeamMessageBuilder teamsMessageBuilder;
        /// <summary>
        /// The internal object loader
        /// </summary>
        private readonly IInternalObjectLoader internalObjectLoader;
        /// <summary>
        /// The user statistics
        /// </summary>
        private readonly IUserStatistics userStatistics;
        /// <summary>
        /// The user identifier
        /// </summary>
        private readonly string userId;

        //// Scenario: Multiple conversations started for the same group with the same people.
        //// We will need to map the migration log id to the associated created chat.
        /// <summary>
        /// The migration chat ids map (Rehydration Message Id : [ Latest Exported Message Id : Powered Chat Id])
        /// </summary>
        private Dictionary<string, Tuple<string, string>> teamsChatIds = new Dictionary<string, Tuple<string, string>>();

        /// <summary>
        /// The database access
        /// </summary>
        private readonly IDbAccess dbAccess;

        /// <summary>
        /// Initializes a new instance of the <see cref="TeamPrivateChatRehydrationMessageImporter" /> class.
        /// </summary>
        /// <param name="configurationResolver">The configuration resolver.</param>
        /// <param name="graphServiceWriter">The graph service writer.</param>
        /// <param name="graphServiceReader">The graph service reader.</param>
        /// <param name="teamsMessageBuilder">The teams message builder.</param>
        /// <param name="internalObjectLoader">The internal object loader.</param>
        /// <param name="userStatistics">The user statistics.</param>
        /// <param name="dbAccess">The database access.</param>
        /// <param name="userId">The user identifier.</param>
        public TeamPrivateChatRehydrationMessageImporter(IConfigurationResolver configurationResolver, IGraphServiceWriter graphServiceWriter, IGraphServiceReader graphServiceReader, ITeamMessageBuilder teamsMessageBuilder, IInternalObjectLoader internalObjectLoader, IUserStatistics userStatistics, IDbAccess dbAccess, string userId)
        {
            // Every dependency comes from the caller. Unlike the Configuration constructor, this
            // one calls neither InitialiseUsersCache nor InitialiseMigratedChats, so teamsChatIds
            // stays empty and every entry that reaches EnsureChatId leads to a CreateChat call.
            // userId must be non-empty.
            ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));
            ThrowIf.Argument.IsNull(graphServiceWriter, nameof(graphServiceWriter));
            ThrowIf.Argument.IsNull(graphServiceReader, nameof(graphServiceReader));
            ThrowIf.Argument.IsNull(teamsMessageBuilder, nameof(teamsMessageBuilder));
            ThrowIf.Argument.IsNull(internalObjectLoader, nameof(internalObjectLoader));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsNull(dbAccess, nameof(dbAccess));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            this.configurationResolver = configurationResolver;
            this.graphServiceWriter = graphServiceWriter;
            this.graphServiceReader = graphServiceReader;
            this.teamsMessageBuilder = teamsMessageBuilder;
            this.internalObjectLoader = internalObjectLoader;
            this.userStatistics = userStatistics;
            this.dbAccess = dbAccess;
            this.userId = userId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TeamPrivateChatRehydrationMessageImporter"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="userStatistics">The user statistics.</param>
        public TeamPrivateChatRehydrationMessageImporter(Configuration configuration, string userId, IUserStatistics userStatistics)
        {
            // The order below matters. The reader is created and InitialiseUsersCache is called on
            // it before InitialiseMigratedChats, which reads AllUsers. InitialiseMigratedChats
            // comes last because it needs the resolver, the reader, teamsMessageBuilder and userId
            // to be set.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            this.userId = userId;
            this.configurationResolver = new ConfigurationResolver(configuration, false);
            this.userStatistics = userStatistics;
            IGraphServiceFactory factory = new GraphServiceFactory();
            this.graphServiceWriter = factory.CreateServiceWriter(this.configurationResolver);
            this.graphServiceReader = factory.CreateServiceReader(this.configurationResolver);
            this.graphServiceReader.InitialiseUsersCache(this.userId);
            this.teamsMessageBuilder = new TeamMessageBuilder();
            this.internalObjectLoader = new InternalObjectLoader();
            this.dbAccess = DbAccessFactory.Create(configuration, typeof(InternalPrivateChatRehydrationMessage), this.userId, true);
            this.InitialiseMigratedChats();
        }

        /// <summary>
        /// Imports the rehydration messages.
        /// </summary>
        /// <param name="exportedIds">The exported ids.</param>
        /// <param name="saveHistory">if set to <c>true</c> [save history].</param>
        public void ImportRehydrationMessages(List<string> exportedIds, bool saveHistory = true)
        {
            // There are two levels of try. The outer one ends the whole call on a failure outside
            // the loop; for example, a null exportedIds list makes the foreach throw. The inner
            // one logs a failing entry and moves on to the next.
            try
            {
                ITeamMessageBuilder teamsMessageBuilder = new TeamMessageBuilder();
                string exchangeAdminName = this.configurationResolver.Configuration.ExchangeWsAdminName;
                // The admin is resolved once per call. If it does not resolve, no entry is
                // processed at all, because the admin is added as a member of every chat requested
                // below.
                string adminUserId = TeamsUserResolver.ResolveUserIdByEmail(this.configurationResolver.Configuration, exchangeAdminName, this.graphServiceReader.AllUsers, false);
                if (string.IsNullOrEmpty(adminUserId))
                {
                    Logger.Error("Unable to resolve group user identifier : {0}", exchangeAdminName);
                    return;
                }

                foreach (string importId in exportedIds)
                {
                    try
                    {
                        // An entry that loads as null is passed over with no log and no save call.
                        InternalPrivateChatRehydrationMessage rehydrationMessage = this.internalObjectLoader.Load<InternalPrivateChatRehydrationMessage>(importId, this.configurationResolver.Configuration, this.userId);
                        if (rehydrationMessage != null)
                        {
                            Logger.Trace("Chat migration {0}", rehydrationMessage.ChatName);
                            // An entry with no message ids is only logged; neither save method is
                            // called for it.
                            if (!rehydrationMessage.MessageIDs.Any())
                            {
                                Logger.Error($"Unable to find export id : {rehydrationMessage.Id}");
                                continue;
                            }

                            // A null or empty member list is recorded through
                            // SaveSkippedPrivateChatRehydration, unlike the missing-ids case
                            // above.
                            if (rehydrationMessage.ConversationMemberEmails == null || !rehydrationMessage.ConversationMemberEmails.Any())
                            {
                                Logger.Trace("Skipping creating private chat for empty members list {0} - export id {1}", rehydrationMessage.ChatName, rehydrationMessage.Id);
                                this.SaveSkippedPrivateChatRehydration(rehydrationMessage, "Skipping creating private chat for empty members list " + rehydrationMessage.ChatName + " - export id " + rehydrationMessage.Id + " not found in rehydration history, marking as complete", saveHistory);
                                continue;
                            }

                            // Members that fail to resolve are dropped. When none resolve, the
                            // entry is only warned about and no save method is called.
                            List<string> userIds = this.ResolveMembersSet(rehydrationMessage.ConversationMemberEmails, rehydrationMessage);
                            if (userIds == null || !userIds.Any())
                            {
                                Logger.Warn("Skipping creating private chat for target members failed to resolve {0} - export id {1}", rehydrationMessage.ChatName, rehydrationMessage.Id);
                                continue;
                            }

                            // The count is checked before the admin is added, so the source
                            // members alone must resolve to at least two distinct ids. Example:
                            // with emails a, b and c where only a resolves, userIds has one id and
                            // the entry is saved as skipped, even though adding the admin would
                            // make two.
                            if (userIds.Count < 2)
                            {
                                Logger.Trace("Skipping creating private chat for target members set for {0}:{1}", rehydrationMessage.ChatName, rehydrationMessage.Id);
                                this.SaveSkippedPrivateChatRehydration(rehydrationMessage, "Skipping creating private chat for target members set " + rehydrationMessage.ChatName + " - export id " + rehydrationMessage.Id + " not found in rehydration history, marking as complete", saveHistory);
                                continue;
                            }

                            // When ChatName is empty, the chat name becomes the sorted display
                            // names of the members, as built by ResolveCsvParticipants.
                            var chatName = string.IsNullOrEmpty(rehydrationMessage.ChatName) ? this.ResolveCsvParticipants(rehydrationMessage.ConversationMemberEmails) : rehydrationMessage.ChatName;
                            if (!userIds.Contains(adminUserId))
                            {
                                userIds.Add(adminUserId);
                            }

                            // The entry id is the key that EnsureChatId looks up in teamsChatIds.
                            // The last MessageIDs element is taken as the latest exported message,
                            // and the chat type at this only call is Group.
                            string powerRehydratedmigrationChatId = rehydrationMessage.Id;
                            string latestMigratedChatId = rehydrationMessage.MessageIDs.Last();
                            string chatId = this.EnsureChatId(chatName, powerRehydratedmigrationChatId, latestMigratedChatId, TeamsPrivateChatType.Group, userIds);
                            // An empty id means no mapped chat existed and CreateChat returned
                            // null or threw. In that case the entry is saved as skipped with an
                            // empty reason.
                            if (!string.IsNullOrEmpty(chatId))
                            {
                                this.SaveNewPrivateChatRehydration(rehydrationMessage, chatId, saveHistory);
                            }
                            else
                            {
                                this.SaveSkippedPrivateChatRehydration(rehydrationMessage, string.Empty, saveHistory);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Failed to import private chat rehydration for entry {0}", importId);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Failed to import private chat rehydration data chunk");
            }
        }

        /// <summary>
        /// Resolves the members set.
        /// </summary>
        /// <param name="emails">The emails.</param>
        /// <param name="rehydrationMessage">The rehydration message.</param>
        /// <returns>List&lt;System.String&gt;.</returns>
        private List<string> ResolveMembersSet(List<string> emails, InternalPrivateChatRehydrationMessage rehydrationMessage)
        {
            // The list starts empty, and duplicates are removed only by the Distinct at the end.
            // Example: two emails that both resolve to id u1 plus one that resolves to u2 give
            // [u1, u2].
            List<string> returnSet = new HashSet<string>().ToList();
            if (emails == null || !emails.Any())
            {
                return returnSet;
            }

            try
            {
                foreach (string email in emails)
                {
                    // An email that fails to resolve is logged and left out rather than failing
                    // the whole set.
                    var userId = TeamsUserResolver.ResolveUserIdByEmail(this.configurationResolver.Configuration, email, this.graphServiceReader.AllUsers, true);
                    if (string.IsNullOrEmpty(userId))
                    {
                        Logger.Warn("Unable to resolve user id for email {0} when checking {1}:{2} members", email, rehydrationMessage.ChatName, rehydrationMessage.Id);
                        continue;
                    }

                    returnSet.Add(userId);
                }
            }
            catch (Exception ex)
            {
                // If a lookup throws, the ids resolved before it are still returned,
                // de-duplicated.
                Logger.Error(ex, "Failed to resolve user ids by email");
            }

            return returnSet.Distinct().ToList();
        }

        /// <summary>
        /// Gets the Powered rehydrated chat ids.
        /// </summary>
        private void InitialiseMigratedChats()
        {
            // This is the only code here that adds to teamsChatIds, so it decides which entries
            // EnsureChatId treats as already having a chat.
            Logger.Trace("Getting migrated chat Ids...");
            try
            {
                var PowerRehydratedadminUserEmail = EmailAddressUtil.GetEmail(this.userId, this.configurationResolver.Configuration.ImportDomain);
                var PowerRehydratedadminuserid = TeamsUserResolver.ResolveUserIdByEmail(
                    this.configurationResolver.Configuration, PowerRehydratedadminUserEmail, this.graphServiceReader.AllUsers, true);
                var PowerRehydratedChats = this.graphServiceReader.ListChats(PowerRehydratedadminuserid);
                foreach (var chat in PowerRehydratedChats)
                {
                    var chatId = chat.Id;
                    // Only the 50 messages returned per chat are examined, so a chat whose
                    // identifying message is older than those stays unmapped.
                    var messages = this.graphServiceReader.GetLatestChatMessages(chatId, 50);
                    if (messages != null && messages.Any())
                    {
                        foreach (var message in messages)
                        {
                            if (message.Body != null && !string.IsNullOrEmpty(message.Body.Content))
                            {
                                var body = message.Body.Content;
                                // Only the tail of the body is parsed. A 1200-character body
                                // yields characters 700 to 1199, while a body shorter than 500
                                // characters is used whole.
                                string fetchHint = body.Length < 500 ? body : body.Substring(body.Length - 500);
                                var rehydrationBlock = teamsMessageBuilder.ParsePrivateChatRehydrationMessageIdentifier(fetchHint);
                                // The first chat listed for a rehydration id wins; a later chat
                                // with the same id stops its own scan without replacing the entry.
                                // Within one chat, the first message that parses ends the scan
                                // either way, and messages that do not parse are passed over.
                                if (rehydrationBlock != null && teamsChatIds.Keys.Contains(rehydrationBlock.RehydrationMessageId))
                                {
                                    break;
                                }

                                if (rehydrationBlock != null)
                                {
                                    this.teamsChatIds.Add(rehydrationBlock.RehydrationMessageId, new Tuple<string, string>(rehydrationBlock.LatestMessageEntryId, chatId));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the scan but keeps the entries already added, so the map can be
                // partial.
                Logger.Error(ex, "Failed to get migrated chats!");
            }
        }

        /// <summary>
        /// Creates the powered chat.
        /// </summary>
        /// <param name="privateChatName">Name of the private chat.</param>
        /// <param name="exportedChatMigrationId">The exported chat migration identifier.</param>
        /// <param name="latestMigratedChatId">The latest migrated chat identifier.</param>
        /// <param name="poweredChatType">Type of the Powered chat.</param>
        /// <param name="userIds">The user ids.</param>
        /// <returns>System.String.</returns>
        private string EnsureChatId(string privateChatName, string exportedChatMigrationId, string latestMigratedChatId, TeamsPrivateChatType poweredChatType, List<string> userIds)
        {
            // Returns the mapped chat id for the entry when teamsChatIds has one, and otherwise
            // the id of a chat created from userIds. An empty string comes back for no members, a
            // null chat or any exception.
            Logger.Trace(string.Format(Constants.MigrationTracePoweredInfoMessage, nameof(this.EnsureChatId), privateChatName, poweredChatType));

            var resultChatId = string.Empty;
            if (userIds == null || !userIds.Any())
            {
                Logger.Warn($"Cannot resolve chat without user ids specified...");
                return string.Empty;
            }

            try
            {
                // Only group chats keep a name; every other type is created with an empty name.
                if (poweredChatType != TeamsPrivateChatType.Group)
                {
                    privateChatName = string.Empty;
                }

                if (this.teamsChatIds.Keys.Contains(exportedChatMigrationId))
                {
                    resultChatId = this.teamsChatIds[exportedChatMigrationId].Item2;
                }

                // A mapped id that is empty also falls through to creation. A newly created chat
                // id is not added to teamsChatIds here.
                if (string.IsNullOrEmpty(resultChatId))
                {
                    var chat = this.graphServiceWriter.CreateChat(poweredChatType, privateChatName, userIds);
                    if (chat != null)
                    {
                        resultChatId = chat.Id;
                        Logger.Trace($"Created {poweredChatType} chat {privateChatName} - {resultChatId}");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to EnsureChatId");
            }

            return resultChatId;
        }

        /// <summary>
        /// Resolves the CSV participants.
        /// </summary>
        /// <param name="csvList">The CSV list.</param>
        /// <returns>System.String.</returns>
        private string ResolveCsvParticipants(List<string> csvList)
        {
            // Names are sorted with the default string comparison and joined with ", ". Example:
            // resolved names "Zoe Li" and "Adam Ng" give "Adam Ng, Zoe Li". Emails without a
            // resolved name are left out, so if none resolve the result is an empty string.
            if (csvList == null || !csvList.Any())
            {
                return string.Empty;
            }

            List<string> names = new List<string>(csvList.Count);
            foreach (var email in csvList)
            {
                string name = TeamsUserResolver.ResolveUserNameByEmail(this.configurationResolver.Configuration, email, this.graphServiceReader.AllUsers, false);
                if (!string.IsNullOrEmpty(name))
                {
                    names.Add(name);
                }
            }

            return string.Join(", ", names.OrderBy(p => p));
        }
    }
}

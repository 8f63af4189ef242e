/*
 * Creates and updates Microsoft Graph resources for a migration: Microsoft 365 groups, teams,
 * channels, channel members, chats, messages, Planner plans, buckets and tasks, and channel tabs.
 * Almost every method checks its arguments, then runs one Graph request through
 * TaskHelper.ExecuteSyncTask and gets the result back synchronously. Each request carries an
 * option built by CreateRetryOption with an operation label. Most calls use the application
 * client; CreateChannelMessage, CreateChat and CreateChatMessage use the delegated client. Two
 * methods read the raw Location header to find the id of what they created, and
 * CreateChannelWithAsyncOperation polls a Teams async operation until it finishes. The only shared
 * state is the static logger.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common.Interfaces;
using mireza.Migration.SharePoint.Exceptions;
using mireza.Migration.SharePoint.O365Group;
using Microsoft.Graph;
using Microsoft.Graph.Groups.Item;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using MoreLinq;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Channel = mireza.Migration.Core.Channel;
using ChannelMember = mireza.Migration.Core.ChannelMember;
using Team = Microsoft.Graph.Models.Team;

namespace mireza.Migration.SharePoint.Common
{
    internal sealed partial class GraphServiceWriter : GraphClientBase, IGraphServiceWriter
    {
        /// <summary>
        /// Passes the configuration resolver on to the base class; the writer sets no instance
        /// state of its own, so one instance can serve any number of calls.
        /// </summary>
        public GraphServiceWriter(IConfigurationResolver configurationResolver) : base(configurationResolver)
        {
        }

        /// <summary>
        /// Static logger on the Services log. Failures are usually logged here and rethrown.
        /// CreateChatMessage and AddChannelConversationMembersBatch instead turn a failure into a
        /// null or into a result entry, so nothing is thrown to the caller.
        /// </summary>
        private static readonly NLog.Logger Logger = LogManager.GetLogger(LogNames.Services);

        #region Group

        /// <summary>
        /// Adds a user to a group by posting a directory reference to
        /// groups/{groupId}/members/$ref. Empty arguments are rejected before any request is made.
        /// expectedHttpStatusCodes is passed unchanged to CreateRetryOption as its third argument.
        /// </summary>
        public void AddGroupMember(Guid groupId, string userId, List<HttpStatusCode> expectedHttpStatusCodes = null)
        {
            ThrowIf.Argument.IsEmpty(userId, "userId");
            ThrowIf.Argument.IsEmpty(groupId, "groupId");
            // Graph adds members by reference, so the body carries only an @odata.id. That id is
            // formed by appending userId directly to GraphBaseUrl, with no separator added here.
            var refOjbect = new ReferenceCreate
            {
                OdataId = GraphBaseUrl + userId
            };
            // The lambda is handed to ExecuteSyncTask, which runs the POST and waits for it. The
            // request configuration replaces the option list with just the retry option.
            TaskHelper.ExecuteSyncTask(() => GetApplicationClient().Groups[groupId.ToString()].Members.Ref.PostAsync(refOjbect, (requestConfiguration) =>
            {
                requestConfiguration.Options = new List<IRequestOption>
                {
                   CreateRetryOption("AddGroupMember", 10, expectedHttpStatusCodes, null)
                };

            }));
        }

        /// <summary>
        /// Same reference POST as AddGroupMember, but against the owners collection. Ownership and
        /// membership are separate references, so making a user an owner does not make that user a
        /// member here.
        /// </summary>
        public void AddGroupOwner(Guid groupId, string userId, List<HttpStatusCode> expectedHttpStatusCodes = null)
        {
            ThrowIf.Argument.IsEmpty(userId, "userId");
            ThrowIf.Argument.IsEmpty(groupId, "groupId");
            var refOjbect = new ReferenceCreate
            {
                OdataId = GraphBaseUrl + userId
            };
            TaskHelper.ExecuteSyncTask(() => GetApplicationClient().Groups[groupId.ToString()].Owners.Ref.PostAsync(refOjbect, (requestConfiguration) =>
            {
                requestConfiguration.Options = new List<IRequestOption>
                {
                   CreateRetryOption("AddGroupOwner", 10, expectedHttpStatusCodes, null)
                };
            }));
        }

        /// <summary>
        /// Deletes only the membership reference at members/{userId}/$ref. The user object itself
        /// is untouched.
        /// </summary>
        public void RemoveGroupMember(Guid groupId, string userId)
        {
            ThrowIf.Argument.IsEmpty(userId, "userId");
            ThrowIf.Argument.IsEmpty(groupId, "groupId");

            TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Groups[groupId.ToString()].Members[userId].Ref.DeleteAsync((requestConfiguration) =>
                {
                    requestConfiguration.Options = new List<IRequestOption>
                    {
                        CreateRetryOption("RemoveGroupMember", 10, null, null)
                    };
                })
            );
        }

        /// <summary>
        /// Takes userId before groupId, the reverse of the other group methods. Because the two
        /// parameters have different types, swapped arguments fail at compile time rather than at
        /// run time.
        /// </summary>
        public void RemoveGroupOwner(string userId, Guid groupId)
        {
            ThrowIf.Argument.IsEmpty(userId, "userId");
            ThrowIf.Argument.IsEmpty(groupId, "groupId");

            TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Groups[groupId.ToString()].Owners[userId].Ref
                .DeleteAsync((requestConfiguration) =>
                {
                    requestConfiguration.Options = new List<IRequestOption>
                    {
                        CreateRetryOption("RemoveGroupOwner", 10, null, null)
                    };
                })
            );

        }

        /// <summary>
        /// Creates a Microsoft 365 group from the internal model and stores the new id back on the
        /// model. A null spGroup or an empty Name is rejected before any request is made.
        /// </summary>
        public void CreateGroup(InternalO365Group spGroup, Dictionary<string, object> additionalData)
        {
            ThrowIf.Argument.IsNull(spGroup, "group");
            if (string.IsNullOrEmpty(spGroup.Name))
            {
                throw new O365ImporterException(CoreResources.MigratorWriter_GroupNameIsMissing);
            }
            // Unified in GroupTypes, with MailEnabled true and SecurityEnabled false, is the Graph
            // combination for a Microsoft 365 group. The mail nickname is taken by
            // StringUtil.GetEmailNamePart from ImportId, not from Name. additionalData is attached
            // as it is, so callers can send extra properties in the same request.
            var graphGroup = new Group
            {
                DisplayName = spGroup.Name,
                MailNickname = StringUtil.GetEmailNamePart(spGroup.ImportId),
                Visibility = spGroup.Visibility,
                SecurityEnabled = false,
                MailEnabled = true,
                GroupTypes = new List<string> { "Unified" },
                AdditionalData = additionalData
            };
            // Description is only assigned when it is non-empty. Otherwise it stays null and is
            // left out of the serialized body instead of being sent as an empty string.
            if (!string.IsNullOrEmpty(spGroup.Description))
            {
                graphGroup.Description = spGroup.Description;
            }

            var response =
                TaskHelper.ExecuteSyncTask(() =>
                    GetApplicationClient().Groups.PostAsync(graphGroup, (requestConfiguration) =>
                    {
                        requestConfiguration.Options = new List<IRequestOption>
                        {
                            CreateRetryOption("CreateGroup", 10, null, null)
                        };


                    })
                );

            // Callers read spGroup.GroupId after this call to find the new group. Guid.Parse
            // throws FormatException if response.Id is not a GUID string.
            spGroup.GroupId = Guid.Parse(response.Id);
        }

        /// <summary>
        /// Turns an existing group into a team with a PUT to groups/{id}/team. The body is an empty
        /// Team, so Graph applies its default settings, and the Team that Graph returns is passed
        /// back.
        /// </summary>
        public Team CreateTeamFromGroup(Guid groupId)
        {
            ThrowIf.Argument.IsEmpty(groupId, "groupId");
            var team = new Team();
            return TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Groups[groupId.ToString()].Team
                .PutAsync(team, (requestConfiguration) =>
                {
                    requestConfiguration.Options = new List<IRequestOption>
                    {
                        CreateRetryOption("CreateTeamFromGroup", 10, null, null)
                    };
                })
            );
        }
        #endregion

        #region Channel
        /// <summary>
        /// groupId is used as the team id in Teams[...], so the group must already have a team, for
        /// example one made by CreateTeamFromGroup. The request body comes from the private
        /// GetChannel, shaped by createOnlyMembership.
        /// </summary>
        public Channel CreateChannel(Guid groupId, Channel internalChannel, bool createOnlyMembership, List<HttpStatusCode> expectedHttpStatusCodes)
        {
            ThrowIf.Argument.IsEmpty(groupId, "groupId");
            ThrowIf.Argument.IsNull(internalChannel, "teams_Channel");
            var channel = GetChannel(internalChannel, createOnlyMembership);
            // The Graph channel in the response is converted into the internal Channel by
            // O365GroupHelper.BuildChannel before it is returned.
            var group = O365GroupHelper.BuildChannel(TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Teams[groupId.ToString()].Channels.PostAsync(channel, (requestConfiguration) =>
                {
                    requestConfiguration.Options = new List<IRequestOption>
                    {
                        CreateRetryOption("CreateChannel", 10, expectedHttpStatusCodes, null)
                    };
                })
            ));
            return group;
        }

        /// <summary>
        /// Builds one of two request bodies. When createOnlyMembership is false, the body carries
        /// members and a membership type. When it is true, it carries no members and is marked with
        /// a migration creation option and the source creation time. Description, DisplayName and
        /// IsFavoriteByDefault are copied in both cases.
        /// </summary>
        private static Microsoft.Graph.Models.Channel GetChannel(Channel internalChannel, bool createOnlyMembership)
        {
            var microsoftOwners = new List<ConversationMember>();
            if (!createOnlyMembership)
            {
                // Each internal member becomes an AadUserConversationMember with its roles. Its
                // UserOdataBind value is stored under the telemetry property name followed by
                // "@odata.bind". If ChannelMembers or any member's Roles is null, this loop
                // throws.
                foreach (var teams_channelMember in internalChannel.ChannelMembers)
                {
                    microsoftOwners.Add(new AadUserConversationMember
                    {
                        Roles = teams_channelMember.Roles.ToList(),
                        AdditionalData = new Dictionary<string, object>
                                {
                                    {TeamsTelemetryHelper.TelemetryAdditionalDataPropertyName + "@odata.bind",teams_channelMember.UserOdataBind}
                                }
                    });
                }
            }

            var channel = new Microsoft.Graph.Models.Channel
            {
                Description = internalChannel.Description,
                DisplayName = internalChannel.DisplayName,
                IsFavoriteByDefault = internalChannel.IsFavoriteByDefault
            };

            // Members and MembershipType are set only in this branch, so the migration-shaped body
            // never lists members. The membership type is mapped by
            // O365GroupHelper.GetChannelType.
            if (!createOnlyMembership)
            {
                channel.Members = microsoftOwners;
                channel.MembershipType = O365GroupHelper.GetChannelType(internalChannel.MembershipType);
                return channel;
            }

            // The source creation time is converted to UTC and stays null when the source has
            // none. The additional-data entry sets creationOptions to "migration".
            channel.CreatedDateTime = internalChannel.CreatedDateTime?.UtcDateTime;
            channel.AdditionalData = new Dictionary<string, object>
            {
                {TeamsTelemetryHelper.TelemetryAdditionalDataPropertyName + "@microsoft.graph.creationOptions", "migration" }
            };
            return channel;

        }

        public (ChannelMember, string) UpdateChannelMember(Guid groupId, string channelId, ChannelMember member, List<HttpStatusCode> expectedHttpStatusCodes = null)
        {
            ThrowIf.Argument.IsNull(groupId, "groupId");
            ThrowIf.Argument.IsNull(channelId, "channelId");
            ThrowIf.Argument.IsNull(member, "channel");
            // The member is bound by UserOdataBind under the same "@odata.bind" key that
            // GetChannel uses, and all of its roles are copied.
            var aadUserConversationMember = new AadUserConversationMember
            {
                Roles = member.Roles.ToList(),
                AdditionalData = new Dictionary<string, object>
                {
                    {TeamsTelemetryHelper.TelemetryAdditionalDataPropertyName + "@odata.bind", member.UserOdataBind}
                }
            };

            var channelMember = TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Teams[groupId.ToString()].Channels[channelId].Members
                    .PostAsync(aadUserConversationMember, requestConfiguration =>
                    {
                        requestConfiguration.Options = new List<IRequestOption>
                        {
                            CreateRetryOption("UpdateChannelMember", 10, expectedHttpStatusCodes, null),
                        };

                    })
            );

            string responseId = null;
            // The ?. together with == true makes a null response count as having no id. When the
            // key exists, its value becomes the second tuple item; otherwise that item stays null.
            if (channelMember?.AdditionalData.ContainsKey("@odata.id") == true)
            {
                responseId = channelMember.AdditionalData["@odata.id"]?.ToString();
            }
            return (O365GroupHelper.BuildChannelMember(channelMember), responseId);
        }

        /// <summary>
        /// Posts a normal channel message through the delegated client, so it is sent in that
        /// client's user context. Migration-mode imports go through
        /// CreateChannelMessageInMigrationMode instead. groupId doubles as the team id.
        /// </summary>
        public ChatMessage CreateChannelMessage(Guid groupId, string channelId, ChatMessage channelMessage)
        {
            ThrowIf.Argument.IsEmpty(groupId, "groupId");
            ThrowIf.Argument.IsEmpty(channelId, "channelId");
            ThrowIf.Argument.IsNull(channelMessage, "channelMessage");
            var result = TaskHelper.ExecuteSyncTask(() =>
                GetDelegatedClient().Teams[groupId.ToString()].Channels[channelId].Messages.PostAsync(channelMessage, (requestConfiguration) =>
                {
                    requestConfiguration.Options = new List<IRequestOption>
                    {
                        CreateRetryOption("CreateChannelMessage", 10, null, null)
                    };
                })

            );

            return result;
        }


        /// <summary>
        /// Imports a message into a channel with the application client. With isReply true, the
        /// message is posted as a reply under an existing message; otherwise it is posted as a new
        /// top-level message. The retry label includes channelId.
        /// </summary>
        public ChatMessage CreateChannelMessageInMigrationMode(Guid groupId, string channelId, ChatMessage channelMessage, bool isReply = false)
        {
            ThrowIf.Argument.IsEmpty(groupId, "groupId");
            ThrowIf.Argument.IsEmpty(channelId, "channelId");
            ThrowIf.Argument.IsNull(channelMessage, "channelMessage");

            try
            {
                if (isReply)
                {
                    // The reply path is Messages[ReplyToId].Replies, so channelMessage.ReplyToId
                    // must hold the parent message id whenever isReply is true. The same object is
                    // also sent as the request body.
                    return TaskHelper.ExecuteSyncTask(() =>
                        GetApplicationClient().Teams[groupId.ToString()].Channels[channelId].Messages[channelMessage.ReplyToId].Replies.PostAsync(channelMessage, (requestConfiguration) =>
                        {
                            requestConfiguration.Options = new List<IRequestOption>
                            {
                                CreateRetryOption("CreateChannelMessageReply " + channelId, 10, null, null)
                            };
                        })

                    );
                }
                else
                {
                    return TaskHelper.ExecuteSyncTask(() =>
                    GetApplicationClient().Teams[groupId.ToString()].Channels[channelId].Messages.PostAsync(channelMessage, (requestConfiguration) =>
                    {
                        requestConfiguration.Options = new List<IRequestOption>
                        {
                            CreateRetryOption("CreateChannelMessageInMigrationMode " + channelId, 10, null, null)
                        };
                    })

                    );
                }
            }
            catch (Exception ex)
            {
                // Both ids are logged, and the bare throw rethrows the original exception with its
                // stack trace intact.
                Logger.Error(ex, $"=> Error creating message [{channelId}] in channel [{groupId}]. {ex.Message}");
                throw;
            }
        }
        #endregion


        #region Chat
        /// <summary>
        /// Creates a chat through the delegated client. Every listed user is added with the owner
        /// role. For group chats a topic can also be set.
        /// </summary>
        public Chat CreateChat(TeamsPrivateChatType type, string chatTopic, List<string> members)
        {
            ThrowIf.Argument.IsNull(type, "type");
            ThrowIf.Argument.IsNull(members, "members");
            // (ChatType)type converts by numeric value, so each TeamsPrivateChatType value must
            // match the Graph ChatType value with the same meaning.
            var chat = new Chat
            {
                ChatType = (ChatType)type,
                Members = new List<ConversationMember>()
            };
            // The topic is applied only to group chats, and only when it is non-empty; for any
            // other chat type chatTopic is ignored.
            if (type == TeamsPrivateChatType.Group && !string.IsNullOrEmpty(chatTopic))
                chat.Topic = chatTopic;
            foreach (var member in members)
            {
                // Each entry in members is put unchanged into users('{0}'), so the entry must be a
                // key that users(...) accepts. An empty members list sends a chat with no members.
                string dataBind = string.Format("https://graph.microsoft.com/v1.0/users('{0}')", member);
                chat.Members.Add(
                    new AadUserConversationMember
                    {
                        Roles = new List<string> { "owner" },
                        AdditionalData = new Dictionary<string, object>
                        {
                            {TeamsTelemetryHelper.TelemetryAdditionalDataPropertyName + "@odata.bind",  dataBind}
                        }
                    }
                );
            }
            return TaskHelper.ExecuteSyncTask(() =>
                GetDelegatedClient().Chats.PostAsync(chat, (requestConfiguration) =>
                {
                    requestConfiguration.Options = new List<IRequestOption>
                    {
                        CreateRetryOption("CreateChat", 10, null, null)
                    };
                })
            );

        }

        /// <summary>
        /// Posts one message to a chat through the delegated client. This method never throws: any
        /// failure is logged and null is returned.
        /// </summary>
        public ChatMessage CreateChatMessage(string chatId, string content, BodyType bodyContentType)
        {
            try
            {
                // The argument checks sit inside the try, so a null chatId or empty content is
                // also logged and turned into null instead of reaching the caller. Callers must
                // check for null.
                ThrowIf.Argument.IsNull(chatId, "chatId");
                ThrowIf.Argument.IsEmpty(content, "content");
                var message = new ChatMessage
                {
                    Body = new ItemBody
                    {
                        Content = content,
                        ContentType = bodyContentType
                    }
                };
                return TaskHelper.ExecuteSyncTask(() =>
                    GetDelegatedClient().Chats[chatId].Messages.PostAsync(message, (requestConfiguration) =>
                    {
                        requestConfiguration.Options = new List<IRequestOption>
                        {
                            CreateRetryOption("CreateChatMessage", 10, null, null)
                        };
                    })
                );
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Error importing chatMessage");
                return null;
            }

        }

        #endregion


        #region Team or Team (O365Group) updates

        /// <summary>
        /// Sends the given Team as a PATCH to teams/{teamId} and returns Graph's response. Only
        /// properties set on the passed object are serialized, so unset ones are left unchanged.
        /// </summary>
        public Team UpdateTeam(Guid teamId, Team team)
        {
            ThrowIf.Argument.IsEmpty(teamId, "teamId");
            ThrowIf.Argument.IsNull(team, "team_Instance");
            return TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Teams[teamId.ToString()].PatchAsync(team, (requestConfiguration) =>
                {
                    requestConfiguration.Options = new List<IRequestOption>
                    {
                        CreateRetryOption("UpdateTeam", 10, null, null),
                    };
                })
                );
        }

        /// <summary>
        /// Sends a PATCH to groups/{groupId} with the given Group. Here expectedHttpStatusCodes is
        /// passed to CreateRetryOption as the fourth argument, not the third as in the other
        /// methods.
        /// </summary>
        public Group UpdateGroup(Guid groupId, Group group, List<HttpStatusCode> expectedHttpStatusCodes = null)
        {
            ThrowIf.Argument.IsEmpty(groupId, "groupId");
            ThrowIf.Argument.IsNull(group, "group");

            return TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Groups[groupId.ToString()].PatchAsync(group, (requestConfiguration) =>
                {
                    requestConfiguration.Options = new List<IRequestOption>
                    {
                        CreateRetryOption("UpdateGroup", 10, null, expectedHttpStatusCodes)
                    };
                })
            );
        }

        /// <summary>
        /// Posts completeMigration for a team created by CreateTeamInMigrationMode. Any failure is
        /// logged with the team id and rethrown.
        /// </summary>
        public void CompleteTeamMigration(Guid teamId)
        {
            ThrowIf.Argument.IsEmpty(teamId, "teamId");
            try
            {
                TaskHelper.ExecuteSyncTask(() =>
                    GetApplicationClient().Teams[teamId.ToString()].CompleteMigration.PostAsync((requestConfiguration) =>
                    {
                        requestConfiguration.Options = new List<IRequestOption>
                        {
                            CreateRetryOption("CompleteTeamMigration", 10, null, null)
                        };
                    })
                );
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Can't finalize team migration mode with id = '{teamId}' for the team on 'TeamChildItemHelper.CompleteTeamMigration'");
                throw;
            }

        }

        /// <summary>
        /// Posts completeMigration for one channel. The case where Graph rejects a channel with no
        /// messages is treated as non-fatal.
        /// </summary>
        public void CompleteChannelMigration(Guid teamId, string channelId)
        {
            ThrowIf.Argument.IsEmpty(teamId, "teamId");
            ThrowIf.Argument.IsEmpty(teamId, "channelId");
            try
            {
                TaskHelper.ExecuteSyncTask(() =>
                    GetApplicationClient().Teams[teamId.ToString()].Channels[channelId].CompleteMigration.PostAsync((requestConfiguration) =>
                    {
                        requestConfiguration.Options = new List<IRequestOption>
                        {
                            CreateRetryOption("CompleteChannelMigration", 10, null, null)
                        };
                    })
                );
            }
            catch (Exception ex)
            {
                // The exception text is matched as an exact substring. A channel with no messages
                // is logged at Info and the method returns normally, while every other error is
                // logged and rethrown.
                if (ex.Message.Contains("The channel must contain at least one message"))
                {
                    Logger.Info("Can't complete migration mode for the channel =  {0}, as this channel has no messages", channelId);
                }
                else
                {
                    Logger.Error(ex, $"Can't finalize channel migration mode for = '{channelId}' for the channel on 'TeamChildItemHelper.CompleteChannelMigration'");
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates a team in migration mode, reads its new id from the Location header, then
        /// fetches the backing group to return its mail address through mailbox. Any failure is
        /// logged with the display name and rethrown.
        /// </summary>
        public string CreateTeamInMigrationMode(DateTimeOffset? createdDateTime, string displayName, out string mailbox)
        {
            try
            {
                // mailbox starts as an empty string. On success it is replaced with the group's
                // Mail, which can be null.
                mailbox = string.Empty;
                // The two additional-data entries set teamCreationMode to "migration" and declare
                // its @odata.type. createdDateTime is passed through unchanged, and null leaves it
                // unset.
                var team = new Team
                {
                    DisplayName = displayName,
                    CreatedDateTime = createdDateTime,
                    AdditionalData = new Dictionary<string, object>
                        {
                            {TeamsTelemetryHelper.TelemetryAdditionalDataPropertyName + "@microsoft.graph.teamCreationMode@odata.type", "#microsoft.graph.teamCreationMode"},
                            {TeamsTelemetryHelper.TelemetryAdditionalDataPropertyName + "@microsoft.graph.teamCreationMode",  "migration"}
                        }
                };

                // Registering a NativeResponseHandler through ResponseHandlerOption makes the SDK
                // hand the raw HttpResponseMessage to the handler instead of a parsed model. That
                // is why the PostAsync result is ignored and the headers are read from
                // location.Value.
                var location = new NativeResponseHandler();
                TaskHelper.ExecuteSyncTask(() =>
                    GetApplicationClient().Teams.PostAsync(team, (requestConfiguration) =>
                    {
                        // The retry option is given BadRequest and NotFound as its expected-status
                        // list, alongside the response handler option.
                        requestConfiguration.Options = new List<IRequestOption>
                        {
                            CreateRetryOption("CreateWithLocation", 10, new List<HttpStatusCode>()
                                {
                                    HttpStatusCode.BadRequest, HttpStatusCode.NotFound,
                                }, null),
                            new ResponseHandlerOption
                            {
                                ResponseHandler = location
                            }
                        };
                    })
                );
                // The ?. only guards a response that is not an HttpResponseMessage. The empty
                // check that follows throws MicrosoftGroupTeamException when no location text was
                // obtained.
                string reponseUrlLocation = (location.Value as HttpResponseMessage)?.Headers.Location.OriginalString;
                if (string.IsNullOrEmpty(reponseUrlLocation))
                {
                    throw new MicrosoftGroupTeamException("Couldn't extract new team location from the Graph response.");
                }
                //https://graph.microsoft.com/v1.0/teams('00000000-0000-0000-0000-000000000000')
                int id = reponseUrlLocation.IndexOf("'");

                // Takes the 36 characters after the first apostrophe, the length of a hyphenated
                // GUID. For the sample URL shape in the comment above, that is exactly the id
                // between teams(' and ').
                string newTeamId = reponseUrlLocation.Substring(id + 1, 36);

                // A team's id is also its group's id, so the group is read with the same id to get
                // its Mail. GetExpandGroupParameters supplies the retry option for that read.
                var group = TaskHelper.ExecuteSyncTask(() =>
                    GetApplicationClient().Groups[newTeamId].GetAsync(GetExpandGroupParameters, CancellationToken.None));

                mailbox = group?.Mail;

                return newTeamId;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Error creating team {displayName} in migration mode");
                throw;
            }
        }
       
        /// <summary>
        /// POSTs a new Planner plan and returns it as Graph created it, including its
        /// server-assigned id and etag.
        /// </summary>
        public PlannerPlan CreateTeamPlan(PlannerPlan plannerPlan)
        {
            ThrowIf.Argument.IsNull(plannerPlan, "planner_plan");

            return TaskHelper.ExecuteSyncTask(() =>
                    GetApplicationClient().Planner.Plans.PostAsync(plannerPlan, (requestConfiguration) => {
                        requestConfiguration.Options = new List<IRequestOption>
                        {
                            CreateRetryOption("CreateTeamPlan", 10, null, null)
                        };
                    })
            );
        }

        /// <summary>
        /// PATCHes the plan whose id is passed as taskId. Planner updates require the current etag,
        /// so a stale one makes Graph reject the change.
        /// </summary>
        public PlannerPlan UpdateTeamPlan(string taskId, PlannerPlan plannerPlan, string etag)
        {
            ThrowIf.Argument.IsNull(taskId, "taskId");
            ThrowIf.Argument.IsNull(plannerPlan, "planner_plan");
            ThrowIf.Argument.IsNull(etag, "etag");

            return TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Planner.Plans[taskId].PatchAsync(plannerPlan, (requestConfiguration) =>
                {
                    requestConfiguration.Options = new List<IRequestOption>
                    {
                        CreateRetryOption("UpdateTeamPlan", 10, null, null)
                    };
                    // The etag is sent in the If-Match header, so the update applies only if the
                    // plan still matches that version.
                    requestConfiguration.Headers.Add("If-Match", new[] { etag });
                })
            );
        }

        /// <summary>
        /// PATCHes the details resource of the plan whose id is passed as taskId. It needs the
        /// details' own etag, not the plan's, sent in If-Match.
        /// </summary>
        public PlannerPlanDetails UpdateTeamPlanDetails(string taskId, PlannerPlanDetails plannerPlanDetails, string etag)
        {
            ThrowIf.Argument.IsNull(taskId, "taskId");
            ThrowIf.Argument.IsNull(plannerPlanDetails, "planner_plan_details");
            ThrowIf.Argument.IsNull(etag, "etag");

            return TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Planner.Plans[taskId].Details.PatchAsync(plannerPlanDetails, (requestConfiguration) => {
                    requestConfiguration.Options = new List<IRequestOption>
                    {
                        CreateRetryOption("UpdateTeamPlan", 10, null, null)
                    };
                    requestConfiguration.Headers.Add("If-Match", new[] { etag });
                })
            );
        }

        /// <summary>
        /// POSTs a new Planner bucket; the retry label includes the bucket name.
        /// </summary>
        public PlannerBucket CreateTeamPlanBucket(PlannerBucket plannerBucket)
        {
            ThrowIf.Argument.IsNull(plannerBucket, "planner_bucket");

            return TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Planner.Buckets.PostAsync(plannerBucket, (requestConfiguration) =>
                {
                    requestConfiguration.Options = new List<IRequestOption>
                    {
                        CreateRetryOption("CreateTeamPlanBucket " + plannerBucket.Name, 10, null, null)
                    };
                })
            );
        }

        /// <summary>
        /// PATCHes the bucket whose id is passed as taskId, guarded by If-Match with the supplied
        /// etag.
        /// </summary>
        public PlannerBucket UpdateTeamPlanBucket(string taskId, PlannerBucket plannerBucket, string etag)
        {
            ThrowIf.Argument.IsNull(taskId, "taskId");
            ThrowIf.Argument.IsNull(plannerBucket, "planner_bucket");
            ThrowIf.Argument.IsNull(etag, "etag");

            return TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Planner.Buckets[taskId].PatchAsync(plannerBucket, (requestConfiguration) =>
                {
                    requestConfiguration.Options = new List<IRequestOption>
                    {
                        CreateRetryOption("UpdateTeamPlanBucket " + taskId, 10, null, null)
                    };
                    requestConfiguration.Headers.Add("If-Match", new[] { etag });
                })
            );
        }

        /// <summary>
        /// POSTs a new Planner task; the retry label includes the task title.
        /// </summary>
        public PlannerTask CreateTeamPlanTask(PlannerTask plannerTask)
        {
            ThrowIf.Argument.IsNull(plannerTask, "planner_task");

            return TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Planner.Tasks.PostAsync(plannerTask, (requestConfiguration) =>
                {
                    requestConfiguration.Options = new List<IRequestOption>
                    {
                        CreateRetryOption("CreateTeamPlanTask " + plannerTask.Title, 10, null, null)
                    };
                }));
        }

        /// <summary>
        /// PATCHes a Planner task under If-Match. The lambdas capture the local copies, which hold
        /// the same values as the parameters.
        /// </summary>
        public PlannerTask UpdateTeamPlanTask(string taskId, PlannerTask plannerTask, string etag)
        {

            string _taskId = taskId;
            PlannerTask _plannerTask = plannerTask;
            string _etag = etag;

            ThrowIf.Argument.IsNull(_taskId, "taskId");
            ThrowIf.Argument.IsNull(_plannerTask, "planner_task");
            ThrowIf.Argument.IsNull(_etag, "etag");

            return TaskHelper.ExecuteSyncTask(
                () => GetApplicationClient().Planner.Tasks[_taskId].PatchAsync(_plannerTask, 
                    (requestConfiguration) =>
                    {
                        requestConfiguration.Options = new List<IRequestOption>
                        {
                            CreateRetryOption("UpdateTeamPlanTask " + _taskId, 10, null, null)
                        };
                        requestConfiguration.Headers.Add("If-Match", new[] { _etag });
                    })
            );
        }

        /// <summary>
        /// PATCHes a task's details resource under If-Match. That resource has its own etag,
        /// separate from the task's.
        /// </summary>
        public PlannerTaskDetails UpdateTeamPlanTaskDetails(string taskId, PlannerTaskDetails plannerTaskDetails, string etag)
        {
            ThrowIf.Argument.IsNull(taskId, "taskId");
            ThrowIf.Argument.IsNull(plannerTaskDetails, "planner_task_details");
            ThrowIf.Argument.IsNull(etag, "etag");

            return TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Planner.Tasks[taskId].Details.PatchAsync(plannerTaskDetails, (requestConfiguration) =>
                {
                    requestConfiguration.Options = new List<IRequestOption>
                    {
                        CreateRetryOption("UpdateTeamPlanTaskDetails " + taskId, 10, null, null)
                    };
                    requestConfiguration.Headers.Add("If-Match", new[] { etag });
                })
            );
            
        }

        /// <summary>
        /// POSTs a tab to a channel. teamId and channelId are strings here, and the retry label
        /// includes the tab's display name.
        /// </summary>
        public TeamsTab AddTeamChannelTab(TeamsTab tab, string teamId, string channelId)
        {
            ThrowIf.Argument.IsNull(tab, "tab");
            ThrowIf.Argument.IsEmpty(teamId, "teamId");
            ThrowIf.Argument.IsEmpty(channelId, "channelId");
            return TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Teams[teamId].Channels[channelId].Tabs
                    .PostAsync(tab, (requestConfiguration) =>
                    {
                        requestConfiguration.Options = new List<IRequestOption>
                        {
                            CreateRetryOption("AddTeamChannelTab " + tab.DisplayName, 10, null, null)
                        };
                    })
            );
        }

        /// <summary>
        /// PATCHes the tab addressed by tab.Id with the same object. tab.Id must be set, and any
        /// other set properties are sent as the update.
        /// </summary>
        public TeamsTab UpdateTeamChannelTab(TeamsTab tab, string teamId, string channelId)
        {
            ThrowIf.Argument.IsNull(tab, "tab");
            ThrowIf.Argument.IsEmpty(teamId, "teamId");
            ThrowIf.Argument.IsEmpty(channelId, "channelId");
            return TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Teams[teamId].Channels[channelId].Tabs[tab.Id]
                    .PatchAsync(tab, (requestConfiguration) =>
                    {
                        requestConfiguration.Options = new List<IRequestOption>
                        {
                            CreateRetryOption("UpdateTeamChannelTab " + tab.DisplayName, 10, null, null)
                        };
                    })
            );
        }

        /// <summary>
        /// Creates a channel as a Teams async operation. It takes the operation id from the
        /// Location header, polls the operation until it succeeds, fails or the poll limit is
        /// reached, then reads the finished channel with GetChannel. Any exception is logged and
        /// rethrown.
        /// </summary>
        public Channel CreateChannelWithAsyncOperation(Guid groupId, Channel item, bool createOnlyMembership)
        {
            try
            {
                ThrowIf.Argument.IsEmpty(groupId, "groupId");
                ThrowIf.Argument.IsNull(item, "teams_Channel");
                var channel = GetChannel(item, createOnlyMembership);
                // As in CreateTeamInMigrationMode, the raw response goes to this handler so its
                // Location header can be read afterwards.
                var response = new NativeResponseHandler();
                //Creates a channel
                _ = TaskHelper.ExecuteSyncTask(() =>
                    GetApplicationClient().Teams[groupId.ToString()].Channels
                    .PostAsync(channel, (requestConfiguration) =>
                    {
                        requestConfiguration.Options = new List<IRequestOption>
                        {
                            CreateRetryOption("CreateWithLocation", 10, null, null),
                            new ResponseHandlerOption
                            {
                                ResponseHandler = response
                            }

                        };
                    })
                );

                //extract channel async for validation operations
                string responseUrlLocation = (response.Value as HttpResponseMessage)?.Headers.Location.OriginalString;
                if (string.IsNullOrEmpty(responseUrlLocation))
                {
                    throw new MicrosoftGroupTeamException("Couldn't extract new channel location from the Graph response.");
                }
                // The operation id is whatever follows the last '/' in the location. A location
                // with no '/' throws.
                int indexof = responseUrlLocation.LastIndexOf("/", StringComparison.Ordinal);
                if (indexof == -1)
                {
                    throw new MicrosoftGroupTeamException("Response is not a correct channel url");
                }
                string operationId = responseUrlLocation.Substring(indexof + 1);


                //management of async operation
                string resultChannelId = string.Empty;
                // At most cycleMax plus one status checks happen. The limit check runs before
                // cycleCounter is increased, so with counter values 0 through 10 the stop fires on
                // the 11th pass, after about 11 × 30 seconds of waiting.
                var checkStatus = true;
                int cycleMax = 10;
                int cycleCounter = 0;
                while (checkStatus)
                {
                    var status = GetTeamsAsyncOperation(groupId, operationId);
                    Logger.Trace("Status for the create operation for the team channel '{0}' is '{1}'  as the operation with id {2}", item.DisplayName, status.Status, operationId);
                    // NotStarted and InProgress only leave the switch, so the loop waits and polls
                    // again. Succeeded stores the channel id and ends the loop. Invalid, Failed,
                    // UnknownFutureValue and any other value throw.
                    switch (status.Status)
                    {
                        case TeamsAsyncOperationStatus.NotStarted:
                        case TeamsAsyncOperationStatus.InProgress:
                            break;
                        case TeamsAsyncOperationStatus.Succeeded:
                            if (string.IsNullOrEmpty(status.TargetResourceLocation))
                            {
                                throw new MicrosoftGroupTeamException("Target location of the operation is correct");
                            }
                            // For example, a target of teams('t')/channels('19:abc') yields
                            // "('19:abc')" after the segment, and "19:abc" after the trim.
                            string tempId = status.TargetResourceLocation;
                            indexof = tempId.LastIndexOf("/channels/", StringComparison.OrdinalIgnoreCase);
                            if (indexof == -1)
                            {
                                throw new MicrosoftGroupTeamException("Response is not a correct channel url");
                            }
                            // The offset skips the whole "/channels/" segment, leaving "('<id>')" or "<id>";
                            // the Trim below then strips the surrounding parentheses and quotes. A
                            // leading slash is not among the trimmed characters, so a result that
                            // still starts with '/' keeps it.
                            resultChannelId = tempId.Substring(indexof + "/channels/".Length);

                            char[] charsToTrim = { '(', '\'', ')' };
                            resultChannelId = resultChannelId.Trim(charsToTrim);
                            checkStatus = false;
                            break;
                        case TeamsAsyncOperationStatus.Invalid:
                        case TeamsAsyncOperationStatus.Failed:
                        case TeamsAsyncOperationStatus.UnknownFutureValue:
                            throw new MicrosoftGroupTeamException($"The operation status '{status.Status}' is not valid to continue the Teams async operation for the channel {item.DisplayName}");
                        default:
                            throw new ArgumentOutOfRangeException("Not codify operation status" + status.Status);
                    }
                    //delay 0.5 min
                    System.Threading.Thread.CurrentThread.Join(30 * 1000);
                    if (cycleCounter >= cycleMax)
                    {
                        Logger.Debug("Stop waiting for task async operation as not operation executed. The problem was in the operation number =  {0} ", operationId);
                        checkStatus = false;
                    }
                    cycleCounter = cycleCounter + 1;
                }
                // An empty id here means the loop ran out of checks before the operation
                // succeeded.
                if (string.IsNullOrEmpty(resultChannelId))
                {
                    throw new MicrosoftGroupTeamException("Can't retrieve new team id for the team");
                }
                //extract full channel in canonical definition
                return GetChannel(groupId, resultChannelId);
            }
            catch (Exception ExecutionEngine)
            {
                Logger.Error(ExecutionEngine, "Error to create channel with async operation");
                throw;
            }
        }

        /// <summary>
        /// Reads one channel by team id and channel id and converts it with
        /// O365GroupHelper.BuildChannel. Unlike the other public methods, it checks neither
        /// argument.
        /// </summary>
        public Channel GetChannel(Guid groupId, string channelId)
        {
            var channel = TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Teams[groupId.ToString()].Channels[channelId]
                    .GetAsync((requestConfiguration) =>
                    {
                        requestConfiguration.Options = new List<IRequestOption>
                        {
                            CreateRetryOption($"GetChannel {groupId} {channelId}", 10, null, null)
                        };
                    }, CancellationToken.None)
            );

            return O365GroupHelper.BuildChannel(channel);
        }

        /// <summary>
        /// Gets the status of a Teams async operation
        /// </summary>
        /// <param name="groupId">ID for the Team</param>
        /// <param name="operationId">ID of the async operation</param>
        /// <returns>status operation for a query in async operation</returns>
        public TeamsAsyncOperation GetTeamsAsyncOperation(Guid groupId, string operationId)
        {
            ThrowIf.Argument.IsEmpty(groupId, "groupId");
            ThrowIf.Argument.IsEmpty(operationId, "operationId");
            // NotFound is given to CreateRetryOption as an expected status for this read of
            // teams/{id}/operations/{operationId}.
            return TaskHelper.ExecuteSyncTask(() =>
                GetApplicationClient().Teams[groupId.ToString()].Operations[operationId]
                    .GetAsync(
                        (requestConfiguration) =>
                        {
                            requestConfiguration.Options = new List<IRequestOption>
                            {
                                CreateRetryOption($"GetTeamsAsyncOperation {groupId}", 10,
                                    new List<HttpStatusCode>(){ HttpStatusCode.NotFound}, null)
                            };
                        }
                    )
            );
        }


        /// <summary>
        /// Adds channel members in batches of 20 for the Teams limit using Microsoft Graph.
        /// Example of current implementation of a batch request on https://learn.microsoft.com/en-us/graph/sdks/batch-requests?tabs=csharp 
        /// </summary>
        /// <param name="groupId">ID for the Team</param>
        /// <param name="channelId">ID for the channel</param>
        /// <param name="members">Members to load</param>
        /// <returns>Result of the batch operation</returns>
        public Dictionary<string, Exception> AddChannelConversationMembersBatch(Guid groupId, string channelId, Dictionary<string, IList<string>> members)
        {
            // All requests are added to this one collection and sent with a single
            // Batch.PostAsync. The 20-item grouping below only shapes the loop, because
            // BatchRequestContentCollection does its own splitting into Graph batches.
            var batchRequestContent = new BatchRequestContentCollection(GetApplicationClient());
            var batchToRequestIdDictionary = new Dictionary<string, string>(); //correlate request id with member email

            foreach (var batch in members.Batch(20))
            {
                foreach (var member in batch)
                {

                    // In the dictionary, the Key is the graph user id and the Value is the roles
                    var user = new AadUserConversationMember { OdataType = "#microsoft.graph.aadUserConversationMember" };
                    // The member's roles come from the dictionary value, and the dictionary key is
                    // inserted into the users('…') bind URL.
                    user.Roles = member.Value.ToList();
                    user.AdditionalData = new Dictionary<string, object>
                            {
                                {TeamsTelemetryHelper.TelemetryAdditionalDataPropertyName + "@odata.bind", string.Format("https://graph.microsoft.com/v1.0/users('{0}')", member.Key)}
                            };
                    // ToPostRequestInformation only builds the request for channels/{id}/members
                    // without sending it, so nothing reaches Graph until the batch is posted.
                    var requestInformation = GetApplicationClient().Teams[groupId.ToString()].Channels[channelId].Members.ToPostRequestInformation(user);
                    string requestId = TaskHelper.ExecuteSyncTask(() => batchRequestContent.AddBatchRequestStepAsync(requestInformation));
                    // Each generated request id is recorded once with its member key. This lets
                    // every response be matched back to the member key.
                    if (!batchToRequestIdDictionary.ContainsKey(requestId))
                    {
                        batchToRequestIdDictionary.Add(requestId, member.Key);
                    }
                }
            }


            // One call posts every step. Any failure of individual steps is found afterwards, when
            // each step's response is read.
            var response = TaskHelper.ExecuteSyncTask(() => GetApplicationClient().Batch.PostAsync(batchRequestContent));

            var result = new Dictionary<string, Exception>();
            foreach (var item in batchToRequestIdDictionary)
            {
                try
                {
                    // GetResponseByIdAsync throws when that step's status is an error. So a null
                    // entry in the result means the member was added, and an exception means it
                    // was not. Keys come from a dictionary, so result.Add never sees a duplicate.
                    TaskHelper.ExecuteSyncTask(() => response.GetResponseByIdAsync<ConversationMember>(item.Key));
                    result.Add(item.Value, null);
                }
                catch (ServiceException ex)
                {
                    result.Add(item.Value, ex);
                    Logger.Error(ex, "Error when trying to add member id '{0}' to the channel. Response: {1}", item.Value, ex.RawResponseBody);
                }
                catch (Exception ex)
                {
                    result.Add(item.Value, ex);
                    Logger.Error(ex, "Error when trying to create {0}. Error: {1}", item.Value, ex.Message);
                }
            }
            // Every member that got a batch step has exactly one entry in the result: null for
            // success, or the exception for failure.
            return result;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Request-configuration callback for the group read in CreateTeamInMigrationMode. It sets
        /// only the retry option, with BadRequest and NotFound as expected statuses, and sets no
        /// query parameters.
        /// </summary>
        private void GetExpandGroupParameters(RequestConfiguration<GroupItemRequestBuilder.GroupItemRequestBuilderGetQueryParameters> x)
        {
            x.Options = new List<IRequestOption>
                            {
                                CreateRetryOption("GetGroup", 10,
                                    new List<HttpStatusCode>
                                    {
                                        HttpStatusCode.BadRequest, HttpStatusCode.NotFound,
                                    }, null)
                            };
        }
        #endregion
    }
}

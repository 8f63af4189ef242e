/*
 * Reads Teams, chat and Planner data through the Microsoft Graph application client for a
 * migration. It also turns Graph chat messages into the program's own ChannelMessage model.
 * AddConvertedMessage first calls ExtractHostedContents, which downloads embedded content found in
 * the message HTML and rewrites the body in place, and then copies the rewritten body into the
 * converted message. Almost every Graph call is an async request run synchronously through
 * TaskHelper.ExecuteSyncTask, and list methods drain every page with a PageIterator whose callback
 * appends to a local list. The group cache is built under a lock, and InitialiseGroupCache stores
 * it in the shared allGroups field.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System.Threading;
using System.Net.Http;
using System.Net;
using System;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint;
using mireza.Common;
using mireza.Migration.SharePoint.Common.Models;
using mireza.Migration.SharePoint.Common;
using System.Xml.XPath;
using HtmlAgilityPack;
using Conversation = Microsoft.Graph.Models.Conversation;
using Microsoft.Graph.Models.Security;
using mireza.Migration.SharePoint.Common.Interfaces;
using System.IO;
using Microsoft.Kiota.Abstractions;
using mireza.Common.Logging;
using Microsoft.Graph.Users.Item.Chats.GetAllMessages;
using ChannelMessage = mireza.Migration.SharePoint.Common.Models.ChannelMessage;

internal sealed partial class GraphServiceReader2 : GraphClientBase, IGraphServiceReader
{
    /// <summary>
    /// Converts one Graph message and appends it to lstMessages, but only when IsActiveMessage
    /// accepts it; rejected messages leave the list unchanged.
    /// </summary>
    private void AddConvertedMessage(ChatMessage GraphChatMessage, List<ChannelMessage.Message> lstMessages)
    {
        if (!IsActiveMessage(GraphChatMessage))
            return;

        var hostedContents = new List<ChannelMessage.HostedContent>();
        // Must run before the object initializer, because ExtractHostedContents writes the
        // rewritten HTML back into GraphChatMessage.Body, and Body.Content below reads that same
        // object.
        this.ExtractHostedContents(GraphChatMessage.Body, hostedContents);
        // Attachments, Mentions and Reactions stay null when the source collection is null,
        // because of the ?.Select(...).ToList() chain. The From, Application and User wrappers are
        // always created, even when the source sender is null; their ids and names are then null.
        // Enum values are stored as their ToString text, and null stays null.
        var message = new ChannelMessage.Message()
        {
            HostedContents = hostedContents,
            Attachments = GraphChatMessage.Attachments?.Select(a => new ChannelMessage.Attachment()
            {
                Id = a.Id,
                ContentType = a.ContentType,
                ContentUrl = a.ContentUrl,
                Content = a.Content,
                Name = a.Name,
                ThumbnailUrl = a.ThumbnailUrl
            }).ToList(),
            Body = new ChannelMessage.Body
            {
                Content = GraphChatMessage.Body?.Content,
                ContentType = GraphChatMessage.Body?.ContentType?.ToString(),
            },
            Id = GraphChatMessage.Id,
            ChatId = GraphChatMessage.ChatId,
            CreatedDateTime = GraphChatMessage.CreatedDateTime,
            DeletedDateTime = GraphChatMessage.DeletedDateTime,
            Etag = GraphChatMessage.Etag,
            From = new ChannelMessage.From
            {
                Application = new ChannelMessage.Application
                {
                    Id = GraphChatMessage.From?.Application?.Id
                },
                User = new ChannelMessage.User
                {
                    Id = GraphChatMessage.From?.User?.Id,
                    DisplayName = GraphChatMessage.From?.User?.DisplayName
                }

            },
            Importance = GraphChatMessage.Importance?.ToString(),
            LastModifiedDateTime = GraphChatMessage.LastModifiedDateTime,
            Locale = GraphChatMessage.Locale,
            Mentions = GraphChatMessage.Mentions?.Select(p => new ChannelMessage.Mention
            {
                AdditionalData = p.AdditionalData,
                Id = p.Id,
                MentionText = p.MentionText,
                Mentioned = new ChannelMessage.Identity()
                {
                    Application = new ChannelMessage.Application()
                    {
                        Id = p.Mentioned?.Application?.Id
                    },
                    User = new ChannelMessage.User
                    {
                        Id = p.Mentioned?.User?.Id,
                        DisplayName = p.Mentioned?.User?.DisplayName
                    }
                }

            }).ToList(),
            MessageType = GraphChatMessage.MessageType?.ToString(),
            PolicyViolation = GraphChatMessage.PolicyViolation,
            Reactions = GraphChatMessage.Reactions?.Select(r => new ChannelMessage.Reaction
            {
                ReactionType = r.ReactionType,
                CreatedDateTime = r.CreatedDateTime,
                User = new ChannelMessage.User()
                {
                    Id = r.User.User?.Id,
                    DisplayName = r.User.User?.DisplayName
                }
            }).ToList()
        ,
            ReplyToId = GraphChatMessage.ReplyToId,
            Subject = GraphChatMessage.Subject,
            Summary = GraphChatMessage.Summary

        };
        // Only active messages reach this line, so the caller's list grows by at most one entry
        // per call.
        lstMessages.Add(message);
    }

    /// <summary>
    /// Parses the body HTML and selects nodes with an XPath expression from the string table. For
    /// each node whose attribute value starts with a set prefix, it downloads that address through
    /// the Graph request adapter. It then either records the bytes as numbered hosted content, when
    /// TeamsDirectMigration is set, or inlines them as Base64 text in the attribute. Every failure
    /// is logged and swallowed, so callers always get a body, possibly only partly rewritten.
    /// </summary>
    private void ExtractHostedContents(ItemBody bodyContent, List<ChannelMessage.HostedContent> hostedContents)
    {
        // Numbers the hosted contents added for this body; it is raised before each use, so the
        // first entry gets 1.
        int cid = 0;
        try
        {
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(bodyContent.Content);

            var nodes = doc.DocumentNode.SelectNodes(StringTable.GetString(-1728281802));

            // HtmlAgilityPack's SelectNodes returns null, not an empty collection, when nothing
            // matches; in that case the body is left unchanged.
            if (nodes == null)
                return;
            cid = 0;
            foreach (var node in nodes)
            {
                // Records that this node's attribute was already rewritten, so a later exception
                // does not overwrite that value with the failure placeholder.
                bool handled = false;
                try
                {

                    // If the node lacks this attribute, the indexer yields null and .Value throws;
                    // the per-node catch then writes placeholder values into the node.
                    string source = node.Attributes[StringTable.GetString(-1728281822)].Value;
                    // Nodes whose value lacks the prefix are skipped untouched and are not
                    // numbered.
                    if (!source.StartsWith(StringTable.GetString(-1728282404)))
                        continue;

                    // The native response handler makes the adapter store the raw HTTP response in
                    // Value instead of deserialising it, so the headers and body stream can be
                    // read below.
                    NativeResponseHandler nativeResponseHandler = new NativeResponseHandler();
                    // The attribute value itself is the request address, sent through the
                    // application client's adapter like any other Graph call.
                    var requestInformation = new RequestInformation { URI = new Uri(source) };
                    requestInformation.SetResponseHandler(nativeResponseHandler);

                    TaskHelper.ExecuteSyncTask(() =>
                      this.GetApplicationClient().RequestAdapter.SendPrimitiveAsync<Stream>(requestInformation)
                    );

                    var response = nativeResponseHandler.Value;
                    var httpResponse = response as HttpResponseMessage;

                    HttpContent responseContent = httpResponse?.Content;
                    // With no HTTP response the node is skipped and keeps its original value.
                    if (httpResponse == null) continue;

                    if (!responseContent.Headers.TryGetValues(StringTable.GetString(-1728282374), out IEnumerable<string> contentTypes) && contentTypes is { } && !contentTypes.Any())
                        continue;

                    // The download is buffered in memory and then copied into an array whose size
                    // is the buffered length.
                    MemoryStream memoryStream = new MemoryStream();
                    try
                    {

                        var content = TaskHelper.ExecuteSyncTask(() =>
                                 httpResponse.Content.ReadAsStreamAsync());
                        content?.CopyTo(memoryStream);

                        // CopyTo leaves the position at the end; rewinding is needed so the
                        // fixed-size copy reads from the first byte.
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        byte[] bytesInStream = new byte[memoryStream.Length];
                        StreamUtils.CopyStreamToFixedSizeByteArray(memoryStream, ref bytesInStream);

                        // The configuration flag picks between the two output modes: separate
                        // hosted-content entries, or bytes inlined in the attribute.
                        if (this.configurationResolver.Configuration.TeamsDirectMigration)
                        {
                            // Payloads of 4,194,304 bytes (4 × 1024 × 1024) or more are replaced
                            // by a fixed payload decoded from the string table, and two other
                            // attributes get fixed values. For example, a 5,000,000-byte download
                            // is replaced, while a 4,194,303-byte one is kept as is.
                            if (bytesInStream.Length >= 4194304)
                            {
                                bytesInStream = Convert.FromBase64String(StringTable.GetString(-1728282385));
                                node.Attributes[StringTable.GetString(-1728270092)].Value = StringTable.GetString(-1728270112);
                                node.Attributes[StringTable.GetString(-1728270180)].Value = StringTable.GetString(-1728270197);
                            }
                            // The counter is raised before the entry is built, so three qualifying
                            // nodes get the numbers 1, 2 and 3.
                            cid++;
                            // The content type is the first value of the response header and is
                            // kept even when the bytes were swapped for the fixed payload.
                            // AdditionalData holds a single entry whose value is formatted from
                            // cid.
                            hostedContents.Add(new ChannelMessage.HostedContent()
                            {
                                AdditionalData = new Dictionary<string, Object>()
                                {
                                   { StringTable.GetString(-1728270204), String.Format(StringTable.GetString(-1728270247), cid)}
                                },
                                ContentBytes = bytesInStream,
                                ContentType = contentTypes.First(),
                            });
                            // Points the node at its hosted content by formatting the same cid
                            // into the attribute, so entry n and the node's reference carry the
                            // same number.
                            string imageTag = String.Format(StringTable.GetString(-1728270253), cid);
                            node.SetAttributeValue(StringTable.GetString(-1728281822), imageTag);
                            handled = true;
                        }
                        else
                        {
                            // In inline mode no hosted content is added and cid does not change.
                            // The attribute gets a prefix, the first content type, a separator and
                            // the Base64 form of the bytes.
                            string imageTag = StringTable.GetString(-1728270220) + contentTypes.First() + StringTable.GetString(-1728270240) + System.Convert.ToBase64String(bytesInStream);
                            node.SetAttributeValue(StringTable.GetString(-1728281822), imageTag);
                            handled = true;

                        }
                    }
                    finally
                    {
                        memoryStream?.Dispose();
                    }
                }
                catch (Exception exp)
                {
                    // The placeholder and the two fixed attribute values are written only if no
                    // rewrite happened yet; the error is logged in both cases.
                    if (!handled)
                    {
                        node.SetAttributeValue(StringTable.GetString(-1728281822), StringTable.GetString(-1728270319));
                        node.Attributes[StringTable.GetString(-1728270092)].Value = StringTable.GetString(-1728270816);
                        node.Attributes[StringTable.GetString(-1728270180)].Value = StringTable.GetString(-1728270372);
                    }
                    logger.Error(exp, StringTable.GetString(-1728270391), StringTable.GetString(-1728270406), exp.Message);
                }

                // The whole document is serialised back into the caller's ItemBody after each node
                // that reaches this point. Earlier rewrites are therefore kept even if a later
                // node fails. Nodes left by continue skip this line, but any later node's pass
                // writes the full document.
                bodyContent.Content = doc.DocumentNode.OuterHtml;

            }

        }
        catch (Exception exp)
        {
            // Errors outside the per-node handling, such as a null body, are logged and swallowed;
            // hostedContents keeps whatever was added before the failure.
            logger.Error(exp, StringTable.GetString(-1728270500), StringTable.GetString(-1728270406), exp.Message);
        }
    }

    /// <summary>
    /// Checks connectivity by fetching the admin user, using the export admin name when isExport is
    /// true and the import admin name otherwise. It returns true on success; any failure is logged
    /// and rethrown, so it never returns false.
    /// </summary>
    public bool TestConnection(bool isExport)
    {
        try
        {
            string userName = isExport ? this.configurationResolver.Configuration.ExchangeWsAdminNameExport : this.configurationResolver.Configuration.ExchangeWsAdminName;

            TaskHelper.ExecuteSyncTask(async () =>
                await this.GetApplicationClient()
                    .Users[userName]
                    .GetAsync(this.ConfigureUserItemRequest, CancellationToken.None)
                );
            return true;
        }
        catch (Exception exp)
        {

            logger.Error(exp, StringTable.GetString(-1728270582), StringTable.GetString(-1728270538));
            throw;
        }
    }

    /// <summary>
    /// Builds the user and group dictionary through BuildUserGroups, run inside MutexLocker with a
    /// name made of a string-table prefix plus the configured domain and with no timeout. Loads for
    /// the same domain therefore wait for each other indefinitely. The update callback is passed
    /// through unchanged.
    /// </summary>
    private IDictionary<string, UserGroupDetailed> LoadGroupCache(Action<int, bool> update)
    {

        IDictionary<string, UserGroupDetailed> userGroups = null;
        MutexLocker.LockAndExecute(() =>
        {
            userGroups = this.BuildUserGroups(update);
        }, StringTable.GetString(-1728271139) + this.configurationResolver.Domain, Timeout.InfiniteTimeSpan);
        return userGroups;

    }

    /// <summary>
    /// Throws on an empty migrationId. If statistics exist for the migration, the status is set to
    /// a fixed label while the cache loads, and the result is stored in allGroups.
    /// </summary>
    public void InitialiseGroupCache(string migrationId, Action<int, bool> update)
    {

        ThrowIf.Argument.IsEmpty(migrationId, StringTable.GetString(-1728278565));

        var migrationStat = StatisticsManager.GetUserStatistics(this.configurationResolver.Configuration, migrationId);
        string migrationStatus = null;
        if (migrationStat != null)
        {
            migrationStatus = migrationStat.Status;
            migrationStat.UpdateStatus(StringTable.GetString(-1728271120), MigrationState.InProgress);
        }

        try
        {
            this.allGroups = this.LoadGroupCache(update);
        }
        finally
        {
            // Restores the status saved before loading, in finally, so a failed load still puts it
            // back. Without statistics nothing is updated.
            migrationStat?.UpdateStatus(migrationStatus, MigrationState.InProgress);
        }

    }

    /// <summary>
    /// Validates both ids and requests the first page of the channel's tabs with three selected
    /// fields. The page iterator then follows the remaining pages, and every tab is appended to the
    /// returned list.
    /// </summary>
    public List<TeamsTab> GetTeamChannelTabs(Guid teamId, string channelId)
    {
        ThrowIf.Argument.IsEmpty(teamId, StringTable.GetString(-1728271219));
        ThrowIf.Argument.IsEmpty(channelId, StringTable.GetString(-1728281850));
        List<TeamsTab> allItems = new List<TeamsTab>();
        var requestResult = TaskHelper.ExecuteSyncTask(() =>
            this.GetApplicationClient()
                .Teams[teamId.ToString()].Channels[channelId].Tabs.GetAsync(requestConfiguration =>
                {
                    requestConfiguration.QueryParameters.Select =
                    [
                        StringTable.GetString(-1740693546),
                        StringTable.GetString(-1740691276),
                        StringTable.GetString(-1740691180)
                    ];
                }, CancellationToken.None)
         );

        // Returning true from the callback keeps the iterator going, so every page is read before
        // IterateAsync completes.
        var pageIterator = PageIterator<TeamsTab, TeamsTabCollectionResponse>
                .CreatePageIterator(this.GetApplicationClient(), requestResult, (item) =>
                {
                    allItems.Add(item);
                    return true;
                });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync(CancellationToken.None));

        return allItems;
    }

    /// <summary>
    /// Validates all three ids and returns one tab with a single expanded property; the result may
    /// be null if Graph returns no body.
    /// </summary>
    public TeamsTab GetTeamTabDetails(string teamId, string channelId, string tabId)
    {
        ThrowIf.Argument.IsEmpty(teamId, StringTable.GetString(-1728278546));
        ThrowIf.Argument.IsEmpty(channelId, StringTable.GetString(-1728281850));
        ThrowIf.Argument.IsEmpty(tabId, StringTable.GetString(-1728271176));

        var requestResult = TaskHelper.ExecuteSyncTask(() =>
            this.GetApplicationClient()
                .Teams[teamId.ToString()].Channels[channelId].Tabs[tabId].GetAsync(requestConfiguration =>
                {
                    requestConfiguration.QueryParameters.Expand =
                    [
                        StringTable.GetString(-1740691173)
                    ];
                }, CancellationToken.None)
         );
        return requestResult;
    }

    /// <summary>
    /// Lists every Planner plan owned by the group whose id is teamId, selecting two fields and
    /// draining all pages into the result.
    /// </summary>
    public List<PlannerPlan> GetTeamPlans(string teamId, List<HttpStatusCode> httpStatusExceptionCodes)
    {
        ThrowIf.Argument.IsEmpty(teamId, StringTable.GetString(-1728278546));

        List<PlannerPlan> allItems = new List<PlannerPlan>();
        var requestResult = TaskHelper.ExecuteSyncTask(() =>
            this.GetApplicationClient()
                .Groups[teamId].Planner.Plans.GetAsync(requestConfiguration =>
                {
                    requestConfiguration.QueryParameters.Select =
                    [
                        StringTable.GetString(-1740693136),
                        StringTable.GetString(-1740693003)
                    ];
                }, CancellationToken.None)
         );

        var pageIterator = PageIterator<PlannerPlan, PlannerPlanCollectionResponse>
                .CreatePageIterator(this.GetApplicationClient(), requestResult, (item) =>
                {
                    allItems.Add(item);
                    return true;
                });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync(CancellationToken.None));

        return allItems;
    }


    /// <summary>
    /// Lists every bucket of the plan, selecting a single field and reading all pages.
    /// </summary>
    public List<PlannerBucket> GetTeamPlanBuckets(string planId)
    {
        ThrowIf.Argument.IsEmpty(planId, StringTable.GetString(-1728271180));

        List<PlannerBucket> allItems = new List<PlannerBucket>();
        var requestResult = TaskHelper.ExecuteSyncTask(() =>
            this.GetApplicationClient()
                .Planner.Plans[planId].Buckets.GetAsync(requestConfiguration =>
                {
                    requestConfiguration.QueryParameters.Select =
                    [
                        StringTable.GetString(-1740693040)
                    ];
                }, CancellationToken.None)
         );

        var pageIterator = PageIterator<PlannerBucket, PlannerBucketCollectionResponse>
                .CreatePageIterator(this.GetApplicationClient(), requestResult, (item) =>
                {
                    allItems.Add(item);
                    return true;
                });

        TaskHelper.ExecuteSyncTask(() => pageIterator.IterateAsync(CancellationToken.None));

        return allItems;
    }

    /// <summary>
    /// Returns the plan's details object; the request configuration adds no query options.
    /// </summary>
    public PlannerPlanDetails GetTeamPlanDetails(string planId)
    {
        ThrowIf.Argument.IsEmpty(planId, StringTable.GetString(-1728271180));
        return TaskHelper.ExecuteSyncTask(() =>
           this.GetApplicationClient().Planner.Plans[planId].Details.GetAsync(requestConfiguration =>
           {
           }, CancellationToken.None)
        );
    }

    /// <summary>
    /// Lists every task of the plan with three selected fields, reading all pages before returning.
    /// </summary>
    public List<PlannerTask> GetTeamPlanTasks(string planId)
    {
        ThrowIf.Argument.IsEmpty(planId, StringTable.GetString(-1728271180));

        List<PlannerTask> allItems = new List<PlannerTask>();
        var tasksRequestResult = TaskHelper.ExecuteSyncTask(() =>
            this.GetApplicationClient()
                .Planner.Plans[planId].Tasks.GetAsync(requestConfiguration =>
                {
                    requestConfiguration.QueryParameters.Select =
                    [
                        StringTable.GetString(-1740693079),
                        StringTable.GetString(-1740693351),
                        StringTable.GetString(-1740693027),
                    ];
                }, CancellationToken.None)
         );

        var taskPageIterator = PageIterator<PlannerTask, PlannerTaskCollectionResponse>
                .CreatePageIterator(this.GetApplicationClient(), tasksRequestResult, (item) =>
                {
                    allItems.Add(item);
                    return true;
                });

        TaskHelper.ExecuteSyncTask(() => taskPageIterator.IterateAsync(CancellationToken.None));

        return allItems;
    }

    /// <summary>
    /// Returns one task's details object after checking that taskId is not empty.
    /// </summary>
    public PlannerTaskDetails GetTeamPlanTaskDetails(string taskId)
    {
        ThrowIf.Argument.IsEmpty(taskId, StringTable.GetString(-1728271197));
        return TaskHelper.ExecuteSyncTask(() =>
           this.GetApplicationClient().Planner.Tasks[taskId].Details.GetAsync(requestConfiguration =>
           {
           }, CancellationToken.None)
        );
    }

    /// <summary>
    /// Returns the messages of all of the user's chats whose last change falls inside the time
    /// window. It validates the licensing model, fetches the first page, and builds an iterator
    /// that GetAllPrivateChatMessages drives to produce groups of messages.
    /// </summary>
    public IEnumerable<IEnumerable<ChannelMessage.Message>> GetAllMessagesForAllChats(string userId, TeamsApiLicensingModelType teamsApiLicensingModelType, DateTime startTime, DateTime endTime, int pageSize = 0)
    {
        // Graph's getAllMessages bills by licensing model: "A" (security and compliance, E5) or "B"
        // (pay as you go); the request names the model it is made under.
        switch (teamsApiLicensingModelType)
        {
            case TeamsApiLicensingModelType.A:
            case TeamsApiLicensingModelType.B:
                break;
            default:
                // Any other enum value is rejected before a request is made.
                throw new ArgumentException("Invalid licensing model");
        }
        GetAllMessagesGetResponse response = this.GetAllMessagesPage(userId, teamsApiLicensingModelType, startTime, endTime, pageSize);
        // This iterator's callback keeps no items; it only wraps the first page for
        // GetAllPrivateChatMessages to consume.
        // The callback collects each message and pauses the iterator when a page of pageSize is full
        // (pageSize 0: no pause); GetAllPrivateChatMessages hands the collected pages on.
        var collected = new List<ChatMessage>();
        var pageIterator = PageIterator<ChatMessage, GetAllMessagesGetResponse>.CreatePageIterator(this.GetApplicationClient(), response, chatMessage =>
        {
            collected.Add(chatMessage);
            // With pageSize 2, the first message leaves Count at 1 and returns true; the second
            // makes Count 2, returns false and pauses the iterator.
            return pageSize <= 0 || collected.Count < pageSize;
        });


        try
        {
            return this.GetAllPrivateChatMessages(userId, teamsApiLicensingModelType, pageIterator, pageSize, collected);
        }
        catch (Exception exp)
        {
            logger.Error(exp, "mjMxgZppQgvhe1w0KbPltEZhWp3_IJyAnN12NC8sH8X_HKqX", false);
        }
        // The default of this return type is null, so on failure callers receive null rather than
        // an empty sequence.
        return default;
    }

    /// <summary>
    /// Formats both bounds with string-table format strings and requests one page of the user's
    /// getAllMessages function. Because both comparisons are strict, a message changed exactly at
    /// startTime or endTime is excluded.
    /// </summary>
    private GetAllMessagesGetResponse GetAllMessagesPage(string userId, TeamsApiLicensingModelType mode, DateTime startTime, DateTime endTime, int pageSize)
    {
        string startDateRaw = string.Format(StringTable.GetString(-1728271266), startTime);
        string endDateRaw = string.Format(StringTable.GetString(-1728271245), endTime);
        return TaskHelper.ExecuteSyncTask(() =>
            this.GetApplicationClient().Users[userId].Chats.GetAllMessages.GetAsGetAllMessagesGetResponseAsync(requestConfiguration =>
            {
                // The window is a filter on the messages' last change; the model is the licensing model.
                requestConfiguration.QueryParameters.Filter = "lastModifiedDateTime gt " + startDateRaw + " and lastModifiedDateTime lt " + endDateRaw;
                requestConfiguration.QueryParameters.Model = mode == TeamsApiLicensingModelType.A ? "A" : "B";
                // With the default pageSize of 0, Top is left out so the server default applies.
                requestConfiguration.QueryParameters.Top = pageSize > 0 ? pageSize : null;
            })
        );
    }

    /// <summary>
    /// Resolves the configured export test account to an email address and a Graph user id, then
    /// requests a single message with the configured model and dates. The result is discarded; the
    /// method only shows whether the call succeeds or throws.
    /// </summary>
    public void TestPrivateChatsApi()
    {
        string importExportAccount = this.configurationResolver.Configuration.ExchangeWsTestUserNameExport;
        string domain = this.configurationResolver.Configuration.ExchangeWsDomainNameExport;
        string importExportEmail = AsUserEmailHelper.ImportExportAsEmailAddress(importExportAccount, domain, false);
        string id = this.GetUser(importExportEmail).Id;


        this.GetAllMessagesPage(id, this.configurationResolver.Configuration.TeamsApiLicensingModel, this.configurationResolver.Configuration.ChatMessagesFromDate, this.configurationResolver.Configuration.ChatMessagesToDate, 1);

    }

    /// <summary>
    /// Requests the chat's messages with three expansions and nine selected fields, and the
    /// iterator reads every page. latestMessageCount is used only in the logged error text.
    /// </summary>
    public List<ChatMessage> GetLatestChatMessages(string chatId, int latestMessageCount = 50)

    {
        ThrowIf.Argument.IsEmpty(chatId, StringTable.GetString(-1728271340));

        var lstMessages = new List<ChatMessage>();
        try
        {
            var requestResult = TaskHelper.ExecuteSyncTask(() =>
                this.GetApplicationClient().Chats[chatId].Messages.GetAsync(requestConfiguration =>
                {
                    requestConfiguration.QueryParameters.Expand =
                    [
                        StringTable.GetString(-1740693153),
                        StringTable.GetString(-1740691177),
                        StringTable.GetString(-1740693417)
                     ];
                    requestConfiguration.QueryParameters.Select =
                    [
                        StringTable.GetString(-1740693113),
                        StringTable.GetString(-1740693170),
                        StringTable.GetString(-1740693051),
                        StringTable.GetString(-1740693074),
                        StringTable.GetString(-1740693070),
                        StringTable.GetString(-1740693172),
                        StringTable.GetString(-1740693056),
                        StringTable.GetString(-1740693147),
                        StringTable.GetString(-1740693136),
                    ];
                }, CancellationToken.None)
             );

            var pageIterator = PageIterator<ChatMessage, ChatMessageCollectionResponse>
                  .CreatePageIterator(this.GetApplicationClient(), requestResult, (message) =>
                  {
                      lstMessages.Add(message);
                      return true;
                  }
                );

            TaskHelper.ExecuteSyncTask(async () => await pageIterator.IterateAsync(CancellationToken.None));

        }
        catch (Exception exp)
        {
            // Errors are logged and swallowed, so callers get the messages collected before the
            // failure, or an empty list.
            logger.Error(exp, string.Format(StringTable.GetString(-1728271357), latestMessageCount, chatId));
        }

        return lstMessages;

    }


    /// <summary>
    /// Lists the members of a chat reached through the given user's chats, with one expansion and
    /// two selected fields. Failures are logged and return whatever was collected, possibly
    /// nothing; neither id is checked for emptiness.
    /// </summary>
    public List<ConversationMember> GetChatMembers(string userId, string chatId)
    {
        List<ConversationMember> allItems = new List<ConversationMember>();
        try
        {


            var requestResult = TaskHelper.ExecuteSyncTask(async () =>
                await this.GetApplicationClient()
                .Users[userId].Chats[chatId].Members.GetAsync(requestConfiguration =>
                {
                    requestConfiguration.QueryParameters.Expand =
                    [
                      StringTable.GetString(-1740692975)
                    ];
                    requestConfiguration.QueryParameters.Select =
                    [
                        StringTable.GetString(-1740692957),
                        StringTable.GetString(-1740693114)
                    ];
                }, CancellationToken.None)
             );
            var pageIterator = PageIterator<ConversationMember, ConversationMemberCollectionResponse>
                 .CreatePageIterator(this.GetApplicationClient(), requestResult, (chat) =>
                 {
                     allItems.Add(chat);
                     return true;
                 }
            );

            TaskHelper.ExecuteSyncTask(async () => await pageIterator.IterateAsync(CancellationToken.None));

        }
        catch (Exception exp)
        {
            logger.Error(exp, StringTable.GetString(-1728270907));
        }

        return allItems;

    }



    /// <summary>
    /// Fetches one plan by id, with no query options.
    /// </summary>
    public PlannerPlan GetTeamPlanById(string planId)
    {


        ThrowIf.Argument.IsEmpty(planId, StringTable.GetString(-1728271180));
        return TaskHelper.ExecuteSyncTask(() =>
           this.GetApplicationClient().Planner.Plans[planId].GetAsync(requestConfiguration =>
           {
           }, CancellationToken.None)
        );
    }

    /// <summary>
    /// Fetches one bucket by id, with no query options.
    /// </summary>
    public PlannerBucket GetTeamPlanBucketById(string bucketId)
    {

        ThrowIf.Argument.IsEmpty(bucketId, StringTable.GetString(-1728270978));
        return TaskHelper.ExecuteSyncTask(() =>
           this.GetApplicationClient().Planner.Buckets[bucketId].GetAsync(requestConfiguration =>
           {
           }, CancellationToken.None)
        );
    }

    /// <summary>
    /// Fetches one task by id, with no query options.
    /// </summary>
    public PlannerTask GetTeamPlanTaskById(string taskId)
    {

        ThrowIf.Argument.IsEmpty(taskId, StringTable.GetString(-1728271197));
        return TaskHelper.ExecuteSyncTask(() =>
           this.GetApplicationClient().Planner.Tasks[taskId].GetAsync(requestConfiguration =>
           {
           }, CancellationToken.None)
        );
    }

    /// <summary>
    /// Fetches the task with one expansion and returns its BucketTaskBoardFormat, or null when the
    /// task itself comes back null.
    /// </summary>
    public PlannerBucketTaskBoardTaskFormat GetBucketTaskBoardFormat(string taskId)
    {

        ThrowIf.Argument.IsEmpty(taskId, StringTable.GetString(-1728271197));
        return TaskHelper.ExecuteSyncTask(() =>
           this.GetApplicationClient().Planner.Tasks[taskId].GetAsync(requestConfiguration =>
           {
               requestConfiguration.QueryParameters.Expand =
               [
                   StringTable.GetString(-1740693056)
               ];
           }, CancellationToken.None)
        )?.BucketTaskBoardFormat;
    }

    /// <summary>
    /// Fetches one chat with default options; chatId is not checked, and exceptions reach the
    /// caller.
    /// </summary>
    public Microsoft.Graph.Models.Chat GetChat(string chatId)
    {
        return TaskHelper.ExecuteSyncTask(() =>
          this.GetApplicationClient().Chats[chatId].GetAsync()
       );
    }
}

/*
 * Exports a Gmail mailbox, and optionally its chats, through the Gmail API one message at a time.
 * ProcessFolders caches the account's labels, then pages through message lists built by
 * GmailQueryHelper. For each message it reads the identifying headers and skips messages already
 * seen in this run or found in migration history. It then fetches the full or raw content,
 * rebuilds it as a Chilkat Email and passes the MIME bytes and label names to GMailItemExporter.
 * Results are written as ItemResult records and UserStatistics counters. The label cache and the
 * set of exported ids belong to one instance, while a static lock makes all import-monitor calls,
 * from any instance, run one at a time.
 */
namespace mireza.Migration.Google
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Net;
    using System.Text;

    using Chilkat;
    using global::Google.Apis.Gmail.v1;
    using global::Google.Apis.Gmail.v1.Data;
    using global::mireza.Common;
    using global::mireza.Migration.Core;
    using global::mireza.Migration.Core.Enums;
    using NLog;
    using mireza.Migration.Core.Interfaces;
    using StringUtil = global::mireza.Common.StringUtil;

    /// <summary>The g mail api exporter.</summary>
    internal class GMailApiExporter
    {
        /// <summary>The config.</summary>
        private readonly Configuration config;

        /// <summary>The statistic.</summary>
        private readonly UserStatistics statistics;

        /// <summary>The exported emails.</summary>
        private readonly HybridSet<string> exportedEmails;

        /// <summary>The user config.</summary>
        private readonly UserConfiguration userConfig;

        /// <summary>The identifier for this import</summary>
        private readonly string importName;

        /// <summary>The source email.</summary>
        private readonly string sourceEmail;

        /// <summary>The api service.</summary>
        private readonly GmailService apiService;

        /// <summary>The import monitor.</summary>
        private readonly IImportMonitor importMonitor;

        /// <summary>Initializes a new instance of the <see cref="GMailApiExporter"/> class.</summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="userConfig">The user config.</param>
        /// <param name="statistic">The statistic.</param>
        /// <param name="importMonitor">The import verifier.</param>
        public GMailApiExporter(
            Configuration configuration,
            UserConfiguration userConfig,
            UserStatistics statistic,
            IImportMonitor importMonitor)
        {
            this.config = configuration;
            this.userConfig = userConfig;
            // The import name serves as the user id on item results and, through userConfig, as
            // the suffix that makes hash ids unique to this import.
            this.importName = userConfig.ImportName;
            this.sourceEmail = userConfig.GetEmail(configuration, Direction.Export);

            this.statistics = statistic;
            // The set starts empty for each exporter, so the in-memory duplicate check in
            // ExportMessage covers only this instance's run.
            this.exportedEmails = new HybridSet<string>(false);

            // Every API call below passes sourceEmail as the user id, matching the mailbox this
            // client was created for.
            this.apiService = new GoogleServiceFactory(this.config).Gmail(this.sourceEmail, true);
            this.importMonitor = importMonitor;
        }

        #region Constants

        /// <summary>The import sync root.</summary>
        private static readonly object ImportSyncRoot = new object();

        /// <summary>The log.</summary>
        private static readonly Logger Log = LogManager.GetLogger(r.fu(-988725611));

        #endregion

        /// <summary>Tests the connection.</summary>
        internal void TestConnection()
        {
            // Listing labels is used as the connection probe. Nothing is returned, so success is
            // simply that no exception is thrown.
            this.apiService.Users.Labels.List(this.sourceEmail).ExecuteWithRetry(this.config, null, ReturnBehaviour.Default, null, -1, true, ScopeMessageType.Mail);
        }

        /// <summary>Loads the labels.</summary>
        private void LoadLabels()
        {
            try
            {
                Log.Debug(r.fu(-988725522));
                this.statistics.UpdateStatus(r.fu(-988725522), MigrationState.InProgress);

                // The label listing gets a second retry layer on top of ExecuteWithRetry. The
                // numeric settings are passed to RetryExecuterManualConfiguration as given.
                new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 250, 10000)).Execute(
                    () =>
                        {
                            foreach (var label in this.apiService.Users.Labels.List(this.sourceEmail).ExecuteWithRetry(this.config, null, ReturnBehaviour.Default, null, -1, true, ScopeMessageType.Mail).Labels)
                            {
                                GMailApiExporter.Log.Debug(r.fu(-988725807) + label.Id + r.fu(-988725984) + label.Name);
                                
                                // The indexer overwrites instead of adding, so if the lambda runs
                                // again after a partial pass, it does not fail on keys it has
                                // already stored.
                                this.labels[label.Id] = label;
                            }
                        },
                        r.fu(-988725567));
            }
            catch (Exception exception)
            {
                // The failure is logged and rethrown, which stops ProcessFolders before any
                // message is exported.
                Log.Warn(r.fu(-988725723) + exception.Message);
                throw;
            }
        }

        /// <summary>The labels.</summary>
        private readonly Dictionary<string, Label> labels = new Dictionary<string, Label>();

        /// <summary>The label inbox.</summary>
        public const string LabelInbox = "INBOX";

        /// <summary>The label draft.</summary>
        public const string LabelDraft = "DRAFT";

        /// <summary>The label sent.</summary>
        public const string LabelSent = "SENT";

        /// <summary>The label star.</summary>
        public const string LabelStarred = "STARRED";

        /// <summary>The label trash.</summary>
        public const string LabelTrash = "TRASH";

        /// <summary>The label spam.</summary>
        public const string LabelSpam = "SPAM";

        /// <summary>The label important.</summary>
        public const string LabelImportant = "IMPORTANT";

        /// <summary>The label unread.</summary>
        public const string LabelUnread = "UNREAD";

        /// <summary>The chat.</summary>
        public const string LabelChat = "CHAT";

        /// <summary>The proccess folders.</summary>
        /// <exception cref="GoogleScopeException">GoogleScopeException - Was Insuficient Permissions </exception>
        public void ProcessFolders()
        {
            // Labels must be loaded first, because GetLabels resolves label ids against the cache
            // that LoadLabels fills.
            Log.Debug(r.fu(-988725751));

            // Load Labels
            this.LoadLabels();

            // export chats if enabled
            if (this.config.GoogleExportMigrateChats)
            {
                // Chats are exported first, in their own pass, and only when the configuration
                // enables them. Ordinary mail is always exported afterwards.
                this.ExportMessages(true);
            }

            this.ExportMessages(false);

            // Stored ids are processed only after both passes have finished, under the shared
            // lock.
            lock (GMailApiExporter.ImportSyncRoot)
            {
                if (this.importMonitor != null)
                {
                    this.importMonitor.ProcessStoredIds(this.statistics, MessageType.Mail);
                }
            }
        }

        /// <summary>Exports the messages.</summary>
        /// <param name="forChats">Is a chat export.</param>
        private void ExportMessages(bool forChats)
        {
            // Both passes use this method; the mode changes only the query, the fetch format and
            // how labels and ids are worked out.
            this.statistics.UpdateStatus(r.fu(-988725655), MigrationState.InProgress);

            var listRequest = this.apiService.Users.Messages.List(this.sourceEmail);
            // The query depends on the mode, and spam and trash are included explicitly so those
            // messages are listed as well.
            listRequest.Q = GmailQueryHelper.GetQuery(this.config, forChats ? MailProcessingMode.Chat : MailProcessingMode.Mail);
            listRequest.IncludeSpamTrash = true;

            // pages only numbers the log lines; it is incremented inside each Debug call.
            int pages = 0;
            do
            {
                // A null response ends paging at once, even if an earlier page had a next-page
                // token.
                var messageResponse = listRequest.ExecuteWithRetry(this.config, null, ReturnBehaviour.Default, null, -1, true, ScopeMessageType.Mail);

                if (messageResponse == null)
                {
                    break;
                }

                // Set flag for next loop
                listRequest.PageToken = messageResponse.NextPageToken;
                // The next-page token is stored before the messages are processed. An empty page
                // still lets the loop continue when a token is present, and the loop ends when the
                // token is null or empty.
                if (messageResponse.Messages == null || !messageResponse.Messages.Any())
                {
                    GMailApiExporter.Log.Debug(r.fu(-988725689), pages++);
                }
                else
                {
                    GMailApiExporter.Log.Debug(r.fu(-988725330), pages++, messageResponse.Messages.Count, messageResponse.ResultSizeEstimate);

                    foreach (var message in messageResponse.Messages)
                    {
                        // Each message gets the clock time at which its own export starts, not the
                        // time the pass began.
                        this.ExportMessage(message, DateTime.Now, forChats);
                    }
                }
            }
            while (!string.IsNullOrEmpty(listRequest.PageToken));
        }

        /// <summary>The export g mail message.</summary>
        /// <param name="messageSummary">The message summary.</param>
        /// <param name="importTime">The import Time.</param>
        /// <param name="forChats">Is a chat.</param>
        private void ExportMessage(Message messageSummary, DateTime importTime, bool forChats)
        {
            GMailApiExporter.Log.Debug(r.fu(-988725268));

            string itemId;
            string fromValue;
            string sourceId;

            // GetMessageInfo records its own failure, so a false result only needs an early
            // return.
            if (!this.GetMessageInfo(messageSummary, forChats, out sourceId, out fromValue, out itemId))
            {
                return;
            }

            // Mail without the identifying header gets an id built from the Gmail message id and
            // the configured export domain. GetMessageInfo always uses this same form for chats.
            if (string.IsNullOrEmpty(sourceId))
            {
                sourceId = string.Format(r.fu(-988725296), messageSummary.Id, this.config.GoogleExportDomain);
            }

            // Adding the import name ties the id to this import, so the same message in another
            // import is treated as new.
            string hashId = sourceId + r.fu(-988725472) + this.userConfig.ImportName;

            Log.Debug(r.fu(-988725464) + sourceId);

            // HybridSet.Add returns false for an id already seen in this run, for example two
            // messages that carry the same identifying header. Such duplicates are skipped without
            // writing any result record.
            if (!this.exportedEmails.Add(hashId))
            {
                GMailApiExporter.Log.Debug(r.fu(-988725464) + hashId + r.fu(-988725502));
                return;
            }

            // Ids found in migration history are recorded as already migrated and are not
            // downloaded again.
            if (MigrationHistoryManager.HadHistoryResult(this.config, this.importName, hashId))
            {
                Log.Debug(r.fu(-988725397) + hashId + r.fu(-988725378));

                ItemResult.SaveAlreadyMigratedResult(
                    this.config,
                    this.statistics,
                    hashId,
                    this.userConfig.ImportName,
                    MessageType.Mail,
                    true,
                    true,
                    r.fu(-988726102));

                return;
            }

            // The result object is created before the download so that the final catch block can
            // attach errors to it.
            var itemResult = new ItemResultExport(this.config, this.importName)
                                 {
                                     UserId = this.importName, 
                                     Details = string.Format(r.fu(-988726141), fromValue, itemId),
                                     DetailedType = MessageType.Mail.ToString(),
                                     Id = hashId
                                 };

            // Download the information related to this particular email item
            Message completeMessage;

            try
            {
                var request = this.apiService.Users.Messages.Get(this.sourceEmail, messageSummary.Id);
                // Chats are fetched in Full format because ExportChatToEmail builds the email from
                // the parsed payload, headers and body. Mail is fetched in Raw format so its
                // original MIME bytes can be loaded unchanged.
                request.Format = forChats ? UsersResource.MessagesResource.GetRequest.FormatEnum.Full : UsersResource.MessagesResource.GetRequest.FormatEnum.Raw;

                completeMessage = request.ExecuteWithRetry(this.config, null, ReturnBehaviour.Default, null, -1, true, ScopeMessageType.Mail);
            }
            catch (GoogleScopeException)
            {
                // Scope errors stop the whole export instead of being recorded against one item.
                throw;
            }
            catch (Exception exception)
            {
                // Any other fetch error is recorded as an item failure, and only this message is
                // skipped.
                ItemResult.RecordItemExportFailure(
                    this.config,
                    null,
                    this.importName,
                    MessageType.Mail,
                    string.Format(r.fu(-988726115), messageSummary.Id, exception.Message),
                    this.statistics);

                return;
            }

            try
            {
                var email = new Email();

                if (forChats)
                {
                    this.ExportChatToEmail(completeMessage, email, sourceId);
                }
                else
                {
                    // Raw content is base64url-encoded, so it is decoded to MIME bytes first. The
                    // identifying header is then added with sourceId, which may be the id built
                    // above.
                    email.SetFromMimeBytes(StringUtil.UrlSafeBase64Decode(completeMessage.Raw));
                    email.AddHeaderField(r.fu(-988726059), sourceId);
                }

                var labelNames = this.GetLabels(forChats, completeMessage, hashId);

                // result starts as true, so an item the exporter has already processed still
                // counts as a success below and is saved with code 201.
                bool result = true;
                using (var exporter = new GMailItemExporter(this.config, this.userConfig, hashId, MessageType.Mail, importTime))
                {
                    if (!exporter.ItemHasBeenProcessed(this.importName))
                    {
                        if (
                            exporter.ProcessMailMessage(
                                email.GetMimeBinary(),
                                labelNames,
                                this.statistics,
                                GoogleExportEmailApi.GMailAPI,
                                forChats))
                        {
                            // Save runs only when ProcessMailMessage accepts the message. A
                            // rejected message leaves result false, so neither the item result nor
                            // the success counter is written.
                            result = exporter.Save(this.statistics, true);
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        itemResult.Code = 201;
                        itemResult.Reason = r.fu(-988726236);
                    }

                    if (result)
                    {
                        itemResult.Save(true);
                        this.statistics.EmailExportSuccess++;

                        lock (GMailApiExporter.ImportSyncRoot)
                        {
                            if (this.importMonitor != null)
                            {
                                // The monitor receives the id and original size only for items
                                // that succeeded, under the shared static lock.
                                this.importMonitor.CheckImport(hashId, exporter.OriginalSize, this.statistics, MessageType.Mail);
                            }
                        }
                    }
                }
            }
            catch (GoogleScopeException)
            {
                throw;
            }
            catch (ImportThreadException)
            {
                // Import-thread errors, like scope errors, propagate instead of being counted as
                // item failures.
                throw;
            }
            catch (Exception exception)
            {
                // Any other error counts as one failed email and is stored against the result
                // prepared earlier.
                this.statistics.EmailExportFailure++;

                ItemExporterBase.SaveItemError(itemResult, hashId, MessageType.Mail, exception);
            }
        }

        /// <summary>The get labels.</summary>
        /// <param name="forChats">For chat exports.</param>
        /// <param name="messageInfo">The message info.</param>
        /// <param name="hashId">The import Uid.</param>
        /// <returns>The <see cref="List{T}"/>.</returns>
        /// <exception cref="GoogleScopeException">GoogleScopeException - Was Insufficient Permissions </exception>
        private List<string> GetLabels(bool forChats, Message messageInfo, string hashId)
        {
            var labelNames = new List<string>();
            // A message without label ids yields an empty list.
            if (messageInfo.LabelIds != null && messageInfo.LabelIds.Count > 0)
            {
                // During a chat pass, or when the message carries one particular label id, the
                // result is only the configured chats label, and all other labels are ignored.
                if (forChats || messageInfo.LabelIds.Contains(r.fu(-988726271)))
                {
                    labelNames.Add(this.config.GoogleExportChatsLabel);
                    return labelNames;
                }

                foreach (var labelItem in messageInfo.LabelIds)
                {
                    // Known ids are resolved from the cache. An unknown id is fetched on its own,
                    // and a successful lookup is cached for later messages.
                    if (this.labels.ContainsKey(labelItem))
                    {
                        labelNames.Add(this.labels[labelItem].Name);
                    }
                    else
                    {
                        try
                        {
                            var labelResponse = this.apiService.Users.Labels.Get(this.sourceEmail, labelItem)
                                .ExecuteWithRetry(
                                    this.config,
                                    new List<HttpStatusCode>
                                        {
                                            HttpStatusCode.NotFound
                                        },
                                    ReturnBehaviour.Null,
                                    null,
                                    -1,
                                    true,
                                    ScopeMessageType.Mail);

                            // ReturnBehaviour.Null turns a 404 into null, and that label is left
                            // out of this message's list.
                            if (labelResponse == null)
                            {
                                continue;
                            }

                            this.labels.Add(labelResponse.Id, labelResponse);
                            labelNames.Add(labelResponse.Name);
                        }
                        catch (GoogleScopeException)
                        {
                            throw;
                        }
                        catch (Exception innerException)
                        {
                            // Any other lookup error costs only that one label, and the loop goes
                            // on with the remaining label ids.
                            Log.Warn(r.fu(-988726258) + hashId + r.fu(-988726834) + innerException.Message);
                        }
                    }
                }
            }

            return labelNames;
        }

        /// <summary>The get unique return id.</summary>
        /// <param name="messageSummary">The fetch message summary.</param>
        /// <param name="forChats">The for chats.</param>
        /// <param name="senderEmail">The source id.</param>
        /// <param name="fromValue">The from value.</param>
        /// <param name="itemId">The item id.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        private bool GetMessageInfo(
            Message messageSummary,
            bool forChats,
            out string senderEmail,
            out string fromValue,
            out string itemId)
        {
            fromValue = string.Empty;
            senderEmail = string.Empty;
            itemId = string.Empty;

            // Chats need no metadata request: their id is always built from the message id and
            // domain, and the item id is a fixed string.
            if (forChats)
            {
                senderEmail = string.Format(r.fu(-988725296), messageSummary.Id, this.config.GoogleExportDomain);
                itemId = r.fu(-988726158);
            }
            else
            {
                try
                {
                    var request = this.apiService.Users.Messages.Get(this.sourceEmail, messageSummary.Id);
                    // Only metadata limited to three named headers is requested before the full
                    // download.
                    request.Format = UsersResource.MessagesResource.GetRequest.FormatEnum.Metadata;
                    request.MetadataHeaders = new global::Google.Apis.Util.Repeatable<string>(new List<string>
                            {
                                r.fu(-988726059),
                                r.fu(-988728539),
                                r.fu(-988726145)
                            });

                    var message = request.ExecuteWithRetry(this.config, null, ReturnBehaviour.Default, null, -1, true, ScopeMessageType.Mail);

                    // This is the same header name that ExportMessage later adds to the email. A
                    // missing header gives null, which ExportMessage then replaces with a built
                    // id.
                    senderEmail = GetHeaderValue(message, r.fu(-988726059));

                    fromValue = GetHeaderValue(message, r.fu(-988728539));
                    itemId = GetHeaderValue(message, r.fu(-988726145));

                    GMailApiExporter.Log.Debug(
                        string.Format(
                            r.fu(-988726199),
                            senderEmail,
                            message.SizeEstimate));
                }
                catch (Exception exception)
                {
                    // The failure is recorded here, and the false return tells ExportMessage to
                    // skip the message.
                    ItemResult.RecordItemExportFailure(
                        this.config,
                        null,
                        this.importName,
                        MessageType.Mail,
                        string.Format(r.fu(-988725838), messageSummary.Id, exception.Message),
                        this.statistics);

                    return false;
                }
            }

            return true;
        }

        /// <summary>Gets the value of a message header.</summary>
        /// <param name="message">The message.</param>
        /// <param name="headerName">The header name.</param>
        /// <returns>The header value, or null when not present.</returns>
        private static string GetHeaderValue(Message message, string headerName)
        {
            // Header names are compared case-insensitively and the first match wins. The message
            // must carry a payload with a headers list.
            var header = message.Payload.Headers.FirstOrDefault(h => headerName.Equals(h.Name, StringComparison.OrdinalIgnoreCase));

            return header == null ? null : header.Value;
        }

        /// <summary>The export to email.</summary>
        /// <param name="messageInfo">The message info.</param>
        /// <param name="email">The email.</param>
        /// <param name="itemId">The item id.</param>
        private void ExportChatToEmail(Message messageInfo, Email email, string itemId)
        {
            // The chat body is base64url text decoded as UTF-8 and set as both the plain body and
            // the HTML body. With no body data, no body is assigned.
            if (messageInfo.Payload.Body != null && messageInfo.Payload.Body.Data != null)
            {
                email.Body = Encoding.UTF8.GetString(StringUtil.UrlSafeBase64Decode(messageInfo.Payload.Body.Data));
                email.SetHtmlBody(email.Body);
            }

            // itemId here is the sourceId passed in by ExportMessage. It is written under the same
            // header name used for ordinary mail.
            email.AddHeaderField(r.fu(-988726059), itemId);

            // InternalDate is milliseconds since the Unix epoch. When it is absent, the email date
            // is not assigned.
            if (messageInfo.InternalDate != null)
            {
                email.EmailDate = DateTimeUtility.FromEpochMilliseconds(messageInfo.InternalDate.Value);
            }

            // The header value is built from the thread id and the export domain between fixed
            // strings, so messages from the same chat thread get the same value.
            email.AddHeaderField(
                r.fu(-988725774), 
                r.fu(-988725823) + messageInfo.ThreadId + r.fu(-988726324) + this.config.GoogleExportDomain + r.fu(-988725815));

            if (messageInfo.Payload != null && messageInfo.Payload.Headers != null)
            {
                // Every original header is copied in after the headers added above.
                foreach (MessagePartHeader header in messageInfo.Payload.Headers)
                {
                    email.AddHeaderField(header.Name, header.Value);
                }
            }
        }
    }
}

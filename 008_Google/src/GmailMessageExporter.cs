/*
 * Exports one user's Gmail mailbox into the migration pipeline, one message at a time. Export
 * first loads the account's labels into a cache. It then runs an optional chats pass and a mail
 * pass over the paged message list, sending every listed message through MigrateSingleMail. That
 * method reads the sender headers and skips keys already seen in this session or recorded in
 * migration history. It downloads the message (raw MIME for mail, the full payload for chats),
 * maps its label ids to names and passes the MIME bytes to GoogleItemExporter. The session key set
 * and the label cache live on the instance, and a static lock serialises every call into the
 * import monitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using NLog;
using Core = mireza.Migration.Core;

/// <summary>
/// export emails for user
/// </summary>
internal sealed class GmailMessageExporter {
    // object used to synchronize write access to item processed list
    private static readonly object _lockDbAccess = new object();

    private readonly Configuration _settings;
    private readonly UserStatistics _userStatistics;
    /// <summary>
    /// Session key set of "sender-importName" strings; an Add that returns false is how
    /// MigrateSingleMail spots a message already handled by this instance, in either pass.
    /// </summary>
    private readonly HybridSet<string> dbWriteCache;
    /// <summary>
    /// Cache from label id to Label. UpdateLabelsInternal fills it, and CheckSetLabelsOnMessage
    /// extends it when a message carries an id not yet seen.
    /// </summary>
    private readonly Dictionary<string, Label> labels = new Dictionary<string, Label>();
    private readonly UserConfiguration _userConfiguration;
    private readonly string _userAlias;
    /// <summary>
    /// Source mailbox address resolved for the export direction. Every Gmail API call here targets
    /// it, while _userAlias (the import name) owns results and history entries.
    /// </summary>
    private readonly string exportedUserAlias;
    private readonly GmailService googleExportGmailService;
    /// <summary>
    /// May be null; every use below checks for null first, under _lockDbAccess.
    /// </summary>
    private readonly IImportMonitor _monitor;

    /// <summary>
    /// creates an instance of the EMail export object.
    /// </summary>
    /// <param name="settings">settings for migration</param>
    /// <param name="userConfiguration">user migration settings</param>
    /// <param name="userStatistics">user statistics</param>
    public GmailMessageExporter(Configuration settings, UserConfiguration userConfiguration, UserStatistics userStatistics, IImportMonitor monitor) {
        _settings = settings;
        _userConfiguration = userConfiguration;
        _userAlias = userConfiguration.ImportName;
        exportedUserAlias = GoogleAddressUtil.GetEmail(userConfiguration, settings, Direction.Export);
        _userStatistics = userStatistics;
        // Starts empty, so duplicate detection through this set covers only messages seen by this
        // exporter instance.
        dbWriteCache = new HybridSet<string>(false);
        // One Gmail service for the export mailbox is built here and reused for listing, header
        // reads, full downloads and label lookups.
        var userContext = new GoogleServiceFactory(_settings).Gmail(exportedUserAlias, true);
        googleExportGmailService = userContext;
        _monitor = monitor;
    }

    internal void PrefetchLabels() {
        googleExportGmailService.Users.Labels.List(exportedUserAlias).ExecuteWithRetry(_settings, null, ReturnBehaviour.Default, null, -1, true, ScopeMessageType.Mail);
    }

    /// <summary>
    /// updates status
    /// </summary>
    private void UpdateLabels() {
        try {
            _log.Debug("MigrateEMails: Update User Labels");
            _userStatistics.UpdateStatus("UpdateLabels", MigrationState.Processing);
            // Label loading runs inside a retry executor. If it still fails, the warning below is
            // logged and the exception is rethrown, so Export stops before any message is touched.
            new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 250, 10000)).Execute(UpdateLabelsInternal, "UpdateLabels-");
        } catch (Exception ex) {
            _log.Warn("UpdateLabels failed failed: " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// performs migration of mails
    /// </summary>
    public void Export() {
        _log.Debug("MigrateEMails");
        // Labels must be cached before messages are exported, because CheckSetLabelsOnMessage
        // resolves names from this cache before calling the API.
        UpdateLabels();
        // With chat export enabled, the chats pass runs first. Both passes share dbWriteCache, so
        // a key claimed in the chats pass is skipped in the mail pass.
        if (_settings.GoogleExportMigrateChats) {
            ExportInboxAndChats(chats: true);
        }

        ExportInboxAndChats(chats: false);
        // After both passes, stored ids are processed under the same lock that guards the per-item
        // CheckImport calls.
        lock (_lockDbAccess) {
            if (_monitor != null) {
                _monitor.ProcessStoredIds(_userStatistics, Core.MessageType.Unknown, null);
            }
        }
    }

    private void ExportInboxAndChats(bool chats) {
        _userStatistics.UpdateStatus("Export OODs-", MigrationState.Processing);
        var request = googleExportGmailService.Users.Messages.List(exportedUserAlias);
        // The search query depends on the pass, so the same listing code serves both chats and
        // ordinary mail.
        request.Q = GmailQueryHelper.GetQuery(_settings, chats);
        request.IncludeSpamTrash = true;
        var cnt = 0;
        // Pages are read until the request has no page token; a null response ends the loop at
        // once. cnt only numbers pages in the log lines.
        do {
            var response = request.ExecuteWithRetry(_settings, null, ReturnBehaviour.Default, null, -1, true, ScopeMessageType.Mail);
            if (response == null) break;
            // The next token is stored before the page is processed, because the loop condition
            // reads it from the request and not from the response.
            request.PageToken = response.NextPageToken;
            if (response.Messages == null || !response.Messages.Any()) {
                _log.Debug("ExportEMails: No messages for user: page:{0}", cnt++);
            } else {
                _log.Debug("ExportEMails: messages for user: page:{0} results: {1} of {2}", cnt++, response.Messages.Count, response.ResultSizeEstimate);
                foreach (var message in response.Messages) {
                    // DateTime.Now is taken per message, so every item gets its own export time
                    // rather than one time for the page.
                    MigrateSingleMail(message, DateTime.Now, chats);
                }
            }
        }
        while (!string.IsNullOrEmpty(request.PageToken));
    }

    /// <summary>
    /// migrates a single mail.
    /// </summary>
    /// <param name="message">message to migrate</param>
    /// <param name="time">migration time</param>
    /// <param name="chats">should we migrate into chats?</param>
    private void MigrateSingleMail(Message message, DateTime time, bool chats) {
        _log.Debug("MigrateSingleMail");

        // A false return means the header read failed and the failure is already recorded, so this
        // message is simply dropped.
        if (!FetchSenderAndReceiverAddress(message, chats, out var sender, out var from, out var to))
            return;

        // Without a source-user header, the sender key falls back to the message id at the export
        // domain, the same form the chats pass uses.
        if (string.IsNullOrEmpty(sender))
            sender = string.Format("{0}@{1}", message.Id, _settings.GoogleExportDomain);
        // The key pairs the sender value with the import name. For example, sender S and import
        // name N give "S-N", so the same sender exported for another target gets a different key.
        var itemUniqueId = sender + "-" + _userConfiguration.ImportName;

        _log.Debug("MigrateSingleMail:" + sender);

        // Check if sender-import combo existed before in current session
        if (!dbWriteCache.Add(itemUniqueId)) {
            _log.Debug("MigrateSingleMail:" + itemUniqueId + " Skip Already migrated email");
            return;
        }

        // Persisted history covers earlier runs; such items are reported as already migrated
        // instead of being downloaded again.
        if (MigrationHistoryManager.HadHistoryResult(_settings, _userAlias, itemUniqueId)) {
            _log.Debug("MigrateSingleMail:itemUnique:" + itemUniqueId + "  Skip Already migrated email");
            ItemResult.SaveAlreadyMigratedResult(_settings, _userStatistics, itemUniqueId, _userConfiguration.ImportName, reportType: Core.MessageType.Unknown);
            return;
        }

        var result = new ItemResultExport(_settings, _userAlias) {
            UserId = _userAlias,
            Details = string.Format("{0}: from:{1}", from, to),
            DetailedType = Core.MessageType.Unknown.ToString(),
            Id = itemUniqueId
        };

        Message fullMessage;
        try {
            var messageRequest = this.googleExportGmailService.Users.Messages.Get(exportedUserAlias, message.Id);
            // Chats are fetched in Full format because createSingleMail rebuilds them from payload
            // fields. Ordinary mail is fetched Raw and used as complete MIME.
            messageRequest.Format = chats
                ? UsersResource.MessagesResource.GetRequest.FormatEnum.Full
                : UsersResource.MessagesResource.GetRequest.FormatEnum.Raw;
            fullMessage = messageRequest.ExecuteWithRetry(_settings, null, ReturnBehaviour.Default, null, -1, true, ScopeMessageType.Mail);
        } catch (GoogleScopeException) {
            throw;
        } catch (Exception ex) {
            ItemResult.RecordItemExportFailure(_settings, null, _userAlias, Core.MessageType.Unknown, "Export Failure:" + message.Id + " - " + ex.Message, _userStatistics);
            return;
        }

        try {
            var email = new Chilkat.Email();
            if (chats) {
                createSingleMail(fullMessage, email, sender);
            } else {
                // Raw is URL-safe base64 of the whole MIME message. The source-user header is
                // added so the sender value travels with the exported mail.
                email.SetFromMimeBytes(StringUtil.UrlSafeBase64Decode(fullMessage.Raw));
                email.AddHeaderField(GoogleSmtpHeaderNames.xGoogleSrcUser, sender);
            }

            var requestLabels = CheckSetLabelsOnMessage(chats, fullMessage, itemUniqueId);
            // didInsert stays true when the item was already processed, so such an item still
            // counts as a success and is saved with code 201 and reason "Already processed".
            var didInsert = true;
            var currentItem = new GoogleItemExporter(_settings, _userConfiguration, itemUniqueId, Core.MessageType.Unknown, time);
            try {
                // skip imported items
                if (!currentItem.ItemHasBeenProcessed(_userAlias)) {
                    // create an email item
                    if (currentItem.ExportMessage(email.GetMimeBinary(), requestLabels, _userStatistics, GoogleExportEmailApi.GoogleApi, chats)) {
                        // The item is only saved after ExportMessage reports success; a false from
                        // either step skips the success result, the counter and the monitor call.
                        didInsert = currentItem.Save(_userStatistics, true);
                    } else {
                        didInsert = false;
                    }
                } else {
                    // we've already processed this item...
                    result.Code = 201;
                    result.Reason = "Already processed";
                }

                if (didInsert) {
                    result.Save(skipCheckAlreadyExported: true);
                    _userStatistics.EmailExportSuccess++;
                    lock (_lockDbAccess) {
                        // process stored ids if monitor is available
                        if (_monitor != null) {
                            _monitor.CheckImport(itemUniqueId, currentItem.OriginalSize, _userStatistics, Core.MessageType.Unknown);
                        }
                    }
                }
            } finally {
                // explicit disposal of item to free up space
                ((IDisposable)currentItem).Dispose();
            }
        } catch (GoogleScopeException) {
            // Scope and import-thread exceptions abort the export. Every other error increments
            // the failure count and is saved as an item error, and the next message follows.
            throw;
        } catch (ImportThreadException) {
            throw;
        } catch (Exception ex) {
            _userStatistics.EmailExportFailure++;
            ItemExporterBase.SaveItemError(result, _userAlias, itemUniqueId, Core.MessageType.Unknown, ex);
        }
    }

    /// <summary>
    /// fetches and checks label-ids assigned on message.
    /// </summary>
    /// <param name="chats">if chats, map all labels to single label</param>
    /// <param name="fullMessage">complete message with labels</param>
    /// <param name="uniqueId">sender</param>
    private List<string> CheckSetLabelsOnMessage(bool chats, Message fullMessage, string uniqueId) {
        // Returned empty when the message has no label ids, so the message is exported without
        // labels.
        var requestLabels = new List<string>();

        if (fullMessage.LabelIds != null && fullMessage.LabelIds.Count > 0) {
            // user wants to map everything in chat into specific labels
            if (chats || fullMessage.LabelIds.Contains("CHAT")) {
                requestLabels.Add(_settings.GoogleExportChatsLabel);
            } else {
                // get all labels assigned to this message
                foreach (var label in fullMessage.LabelIds) {
                    // Cached ids give names directly. Only unknown ids cost an API lookup, and the
                    // result is then cached for later messages.
                    if (labels.ContainsKey(label)) {
                        requestLabels.Add(labels[label].Name);
                    } else {
                        try {
                            // NotFound is passed together with ReturnBehaviour.Null. The null
                            // result that comes back is skipped, so a missing label drops only
                            // that name rather than failing the message.
                            var foundLabel = googleExportGmailService.Users.Labels.Get(exportedUserAlias, label).ExecuteWithRetry(_settings, new List<HttpStatusCode> { HttpStatusCode.NotFound }, ReturnBehaviour.Null, null, -1, true, ScopeMessageType.Mail);
                            if (foundLabel == null)
                                continue;
                            labels.Add(foundLabel.Id, foundLabel);
                            requestLabels.Add(foundLabel.Name);
                        } catch (GoogleScopeException) {
                            throw;
                        } catch (Exception ex) {
                            // Any other lookup error drops only this label; the message is still
                            // exported with the names it did resolve.
                            _log.Warn("Label Creation Failed for user" + uniqueId + " due to " + ex.Message);
                        }
                    }
                }
            }
        }

        return requestLabels;
    }

    /// <summary>
    /// fetches the sender and receiver address
    /// </summary>
    /// <param name="message">messsage</param>
    /// <param name="chats">if true uses predefined account to map to</param>
    /// <param name="sender">srender</param>
    /// <param name="from">from header</param>
    /// <param name="to">to header</param>
    private bool FetchSenderAndReceiverAddress(Message message, bool chats, out string sender, out string from, out string to) {
        // All three outputs start empty so they are set on every path, including the failure
        // return.
        to = string.Empty;
        from = string.Empty;
        sender = string.Empty;

        // Chats make no header request: the sender key is built from the message id, and "to" is
        // set to the do-not-process marker.
        if (chats) {
            // hard coded mapping vor chat messages
            sender = string.Format("{0}@{1}", message.Id, _settings.GoogleExportDomain);
            to = GoogleSmtpHeaderNames.xDoNotProcess;
        } else {
            // fetch the sender, from and to headers
            try {
                var headerRequest = this.googleExportGmailService.Users.Messages.Get(exportedUserAlias, message.Id);
                // Metadata format limited to three headers keeps this request small; the full body
                // is fetched later, only for messages that pass the duplicate checks.
                headerRequest.Format = UsersResource.MessagesResource.GetRequest.FormatEnum.Metadata;
                headerRequest.MetadataHeaders = new Google.Apis.Util.Repeatable<string>(new List<string> { GoogleSmtpHeaderNames.xGoogleSrcUser, GoogleSmtpHeaderNames.from, "To" });

                Message headerMessage = headerRequest.ExecuteWithRetry(_settings, null, ReturnBehaviour.Default, null, -1, true, ScopeMessageType.Mail);

                // Each value is null when its header is missing. MigrateSingleMail then replaces a
                // null or empty sender with the id-based fallback.
                sender = FetchHeaderValueFromMessage(headerMessage, GoogleSmtpHeaderNames.xGoogleSrcUser);
                from = FetchHeaderValueFromMessage(headerMessage, GoogleSmtpHeaderNames.from);
                to = FetchHeaderValueFromMessage(headerMessage, "To");

                _log.Debug(string.Format("FetchSenderAndReceiverAddress:SrcHeader found src:'{0}',to:'{1}',size:{2}", sender, to, headerMessage.SizeEstimate));
            } catch (GoogleScopeException) {
                throw;
            } catch (Exception ex) {
                // The failure is recorded here, so the caller only has to stop on false.
                ItemResult.RecordItemExportFailure(_settings, null, _userAlias, Core.MessageType.Unknown, string.Format("Export Failure:{0} - {1}", message.Id, ex.Message), _userStatistics);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// extracts the header value from message
    /// </summary>
    /// <param name="headerMessage">message with headers</param>
    /// <param name="headerName">header to extract</param>
    private static string FetchHeaderValueFromMessage(Message headerMessage, string headerName) {
        string fetchHeaderName = headerName;
        // Header names match case-insensitively and the first match wins; null is returned when no
        // header has that name.
        var selectedHeaderData = headerMessage.Payload.Headers.FirstOrDefault(spec => fetchHeaderName.Equals(spec.Name, StringComparison.OrdinalIgnoreCase));
        return selectedHeaderData != null ? selectedHeaderData.Value : null;
    }

    /// <summary>
    /// adds attributes to mime message based on google specific headers.
    /// </summary>
    /// <param name="parsedMessage">message with headers</param>
    /// <param name="googleEmail">mime email to update</param>
    /// <param name="sender">sender frmo headers</param>
    private void createSingleMail(Message parsedMessage, Chilkat.Email googleEmail, string sender) {
        var messageContent = parsedMessage.Payload.Body;

        // Build the message from the text
        if (messageContent != null && messageContent.Data != null) {
            // The decoded bytes are read as UTF-8 and used as both the plain body and the HTML
            // body.
            googleEmail.Body = Encoding.UTF8.GetString(StringUtil.UrlSafeBase64Decode(messageContent.Data));
            googleEmail.SetHtmlBody(googleEmail.Body);
        }

        googleEmail.AddHeaderField(GoogleSmtpHeaderNames.xGoogleSrcUser, sender);

        // InternalDate is in epoch milliseconds; without it the email keeps its default date.
        if (parsedMessage.InternalDate.HasValue)
            googleEmail.EmailDate = DateTimeUtility.FromEpochMilliseconds(parsedMessage.InternalDate.Value);

        // Adds a thread-reference header built from the thread id and the export domain.
        googleEmail.AddHeaderField("X-Gmailbackup-Thread", "http://mail.google.com/mail/#all/" + parsedMessage.ThreadId + ".eml" + "@" + _settings.GoogleExportDomain + ">");

        // Every payload header is copied in order, after the fields added above.
        if (parsedMessage.Payload != null && parsedMessage.Payload.Headers != null) {
            foreach (var header in parsedMessage.Payload.Headers) {
                googleEmail.AddHeaderField(header.Name, header.Value);
            }
        }
    }

    /// <summary>
    /// updates labels from api call.
    /// </summary>
    private void UpdateLabelsInternal() {
        // The indexer overwrites entries by id, so a run repeated by the retry executor refreshes
        // the cache instead of throwing on duplicate keys.
        var labelResponse = googleExportGmailService.Users.Labels.List(exportedUserAlias).ExecuteWithRetry(_settings, null, ReturnBehaviour.Default, null, -1, true, ScopeMessageType.Mail);
        foreach (var label in labelResponse.Labels) {
            _log.Debug("ParseExistingLabel:" + label.Id + ": " + label.Name);
            labels[label.Id] = label;
        }
    }

    private static NLog.Logger _log = NLog.LogManager.GetLogger(typeof(GmailMessageExporter).Name);

    private sealed class ExportState {
        public string Tag;
    }
}

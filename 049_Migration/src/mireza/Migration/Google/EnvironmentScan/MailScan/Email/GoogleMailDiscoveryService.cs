using AutoMapper;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Google.Policies;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Http;
using Google.Apis.Requests;
using Google.Apis.Util;
using NLog;
using Polly;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace mireza.Migration.Google.EnvironmentScan.MailScan.Email
{
    /// <summary>
    /// Three-stage pipeline: Find lists message ids into pageResults, a page worker batch-fetches
    /// each page, and a retry worker refetches ids left in missingMessages one by one. Every result
    /// lands in discoveredMessages.
    /// </summary>
    public class GoogleMailDiscoveryService : IGoogleMailDiscoveryService
    {
        static Logger logger = LogManager.GetLogger("GoogleMailDiscoveryService");
        private readonly ItemToScan user;
        private readonly Core.Configuration configuration;
        private readonly GmailService gMailService;
        private readonly GMailSettingsService gMailSettingsService;
        private readonly string gMailBatchUriOverride;
        private readonly ISyncPolicy batchPolicy;
        private readonly ISyncPolicy<ListMessagesResponse> listPolicy;
        private readonly ISyncPolicy<Message> messagePolicy;
        private readonly IUserErrorTracker userErrorTracker;
        private readonly string[] messageHeaders = new string[] { "Subject" };
        private readonly string[] messageFields = new string[] { "labelIds", "sizeEstimate", "internalDate" };
        /// <summary>
        /// Completed by Find once the listing ends or fails; the page worker stops consuming only
        /// after that or on cancellation.
        /// </summary>
        private readonly System.Collections.Concurrent.BlockingCollection<IList<string>> pageResults = new System.Collections.Concurrent.BlockingCollection<IList<string>>();
        /// <summary>
        /// Filled by batch callbacks that failed with a retryable error or returned nothing, and
        /// completed once page processing ends, so the retry worker can finish.
        /// </summary>
        private readonly BlockingCollection<string> missingMessages = new BlockingCollection<string>();

        /// <summary>
        /// Completed only by ProcessMissingMessageDetails; if that worker never completes it,
        /// enumerating Find's result blocks until its token is cancelled.
        /// </summary>
        private readonly System.Collections.Concurrent.BlockingCollection<EmailScanItem> discoveredMessages = new System.Collections.Concurrent.BlockingCollection<EmailScanItem>();
        public GoogleMailDiscoveryService(ItemToScan user, Core.Configuration configuration, ISyncPolicy batchPolicy, ISyncPolicy<ListMessagesResponse> listPolicy, ISyncPolicy<Message> messagePolicy, IUserErrorTracker errorTracker)
        {
            this.user = user ?? throw new ArgumentNullException("user");
            this.configuration = configuration ?? throw new ArgumentNullException("configuration");

            this.gMailService = new GoogleServiceFactory(this.configuration).Gmail(user.ExportUserName, export: true);
            // Captured once so every per-page BatchRequest posts to the same batch endpoint as the
            // service.
            this.gMailBatchUriOverride = this.gMailService.BatchUri;
            this.batchPolicy = batchPolicy ?? throw new ArgumentNullException("batchPolicy");
            this.listPolicy = listPolicy ?? throw new ArgumentNullException("listPolicy");
            this.messagePolicy = messagePolicy ?? throw new ArgumentNullException("messagePolicy");
            this.userErrorTracker = errorTracker ?? throw new ArgumentNullException("errorTracker");
            this.gMailSettingsService = new GMailSettingsService(this.configuration, true);
        }

        /// <summary>
        /// Leaves every field null, so calling Find on this instance throws; it serves only members
        /// that need no state.
        /// </summary>
        public GoogleMailDiscoveryService()
        {
        }

        public IEnumerable<EmailScanItem> Find()
        {
            return this.Find(CancellationToken.None);
        }

        public string GetMailboxType()
        {
            return string.Empty;
        }

        public bool HasArchiveMailbox()
        {
            return false;
        }

        public long GetAttachmentSize(string itemId)
        {
            return 0;
        }

        /// <summary>
        /// Discover all GMail Messages
        /// </summary>
        /// <param name="cancellationToken">the cancellation token</param>
        public virtual IEnumerable<EmailScanItem> Find(CancellationToken cancellationToken)
        {
            // Both workers start below, so cancelling before this point avoids leaving them
            // waiting on collections that are never completed.
            cancellationToken.ThrowIfCancellationRequested();
            var messageListRequest = this.gMailService.Users.Messages.List(user.ExportUserName);
            messageListRequest.PrettyPrint = false;
            messageListRequest.IncludeSpamTrash = GmailQueryHelper.GetIncludeSpamTrashParameter(this.configuration.MigrationFolders);
            messageListRequest.MaxResults = 50;
            messageListRequest.Q = GmailQueryHelper.GetQuery(this.configuration, MailProcessingMode.Backup);

            // start processing the found message ids
            Task.Run(() =>
            {
                logger.Debug("Starting page processing for user '{0}'.", this.user);
                this.DoPageProcessing(cancellationToken);
                // Must follow DoPageProcessing; completing earlier would let the retry worker exit
                // while batch callbacks still add ids.
                this.missingMessages.CompleteAdding();
            }, cancellationToken);
            Task.Run(() => this.ProcessMissingMessageDetails(cancellationToken), cancellationToken);

            do
            {
                cancellationToken.ThrowIfCancellationRequested();

                ListMessagesResponse messagesResponse;
                try
                {
                    // The request object is reused across pages; only its PageToken changes
                    // between calls.
                    messagesResponse = this.listPolicy.Execute(context => messageListRequest.Execute(), new Context("List (next)"));
                }
                catch (Exception ex)
                {
                    var message = $"Failed to find messages for user '{this.user}'.";
                    logger.Error(ex, message);
                    this.userErrorTracker.TrackError(this.user, message, userLevelError: true);
                    // Completing here lets the page worker drain and finish. The early empty
                    // result discards anything already discovered, although both workers keep
                    // running until they finish.
                    this.pageResults.CompleteAdding();
                    return Enumerable.Empty<EmailScanItem>();
                }

                // Must be set before the loop condition; a null or empty token ends paging.
                messageListRequest.PageToken = messagesResponse.NextPageToken;


                var messages = messagesResponse.Messages;
                // An empty page still continues the loop while a next-page token exists.
                if (messages == null || !messages.Any())
                {
                    logger.Warn("No messages found for user '{0}'.", this.user);
                }
                else
                {
                    // Add the page for processing.
                    this.pageResults.Add(
                        messages
                            .Where(m => !string.IsNullOrEmpty(m?.Id))
                            .Select(m => m.Id)
                            .ToList(),
                        cancellationToken);

                }

            } while (!string.IsNullOrEmpty(messageListRequest.PageToken));

            logger.Debug("Gmail page iteration complete for user '{0}'.", this.user);
            // Without this, DoPageProcessing blocks until cancellation and discoveredMessages never
            // completes.
            this.pageResults.CompleteAdding();

            // let the caller iterate over the found messages as they are being discovered
            // accumulated all the missing details of those messages.
            return this.discoveredMessages.GetConsumingEnumerable(cancellationToken);
        }

        /// <summary>
        /// processes message ids in batches. The batch size is large and so the responses may end up
        /// not appearing and will need to be requeued
        /// </summary>
        /// <param name="cancellationToken"></param>
        private void DoPageProcessing(CancellationToken cancellationToken)
        {
            // loop much of the execution of the call
            foreach (var page in this.pageResults.GetConsumingEnumerable(cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The gmail client prefers to create the batch request from the
                // gmail client so it can add the gmail client headers
                // this request has to be created for each attempt as the request policy
                // may, in the future do a freeze before requeuing. In addition the request will
                // be disposed of.
                var batchRequest = new BatchRequest(this.gMailService, this.gMailBatchUriOverride);

                // queue each message request except not for this attempt
                // so we get a full list.
                foreach (var messageId in page)
                {
                    // The callback closes over messageId, so each result is matched to its id
                    // regardless of the response order.
                    batchRequest.Queue<Message>(
                        this.CreateGetMessageRequest(messageId, false),
                        (content, error, i, message) =>
                        {
                            this.OnMessageResult(messageId, content, error);
                        });
                }

                logger.Debug("Queued {1} messages for batch process for user '{0}'", user, batchRequest.Count);

                // execute
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                try
                {
                    // Wait(cancellationToken) turns cancellation into OperationCanceledException,
                    // which is rethrown and ends this worker without completing missingMessages.
                    this.batchPolicy.Execute(c => batchRequest.ExecuteAsync(cancellationToken).Wait(cancellationToken), new Context("Page Batch"));

                }
                catch (OperationCanceledException) { throw; }
                catch (AggregateException aex)
                {
                    foreach (var ex in aex.Flatten().InnerExceptions)
                    {
                        var message = $"Failed to find messages for user '{this.user}' : {ex.GetFlattenedMessage()}.";
                        logger.Error(ex, message);
                        this.userErrorTracker.TrackError(this.user, message, userLevelError: true);
                    }
                    // A page that failed as a whole is not requeued; its ids are only reported.
                    continue;
                }
                catch (Exception ex)
                {
                    var message = $"Failed to find messages for user '{this.user}'.";
                    logger.Error(ex, message);
                    this.userErrorTracker.TrackError(this.user, message, userLevelError: true);
                    continue;
                }
                finally
                {
                    stopwatch.Stop();
                    // Batches over 5000 ms are logged as warnings; faster ones only at debug
                    // level.
                    if (stopwatch.ElapsedMilliseconds > 5000)
                    {
                        logger.Warn("Batch processing skewed to {1} milliseconds for the user {0}", user, stopwatch.ElapsedMilliseconds);
                    }
                    else
                    {
                        logger.Debug("Batch processing completed in {1} milliseconds for the user {0}", user, stopwatch.ElapsedMilliseconds);
                    }
                }
            }
        }

        /// <summary>
        /// When GMail Has a failure it can return a null message and the error.
        /// In this instance we are queueing the
        ///  This has to be done because batch results are disposed.
        /// </summary>
        /// <param name="messageId">the google message id</param>
        /// <param name="message">the message, maybe null on error</param>
        /// <param name="error">the request error, may be null on success</param>
        private void OnMessageResult(string messageId, Message message, RequestError error)
        {
            // throttle if needed
            this.ApplyThrottle();

            if (error != null)
            {
                var logMessage = $"Failed to get message '{this.user}/{messageId}' : '{error.Code}/{error.Message}'-";

                // Only retryable errors are requeued; any other error drops the message after it
                // is logged.
                if (GoogleApiPolicyHelper.IsRetryableRequestError(error))
                {
                    logMessage += "Requeuing";
                    // queue this message to be requested at a later time.
                    this.missingMessages.Add(messageId);
                }

                logger.Error(logMessage);
                this.userErrorTracker.TrackError(this.user, logMessage, userLevelError: false);
                return;
            }

            // No error and no message counts as retryable and is always requeued.
            if (message == null)
            {
                var mesage = $"Failed to get message '{this.user}/{messageId}' : 'no error or message returned'-";
                logger.Error(mesage);
                this.userErrorTracker.TrackError(this.user, mesage, userLevelError: false);
                this.missingMessages.Add(messageId);

                return;
            }

            this.discoveredMessages.Add(this.MapMessage(message));
        }

        private void ApplyThrottle()
        {
            if (!this.configuration.GmailDiscoveryThrottleEnabled)
            {
                return;
            }

            var throttleKey = "Gmail-Discovery";

            // Both limits must pass; each Wait blocks the calling thread until its limiter allows
            // the event.
            RateLimiter.LimitEvent(throttleKey + "-PS", TimeSpan.FromSeconds(1), this.configuration.GmailDiscoveryRequestPerSecondLimit).Wait();
            RateLimiter.LimitEvent(throttleKey + "-100S", TimeSpan.FromSeconds(100), this.configuration.GmailDiscoveryRequestPerHundredSecondsLimit).Wait();
        }

        /// <summary>
        /// Description - Loop through the missing message id
        /// The actual implementation of backup item discovery doesn't use threads. Using a global http Client
        /// </summary>
        private void ProcessMissingMessageDetails(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Run X tasks in parallel to allow for the throughput to exceed 1 per request
            // the policy handles waiting, so throttling can be done there appropriately
            // note the value has to account for 16 calls per GMail API call and the quota per second is 250QPS.
            Parallel.For(0, 2, new ParallelOptions() { CancellationToken = cancellationToken }, (i) =>
            {
                foreach (var messageId in this.missingMessages.GetConsumingEnumerable(cancellationToken))
                {
                    var message_request = this.CreateGetMessageRequest(messageId, true);
                    logger.Debug("Retrieving missing message for user {user}/{message}", user, messageId);

                    try
                    {
                        var result = this.messagePolicy.Execute((context) => message_request.Execute(), new Context($"Batching-{messageId}-RetryGet"));

                        logger.Debug("Found message for user {user}/{message}", user, messageId);
                        // A failure here is critical because this is the last attempt for that id.
                        this.discoveredMessages.Add(this.MapMessage(result),cancellationToken);
                    }
                    catch (OperationCanceledException) { throw; }
                    catch (Exception ex)
                    {
                        var message = $"Failed to find message for user '{this.user}/{messageId}'.";
                        logger.Error(ex, message);
                        this.userErrorTracker.TrackError(this.user, message, userLevelError: true);
                    }
                }
            });

            // signal that there aren't new messages being processed.
            logger.Debug("completed missing message processing for user {user}", user);
            // Runs after both loops end, which happens only once missingMessages is completed and
            // empty.
            this.discoveredMessages.CompleteAdding();
        }

        private UsersResource.MessagesResource.GetRequest CreateGetMessageRequest(string messageId, bool useFields)
        {
            // collect the details needed from the message we need;
            var message_request = this.gMailService.Users.Messages.Get(user.ExportUserName, messageId);
            message_request.PrettyPrint = false;
            // Quota is attributed per exported user rather than to one shared caller.
            message_request.QuotaUser = user.ExportUserName;

            // we are using the metadata format to make the result payload smaller
            // the actual email item discovery doesn't need this over the simple format.
            // also create a header to request the
            if (useFields)
            {
                message_request.Format = UsersResource.MessagesResource.GetRequest.FormatEnum.Metadata;
                message_request.Fields = string.Join(",", this.messageFields);
                message_request.MetadataHeaders = new Repeatable<string>(this.messageHeaders);
            }
            else
            {
                message_request.Format = UsersResource.MessagesResource.GetRequest.FormatEnum.Full;
            }

            return message_request;
        }

        private EmailScanItem MapMessage(Message message)
        {
            // A missing internal date maps to DateTime.MinValue.
            var internalDate = message.InternalDate.HasValue ? DateTimeUtility.FromEpochMilliseconds(message.InternalDate.Value) : DateTime.MinValue;

            var labels = message.LabelIds?.Select(a => new EmailScanFolder { Key = a, Name = a, IsSubFolderOfInbox = false, IsReserved = false }).ToList();
            var labelSet = new HashSet<EmailScanFolder>(labels ?? new List<EmailScanFolder>());

            var item = new EmailScanItem
            {
                Date = internalDate,
                IsArchived = !message.LabelIds?.Any() ?? true,
                IsDeleted = message.LabelIds?.Contains("TRASH") ?? false,
                Size = message.SizeEstimate.GetValueOrDefault(),
                FoldersOrLabels = labelSet
            };

            return item;
        }
    }
}

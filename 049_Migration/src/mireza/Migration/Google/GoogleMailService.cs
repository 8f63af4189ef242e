/*
 * Moves mail between Gmail mailboxes and local streams over hand-built HTTP requests. Uploads send
 * a multipart/related body: a JSON metadata part with label IDs, then the RFC 822 bytes. Downloads
 * scan the JSON reply for the "raw" member and base64url-decode it into a resettable output
 * stream. Every HTTP path refreshes an OAuth service-account token when it is empty or past
 * expiry. Each path retries by calling itself with a higher retry count, so attempts run until the
 * count passes GMailRetryCount or a fatal result comes back. The 500 and duplicate paths first
 * search the mailbox by RFC 822 Message-ID to see whether the upload already landed.
 */
using mireza.Common;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using Google.Apis;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.GData.Apps.Migration;
using Google.GData.Client;
using Google.GData.Extensions.Apps;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using static mireza.Migration.Google.GoogleExtensions;

namespace mireza.Migration.Google
{
    public class GoogleMailService : ServiceBase, IGMailService
    {
        public const string GMailApiImportApiName = "/gmail/v1/users/{0}/messages/import";
        /// <summary>
        /// Import endpoint as a multipart upload; {0} is the mailbox user, filled with
        /// string.Format.
        /// </summary>
        public const string GMailApiImportPostTemplate = "https://www.googleapis.com/upload/gmail/v1/users/{0}/messages/import?uploadType=multipart";
        public const string GMailApiInsertApiName = "/gmail/v1/users/{0}/messages";
        /// <summary>
        /// Insert endpoint used by SendIndividualMail; Message may append "&amp;deliveredTo=true"
        /// to the formatted URL.
        /// </summary>
        public const string GMailApiInsertPostTemplate = "https://www.googleapis.com/upload/gmail/v1/users/{0}/messages?uploadType=multipart";
        public const string GMailApiGetApiName = "/gmail/v1/users/{0}/messages/{1}";
        /// <summary>
        /// Asks for the raw format and only the raw field, which is the JSON shape
        /// ParseGmailResponseStream scans for.
        /// </summary>
        public const string GMailApiGetTemplate = "https://www.googleapis.com/gmail/v1/users/{0}/messages/{1}?format=raw&fields=raw";

        private static readonly Logger _logger = LogManager.GetLogger(Assembly.GetExecutingAssembly().GetName().Name);
        /// <summary>
        /// The single double-quote byte that opens and closes the encoded value in the JSON reply.
        /// </summary>
        private static readonly byte[] quoteBytes = Encoding.ASCII.GetBytes("\"");
        /// <summary>
        /// The quoted JSON key whose value holds the base64url message text.
        /// </summary>
        private static readonly byte[] rawKeyBytes = Encoding.ASCII.GetBytes("\"raw\"");

        /// <summary>
        /// The readonly modifier fixes only the reference; the token inside is refreshed in place
        /// and then reused by later calls on this instance.
        /// </summary>
        private readonly OAuth2Parameters _adminParameters;
        private readonly OAuth2Parameters _userParameters;
        private readonly string _userId;
        private readonly bool _isExportMode;
        private readonly Direction _direction;
        private Service _service;
        private readonly string _userEmail;
        private int _timeout;

        /// <summary>
        /// Sets no token parameters and no direction, and every method that sends or fetches over
        /// HTTP reads _adminParameters or _userParameters; TestGMailApi does not.
        /// </summary>
        public GoogleMailService(Configuration configuration, string userEmail, string userId) : base(configuration)
        {
            _userId = userId;
            _userEmail = userEmail;
        }

        public GoogleMailService(Configuration configuration, string adminEmail, string userEmail, string userId, Direction direction) : base(configuration)
        {
            _userId = userId;
            _userEmail = userEmail;
            _direction = direction;
            _isExportMode = direction == Direction.Export;
            // The admin token uses the configured admin scopes, and the user token uses the mail
            // scopes picked for the import or export direction.
            _adminParameters = BuildAuthParameters(_configuration, adminEmail, _isExportMode, _configuration.AdminScopes);
            _userParameters = BuildAuthParameters(_configuration, userEmail, _isExportMode, GetMailScopes(configuration, _isExportMode));
        }

        public Service Service
        {
            get { return _service; }
            set { _service = value; }
        }

        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        public void TestGMailApi(bool export)
        {
            // Lists the user's labels as a probe; the result is thrown away, so the call matters
            // only for whether the request goes through.
            new GoogleServiceFactory(_configuration)
                .Gmail(_userEmail, export)
                .Users.Labels.List(_userEmail)
                .ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, export, ScopeMessageType.Mail);
        }

        /// <summary>
        /// Posts one raw RFC 822 message to the given URL with the admin token, retrying through
        /// recursion. With GMailRetryCount 3, attempts run with retryCount 0 to 4, so five tries at
        /// most, since the stop test is retryCount greater than the limit.
        /// </summary>
        public BatchResult SendMailToGroup(string id, string url, Stream dataStream, int retryCount, FailedItemRetry failedItemRetry)
        {
            _logger.Debug("Creating HTTP request: {0} for Message Id {1}", id, retryCount);
            // Rewinds before each attempt so a retry resends the whole message, not the remainder
            // left by a failed copy.
            dataStream.Seek(0, SeekOrigin.Begin);

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.UserAgent = VersionHelper.GetUserAgent();
                request.ContentType = "message/rfc822";
                // With write buffering turned off below and no chunking, HttpWebRequest needs the
                // exact length up front, so the stream must be seekable with a known Length.
                request.ContentLength = dataStream.Length;
                request.Method = "POST";
                request.KeepAlive = false;
                request.AllowAutoRedirect = true;
                request.Timeout = _configuration.GMailTimeout;
                request.ReadWriteTimeout = _configuration.GMailTimeout;
                request.AllowWriteStreamBuffering = false;

                GoogleTokenHelper tokenHelper = new GoogleTokenHelper(_configuration, _direction);

                // Refreshes only when there is no token yet or the stored expiry has passed; the
                // refreshed values stay in _adminParameters for later calls.
                if (string.IsNullOrEmpty(_adminParameters.AccessToken) || (DateTime.UtcNow >= _adminParameters.TokenExpiry))
                {
                    OAuthUtil.GetServiceAccountAccessToken(_adminParameters, tokenHelper.OAuth2TokenIssued);
                }

                request.Headers.Set(HttpRequestHeader.Authorization, string.Format("{0} {1}",
                    _adminParameters.TokenType, _adminParameters.AccessToken));
                request.Headers.Add("X-GM-Message-State", "TRASH");
                ApiStats.IncrementApiLogCount("Messages.Import");

                using (Stream st = request.GetRequestStream())
                {
                    dataStream.CopyTo(st);
                }

                using (HttpWebResponse resp = (HttpWebResponse)request.GetResponse())
                {
                    return new BatchResult
                    {
                        Id = id,
                        Code = (int)resp.StatusCode,
                        Reason = GoogleConstants.ResultSuccess
                    };
                }
            }
            catch (WebException webException)
            {
                // HandleWebException may return null. In that case only the retry count decides,
                // and a generic 500 result carrying the exception message is built once retries
                // run out.
                BatchResult badResult = HandleWebException(id, retryCount, webException, _adminParameters, _userId, _isExportMode);

                // check for max retries, or a fatal error
                if (retryCount > _configuration.GMailRetryCount || (badResult != null && badResult.Fatal))
                {
                    return badResult ?? new BatchResult
                    {
                        Id = id,
                        Code = (int)HttpStatusCode.InternalServerError,
                        Reason = webException.Message,
                        FailedItem = failedItemRetry
                    };
                }

                // no non-fatal error, so we can retry
                return SendMailToGroup(id, url, dataStream, retryCount + 1, failedItemRetry);
            }
            catch (Exception ex)
            {
                // Any non-web failure is retried the same way, up to the same limit, but is never
                // treated as fatal.
                _logger.Debug("Id: {0} Exception Message: {1}", id, ex.Message);

                // check for max retries.
                return retryCount > _configuration.GMailRetryCount
                    ? new BatchResult
                    {
                        Id = id,
                        Code = (int)HttpStatusCode.InternalServerError,
                        Reason = ex.Message,
                        FailedItem = failedItemRetry
                    }
                    : SendMailToGroup(id, url, dataStream, retryCount + 1, failedItemRetry);
            }
        }

        public BatchResult SendIndividualMail(GMailMessage message, GmailService gmailService, FailedItemRetry failedItemRetry)
        {
            // The URL is passed by reference because Message may append a query parameter for
            // vault-only items.
            string url = string.Format(GMailApiInsertPostTemplate, _userEmail);

            Message gMailMsg = Message(ref url, message.MailItem);
            BatchResult batchResult = UploadItemToGmail(message, url, message.DataStream, gMailMsg, 0, gmailService,
                failedItemRetry, nameof(SendIndividualMail));

            // In deprovisioning mode, on every insert duplication error we check
            // if the message was nevertheless imported into the target user's mailbox.
            if (!_configuration.IsDeprovisioningMode || !batchResult.Code.Equals(400) || string.IsNullOrEmpty(batchResult.Reason) ||
                !batchResult.Reason.Contains("The message already exists in the mailbox"))
            {
                // Outside deprovisioning mode, and for any result other than a 400 with the
                // duplicate text, the first upload result is returned unchanged.
                return batchResult;
            }

            _logger.Debug("Duplication detected for Message Guid {0} ({1}) - {2}", message.Guid, message.Rfc822MessageId, batchResult.Reason);

            // let's first do a simple check if the message is already in the target mailbox
            // if not, let's upload it again
            if (!MessageExists(message, gmailService))
            {
                // The 400 claimed a duplicate but no message with that Message-ID was found, so
                // the upload runs again with its retry count back at zero.
                _logger.Debug("Found missing Message Guid {0} ({1})", message.Guid, message.Rfc822MessageId);

                // Rebuilt from the template, so this second upload does not carry any parameter
                // Message appended to the first URL.
                url = string.Format(GMailApiInsertPostTemplate, _userEmail);

                return UploadItemToGmail(message, url, message.DataStream, gMailMsg, 0, gmailService, failedItemRetry,
                    "SendIndividualMail-retry");
            }

            _logger.Debug("Message Guid {0} ({1}) found in mailbox", message.Guid, message.Rfc822MessageId);

            // The message is already there, so the duplicate counts as a successful insert and is
            // reported as 201 Created.
            return new BatchResult(message.Guid, (int)HttpStatusCode.Created, "OK");
        }

        private bool MessageExists(GMailMessage mailItem, GmailService service)
        {
            // Searches the target user's mailbox with the Gmail query operator rfc822msgid,
            // matching on the message's Message-ID header.
            UsersResource.MessagesResource.ListRequest req =
                service.Users.Messages.List(_userEmail);

            req.Q = "rfc822msgid:" + mailItem.Rfc822MessageId;

            // We only want to check if we've received a confirmation that 
            // at least one email exists with this message ID.
            req.MaxResults = 1;

            ListMessagesResponse res = req.ExecuteWithRetry(_configuration);

            // A non-zero result count indicates that the system found
            // the message we tried to insert to be already in the mailbox.
            return res.Messages?.Count > 0;
        }

        /// <summary>
        /// Builds the insert metadata. A vault-marked item gets an empty label list and an extra
        /// URL parameter. Any other item gets its own label names plus the system label IDs mapped
        /// from its property flags.
        /// </summary>
        private static Message Message(ref string url, MailItemEntry mailItemEntry)
        {
            Message msg = new Message
            {
                LabelIds = new List<string>()
            };

            // The VAULT check comes before the switch, so a vault item's flags never reach the
            // switch below.
            if (mailItemEntry.MailItemProperties.Contains(MailItemPropertyElement.VAULT))
            {
                // if we only have the vault label, make sure
                // deliveries are included
                url += "&deliveredTo=true";

                return msg;
            }

            // Custom label names come first; the system IDs added below are appended after them,
            // with no check for duplicates.
            msg.LabelIds = mailItemEntry.Labels.Select(a => a.LabelName).ToList();

            // It's impossible to set isDraft, isInbox, isSent, isTrash, isUnread
            // hence we use a set of matching IDs
            // https://developers.google.com/gmail/api/v1/reference/users/messages/insert

            foreach (MailItemPropertyElement item in mailItemEntry.MailItemProperties)
            {
                switch (item.Value)
                {
                    case MailItemPropertyElement.MailItemProperty.IS_DRAFT:
                        msg.LabelIds.Add("DRAFT");
                        break;
                    case MailItemPropertyElement.MailItemProperty.IS_INBOX:
                        msg.LabelIds.Add("INBOX");
                        break;
                    case MailItemPropertyElement.MailItemProperty.IS_SENT:
                        msg.LabelIds.Add("SENT");
                        break;
                    case MailItemPropertyElement.MailItemProperty.IS_STARRED:
                        msg.LabelIds.Add("STARRED");
                        break;
                    case MailItemPropertyElement.MailItemProperty.IS_TRASH:
                        msg.LabelIds.Add("TRASH");
                        break;
                    case MailItemPropertyElement.MailItemProperty.IS_UNREAD:
                        msg.LabelIds.Add("UNREAD");
                        break;
                    default:
                        // Any property other than the six mapped flags stops the whole upload with
                        // an exception instead of being ignored.
                        throw new ArgumentOutOfRangeException();
                }
            }

            return msg;
        }

        /// <summary>
        /// Streams one message's decoded MIME text into toStream with the user token. It retries by
        /// recursion and rethrows once retryCount passes GMailRetryCount, so the caller sees the
        /// last exception.
        /// </summary>
        public void GetEmailMessage(string id, string url,
            ResettableCryptoStream toStream, int retryCount = 0)
        {
            GoogleTokenHelper tokenHelper = new GoogleTokenHelper(_configuration, _direction);

            try
            {
                _logger.Debug("Fetch Mime Message for {0} - retry # {1}", id, retryCount);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.UserAgent = VersionHelper.GetUserAgent();
                request.Method = "GET";
                request.KeepAlive = false;
                request.AllowAutoRedirect = true;
                request.Timeout = _configuration.GMailTimeout;
                request.ReadWriteTimeout = _configuration.GMailTimeout;

                // Same lazy refresh rule as the upload paths, but against the user token, since
                // reading a mailbox uses the user's mail scopes.
                if (string.IsNullOrEmpty(_userParameters.AccessToken) || (DateTime.UtcNow >= _userParameters.TokenExpiry))
                {
                    OAuthUtil.GetServiceAccountAccessToken(_userParameters, tokenHelper.OAuth2TokenIssued);
                }

                request.Headers.Set(HttpRequestHeader.Authorization, string.Format("{0} {1}",
                    _userParameters.TokenType, _userParameters.AccessToken));
                ApiStats.IncrementApiLogCount(nameof(GetEmailMessage));

                using (WebResponse response = request.GetResponse())
                {
                    if (retryCount > 0)
                    {
                        _logger.Trace("Retry: {0} - retrieved response", id);
                    }

                    using (Stream responseStream = response.GetResponseStream())
                    {
                        if (retryCount > 0)
                        {
                            _logger.Trace("Retry: {0} - accessing response stream", id);
                        }

                        // The flag is true only on retries, which turns on the one-shot trace
                        // messages inside the parser.
                        ParseGmailResponseStream(responseStream, toStream, id, retryCount > 0);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Debug("Id: {0} Exception Message: {1}", id, e.Message);

                // The test runs before the stream reset, so on the final failure toStream keeps
                // whatever partial output it already holds.
                if (retryCount > _configuration.GMailRetryCount)
                {
                    throw; // Caller will handle
                }

                // Reset the CryptoStream before retrying
                toStream?.Reset();

                // let's see if we've received an unauthorized response
                // we should, then, try to refresh our token
                if (e is WebException && ((WebException)e).Response != null &&
                    ((HttpWebResponse)((WebException)e).Response).StatusCode == HttpStatusCode.Unauthorized)
                {
                    // A 401 forces a new token even if the stored expiry has not passed. Other
                    // errors keep the current token and simply retry.
                    OAuthUtil.GetServiceAccountAccessToken(_userParameters, tokenHelper.OAuth2TokenIssued);
                }

                // retry..
                GetEmailMessage(id, url, toStream, retryCount + 1);
            }
        }

        /// <summary>
        /// Reads the JSON reply in 3072-byte chunks. It finds the opening quote of the "raw" value,
        /// then hands chunks to PumpMimeText, which decodes up to the closing quote and stops the
        /// loop. Chunks read before the key is found are dropped without decoding.
        /// </summary>
        public static void ParseGmailResponseStream(Stream respStream, Stream toStream, string messageId = null, bool logForRetry = false)
        {
            // 3072 is a multiple of 4, so a full chunk holds whole base64 groups and decodes with
            // no leftover characters between chunks.
            const int fillSize = 1024 * 3;
            byte[] buffer = new byte[fillSize];

            bool skipHeader = false;
            // Sized from fillSize, so one decode buffer serves every chunk, including the refilled
            // first one.
            byte[] b64Decoded = new byte[EncodeBase.CalculateDecodedLength(fillSize)];

            int idx;
            bool logMimeTextStart = true;
            bool logSearchMimeTextPart = true;
            bool logFoundMimeText = true;
            bool logLoopEnd = true;

            // The loop ends when the stream returns no more bytes, or earlier when PumpMimeText
            // reports the closing quote.
            while (respStream.FillBufferFromStream(buffer, 0) != 0)
            {
                // periodically log during retries
                if (logForRetry && !string.IsNullOrEmpty(messageId) && logMimeTextStart)
                {
                    _logger.Trace("Retry: {0} - beginning to look for mime text", messageId);
                    logMimeTextStart = false;
                }

                // Resetting to -1 makes later chunks, once skipHeader is set, take the skipHeader
                // branch instead of the header branch.
                idx = -1;
                if (!skipHeader && logForRetry && !string.IsNullOrEmpty(messageId) && logSearchMimeTextPart)
                {
                    _logger.Trace("Retry: {0} - looking for mime text part", messageId);
                    logSearchMimeTextPart = false;
                }
                if (!skipHeader)
                {
                    // Only the first buffer is searched for the opening quote. Later buffers go
                    // straight to the decoder.
                    // The encoded text is the value of the "raw" member: it opens at the first
                    // quote after the key (the key's own quotes come first in the JSON).
                    idx = buffer.IndexOf(rawKeyBytes);
                    if (idx != -1) idx = Array.IndexOf(buffer, quoteBytes[0], idx + rawKeyBytes.Length);
                }

                if (idx != -1)
                {
                    // periodically log during retries
                    if (logForRetry && !string.IsNullOrEmpty(messageId) && logFoundMimeText)
                    {
                        _logger.Trace("Retry: {0} - found beginning of mime text", messageId);
                        logFoundMimeText = false;
                    }

                    // Worked example: if the opening quote sits at index 10, idx becomes 11 and
                    // 3061 bytes are shifted to the front of remainder. The refill then reads 11
                    // more bytes from offset 3061, so the first decoded chunk is again a full 3072
                    // characters.
                    idx += quoteBytes.Length;
                    int len = fillSize - idx;
                    byte[] remainder = new byte[fillSize];

                    Buffer.BlockCopy(buffer, idx, remainder, 0, len);
                    respStream.FillBufferFromStream(remainder, len);

                    // The closing quote can already be in this first chunk for a short message,
                    // which ends parsing right away.
                    if (PumpMimeText(toStream, remainder, b64Decoded))
                    {
                        break;
                    }
                    // From here on, each new chunk is pure encoded text up to the closing quote,
                    // so no further search for the key is done.
                    skipHeader = true;
                }
                else if (skipHeader)
                {
                    // periodically log during retries
                    if (logForRetry && !string.IsNullOrEmpty(messageId) && logLoopEnd)
                    {
                        _logger.Trace("Retry: {0} - looking for end of mime text", messageId);
                        logLoopEnd = false;
                    }

                    // Each later chunk is decoded whole until one of them contains the closing
                    // quote.
                    if (PumpMimeText(toStream, buffer, b64Decoded))
                    {
                        break;
                    }
                }
            }

            if (logForRetry && !string.IsNullOrEmpty(messageId))
            {
                _logger.Trace("Start retrying to export message from Gmail: {0}", messageId);
            }
        }

        private static bool PumpMimeText(Stream toStream, byte[] buffer, byte[] b64Decoded)
        {
            // 34 is the ASCII double quote, which ends the encoded value; the decode stops at that
            // index when it is found.
            int idx = buffer.IndexOf((byte)34);

            // The decoded byte count is written below, so a partial last group yields only the
            // bytes that were actually decoded.
            int decLength = Base64.DecodeUrlSafeAsciiBytes(buffer, b64Decoded, idx);
            toStream.Write(b64Decoded, 0, decLength);

            // did we find the ending quote?

            return idx != -1;
        }

        /// <summary>
        /// Sends one message as multipart/related with the user token and returns a BatchResult.
        /// Web errors are classified by HandleWebException. A 500 triggers a mailbox search,
        /// because the import may have succeeded anyway. Every other non-fatal failure recurses
        /// with retryCount plus one.
        /// </summary>
        private BatchResult UploadItemToGmail(GMailMessage mailItem, string url, Stream dataStream, object msgMetaData,
            int retryCount, GmailService gmailService, FailedItemRetry failedItemRetry, string method)
        {
            string messageGuid = string.Empty;
            string messageRfc822 = string.Empty;

            try
            {
                messageGuid = mailItem.Guid;
                messageRfc822 = mailItem.Rfc822MessageId;

                _logger.Debug("Creating HTTP request: {0} - retry # {1} - for MIME Id {2} - length {3}",
                    messageGuid,
                    retryCount,
                    messageRfc822,
                    dataStream?.Length);

                // dataStream is null-checked here and in the log call, but the length sum and
                // CopyTo below read it directly.
                dataStream?.Seek(0, SeekOrigin.Begin);

                // A 32-hex-digit GUID keeps the boundary from showing up inside the JSON part or
                // the message bytes.
                string strPostBoundary = Guid.NewGuid().ToString().Replace("-", string.Empty);
                byte[] preamble = GetPreambleBytes(msgMetaData, strPostBoundary);
                byte[] epilogue = Encoding.UTF8.GetBytes("\r\n--" + strPostBoundary + "--");

                // Total body size: JSON preamble, message, line break and closing boundary. It is
                // used in the trace below, while the request itself is sent chunked.
                long length =
                    preamble.Length +
                    dataStream.Length +
                    BinaryWriterExtensions.EOL.Length +
                    epilogue.Length;

                _logger.Trace("Uploading message {0} - retry # {1} - {2} bytes to Gmail - {3}",
                    messageGuid,
                    retryCount,
                    length,
                    messageRfc822);

                // create and initialize Web request object
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.UserAgent = VersionHelper.GetUserAgent();
                request.ContentType = "multipart/related; boundary=" + strPostBoundary;
                request.Method = "POST";
                request.KeepAlive = false;
                request.AllowAutoRedirect = true;
                request.Timeout = _configuration.GMailTimeout;
                request.ReadWriteTimeout = _configuration.GMailTimeout;
                request.AllowWriteStreamBuffering = false;
                // Chunked transfer lets the body stream straight from dataStream without a
                // Content-Length and without buffering the message in memory.
                request.SendChunked = true;

                GoogleTokenHelper tokenHelper = new GoogleTokenHelper(_configuration, _direction);

                // Refreshes the user token lazily; the new value is kept in _userParameters for
                // the next message.
                if (string.IsNullOrEmpty(_userParameters.AccessToken) || (DateTime.UtcNow >= _userParameters.TokenExpiry))
                {
                    OAuthUtil.GetServiceAccountAccessToken(_userParameters, tokenHelper.OAuth2TokenIssued);
                }

                ApiStats.IncrementApiLogCount("Messages.Import-(" + method + ")");

                request.Headers.Set(HttpRequestHeader.Authorization,
                    string.Format("{0} {1}", _userParameters.TokenType, _userParameters.AccessToken));
                request.Headers.Add("X-GM-Message-State", "TRASH");

                _logger.Trace("Opening {0} - {1} - retry # {2}", messageGuid, messageRfc822, retryCount);

                // write output
                using (Stream stream = request.GetRequestStream())
                {
                    _logger.Trace("Streaming write for {0} - {1} - retry # {2}", messageGuid, messageRfc822, retryCount);

                    // The order must match the multipart layout: the preamble ends with the rfc822
                    // part header, the message follows, then a line break and the closing
                    // "--boundary--".
                    stream.Write(preamble, 0, preamble.Length);
                    dataStream.CopyTo(stream);
                    stream.Write(BinaryWriterExtensions.EOL, 0, BinaryWriterExtensions.EOL.Length);
                    stream.Write(epilogue, 0, epilogue.Length);
                }

                _logger.Trace("Getting API response for {0} - {1} - retry # {2}", messageGuid, messageRfc822, retryCount);

                using (HttpWebResponse webResponse = (HttpWebResponse)request.GetResponse())
                {
                    _logger.Trace("Got API response for {0} - {1} - retry # {2}", messageGuid, messageRfc822, retryCount);


                    return new BatchResult
                    {
                        Id = messageGuid,
                        Code = (int)webResponse.StatusCode,
                        Reason = GoogleConstants.ResultSuccess
                    };
                }
            }
            catch (WebException webExp)
            {
                _logger.Trace("WebException for {0} - {1} - retry # {2}", messageGuid, messageRfc822, retryCount);

                // Classified with the admin token parameters, even though this upload used the
                // user token.
                BatchResult badResult = HandleWebException(mailItem.Guid, retryCount, webExp, _adminParameters, _userId,
                    _isExportMode);
                if (badResult != null)
                {
                    badResult.FailedItem = failedItemRetry;
                }

                // do not retry MIME parse failures, return immediately
                if (badResult != null && badResult.Fatal && !string.IsNullOrEmpty(badResult.ExtraDetail) &&
                    badResult.ExtraDetail.Contains("\"Failed to parse MIME\""))
                {
                    // A fatal result whose detail names a MIME parse failure is returned at once,
                    // and it keeps the FailedItem set just above.
                    return badResult;
                }

                // check for max retries, or a fatal error
                if (retryCount > _configuration.GMailRetryCount || (badResult != null && badResult.Fatal))
                {
                    return badResult ?? new BatchResult
                    {
                        Id = mailItem.Guid,
                        Code = (int)HttpStatusCode.InternalServerError,
                        Reason = webExp.Message,
                        FailedItem = failedItemRetry
                    };
                }

                // special recovery - in certain conditions we seem to have had a successful Gmail import, but
                // Google has not come back with a positive response (e.g. timeout) and has instead returned a 500-Internal Server Error
                // this might lead to a situation where the upload keeps retrying until maximum retries
                if (badResult?.Code == (int)HttpStatusCode.InternalServerError)
                {
                    // Lookup failures are only logged as warnings, so a failed search falls
                    // through to an ordinary retry.
                    try
                    {
                        _logger.Debug("Retrying InternalServerError for {0}", messageGuid);

                        // there's been an error and we should check if the message 
                        // has, infact, been inserted into the users account.
                        // we do this by searching for the message-id

                        if (MessageExists(mailItem, gmailService))
                        {
                            // Reporting 201 here stops the retry loop from uploading a copy of a
                            // message the server already stored.
                            _logger.Debug("Found Message Guid {0} ({1})", messageGuid, messageRfc822);

                            // a match was found, this means that the message has, infact,
                            // been successfuly inserted into the users account.
                            return new BatchResult(mailItem.Guid, (int)HttpStatusCode.Created, "OK");
                        }

                        _logger.Debug("Did not find Message Guid {0} ({1})", messageGuid, messageRfc822);

                        // do nothing special here, this will be handled by the standard error processing below
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("{0}: {1}",
                            nameof(MessageExists),
                            ex.Message);
                    }
                }

                // The recursive call rewinds dataStream and builds a new boundary and request, so
                // each attempt is a complete resend.
                _logger.Trace("Retrying API call for {0} - {1} (previous retry # {2}) after WebExpection",
                    messageGuid,
                    messageRfc822,
                    retryCount);

                // let's try again, this will also start the counting again
                return UploadItemToGmail(mailItem, url, dataStream, msgMetaData, retryCount + 1, gmailService,
                    failedItemRetry, method);
            }
            catch (Exception exp)
            {
                _logger.Debug("Retryable error:  {0} - retry # {1}, max retries for mailbox is {2} - {3} - {4}",
                    messageGuid,
                    retryCount,
                    _configuration.GMailRetryCount,
                    messageRfc822,
                    exp.Message);

                // check for max retries.
                if (retryCount > _configuration.GMailRetryCount)
                {
                    // Unlike the web-error path, this result does not carry failedItemRetry.
                    return new BatchResult
                    {
                        Id = mailItem.Guid,
                        Code = (int)HttpStatusCode.InternalServerError,
                        Reason = exp.Message
                    };
                }

                // try again..
                BatchResult result = UploadItemToGmail(mailItem, url, dataStream, msgMetaData, retryCount + 1, gmailService,
                    failedItemRetry, method);

                return result;
            }
        }

        /// <summary>
        /// Computes the preamble bytes for the HTTP payload
        /// </summary>
        /// <param name="mailItem">The Gmail Message object</param>
        /// <param name="boundary">The MIME boundary to use</param>
        /// <returns>The preamble bytes</returns>
        private static Byte[] GetPreambleBytes(object mailItem, string boundary)
        {
            // Writes the multipart head: the opening boundary, the JSON part with null members
            // omitted, the second boundary and the rfc822 part header, ending with the blank line
            // before the message bytes.
            using (MemoryStream preamble = new MemoryStream())
            using (BinaryWriter writeBinary = new BinaryWriter(preamble))
            {
                writeBinary.WriteLine($"--{boundary}");
                writeBinary.WriteLine("Content-Type: application/json; charset=UTF-8");
                writeBinary.WriteLine();
                // The metadata is serialized as a plain object, so any type works here; for
                // inserts it is the Message built by Message.
                writeBinary.WriteLine(JsonConvert.SerializeObject(mailItem, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
                writeBinary.WriteLine();
                writeBinary.WriteLine($"--{boundary}");
                writeBinary.WriteLine("Content-Type: message/rfc822");
                writeBinary.WriteLine();

                return preamble.ToArray();
            }
        }
    }
}

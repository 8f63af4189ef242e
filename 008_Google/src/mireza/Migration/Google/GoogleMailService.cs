/*
 * Uploads raw RFC 822 mail to Google with plain HttpWebRequest POSTs. Group mail is posted as-is
 * to a URL the caller supplies. Individual mail goes to the user's Gmail upload endpoint inside a
 * multipart/related body, with a JSON part that carries label ids. Each send refreshes a
 * service-account OAuth2 token held in this instance when the token is empty or expired. A failed
 * send goes through HandleWebException, then the method calls itself with the retry counter raised
 * until the configured retry count is passed or a fatal result comes back. Both senders rely on
 * token parameters that only the four-argument constructor builds.
 */
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.GData.Apps.Migration;
using Google.GData.Client;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;


using mireza.Migration.Core;
using mireza.Common;

namespace mireza.Migration.Google
{
    class GoogleMailService:ServiceBase, IGMailService
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(GoogleMailService));
        /// <summary>
        /// Token state for the group user. It is reused and refreshed across SendMailToGroup calls
        /// on this instance.
        /// </summary>
        private readonly OAuth2Parameters _groupOAuthParameters;
        /// <summary>
        /// Token state for the mailbox user. It is reused and refreshed across PostIndividualMail
        /// calls on this instance.
        /// </summary>
        private readonly OAuth2Parameters _mailOAuthParameters;
        private readonly string _accountName;

        /// <summary>
        /// Builds no OAuth parameters, so this instance can only run TestGMailApi, which gets its
        /// credentials through GoogleServiceFactory.
        /// </summary>
        public GoogleMailService(Configuration configuration, string mailUserId, string accountName):base(configuration)
        {            
            _accountName = accountName;
            _mailUserId = mailUserId;
        }

        public GoogleMailService(Configuration configuration, string groupUser, string  mailUserId, string accountName):base(configuration)
        {
            _accountName = accountName;
            _mailUserId = mailUserId;
            // Both token sets request the same mail scopes and differ only in the user they act
            // for.
            _groupOAuthParameters = GetOAuth2Parameters(_configuration, groupUser, false, GetMailScopes(configuration, false));
            _mailOAuthParameters = GetOAuth2Parameters(_configuration, mailUserId, false, GetMailScopes(configuration, false));
        }

        private Service _service;
        public Service Service
        {
            get
            {
                return _service;
            }
            set
            {
                _service = value;
            }
        }

        private readonly string _mailUserId;

        private int _timeout;
        public int Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
            }
        }

        /// <summary>
        /// Lists the user's labels as a connectivity probe and ignores the result. Only whether the
        /// call completes through ExecuteWithRetry matters.
        /// </summary>
        public void TestGMailApi(bool useDelegation)
        {
            var factory = new GoogleServiceFactory(_configuration);
            var gmailService = factory.Gmail(_mailUserId, useDelegation);
            GoogleExtensions.ExecuteWithRetry(gmailService.Users.Labels.List(_mailUserId), _configuration, null, ReturnBehaviour.Default, null, -1, useDelegation, ScopeMessageType.Mail);
        }

        /// <summary>
        /// The retry argument counts attempts already made. A failure returns only once retry
        /// exceeds GMailRetryCount. Example: with GMailRetryCount 3 and a first call with retry 0,
        /// attempts run at retry 0 to 4, which is five posts, before a failed BatchResult is
        /// returned.
        /// </summary>
        public BatchResult SendMailToGroup(string batchId, string url, byte[] data, int retry)
        {
            try
            {
                _logger.Debug(string.Format("Sending Group Mail BatchId[{0}] Retry[{1}]", batchId, retry));
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.UserAgent = "google-migration-tool, v: " + VersionHelper.GetAppVersionString();
                request.ContentType = "message/rfc822";
                // Write buffering is turned off below, so this length must be set before the
                // stream opens and must equal the bytes written.
                request.ContentLength = data.Length;
                request.Method = "POST";
                request.KeepAlive = false;
                request.AllowAutoRedirect = true;
                request.Timeout = _configuration.GMailTimeout;
                request.ReadWriteTimeout = _configuration.GMailTimeout;
                request.AllowWriteStreamBuffering = false;

                var _tokenHelper = new GoogleTokenHelper(_configuration);
                // A new token is fetched only when none is held or the held one has expired.
                // Otherwise the token from an earlier send on this instance is reused.
                if (string.IsNullOrEmpty(_groupOAuthParameters.AccessToken) || DateTime.UtcNow >= _groupOAuthParameters.TokenExpiry){
                    OAuthUtil.GetServiceAccountAccessToken(_groupOAuthParameters, new OAuth2TokenObtained(_tokenHelper.OAuth2TokenIssued));
                }

                // The header is the token type followed by the token, read from the same
                // parameters object the refresh above works on.
                request.Headers.Set(HttpRequestHeader.Authorization, string.Format("{0} {1}", _groupOAuthParameters.TokenType, _groupOAuthParameters.AccessToken));
                request.Headers.Add("Content-Transfer-Encoding", "quoted-printable");

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // The code comes from the actual response status, unlike PostIndividualMail,
                    // which always reports 200.
                    var result = new BatchResult { Id = batchId, Code = (int)response.StatusCode, Reason = "OK" };
                    return result;
                }
            }
            catch (WebException webException)
            {
                // The handler may return null. A non-null result marked Fatal ends retrying at
                // once and is returned as the outcome.
                var handled = HandleWebException(batchId, retry, webException, _groupOAuthParameters, _accountName);
                if (retry > _configuration.GMailRetryCount || (handled != null && handled.Fatal))
                {
                    // With no handler result, a 500 failure is built from the web exception
                    // message.
                    BatchResult failed = handled ?? new BatchResult{Id = batchId, Code = 500, Reason = webException.Message};
                    return failed;
                }
                // The retry is made at once by recursion, with no delay in this method. Recursion
                // depth is bounded by GMailRetryCount.
                return SendMailToGroup(batchId, url, data, retry + 1);
            }
            catch (Exception exception)
            {
                // Other errors are retried on the same count but have no fatal short-circuit.
                _logger.Debug(string.Concat("Sending Group Mail Id[", batchId, "] : ", exception.Message));
                if (retry > _configuration.GMailRetryCount)
                {
                    var failed = new BatchResult {Id = batchId,Code = 500,Reason = exception.Message};
                    return failed;
                }
                return SendMailToGroup(batchId, url, data, retry + 1);
            }
        }

        /// <summary>
        /// BuildMessage runs outside PostIndividualMail's try, so an unsupported mail property
        /// throws straight to the caller instead of being retried. Every send starts at retry 0.
        /// </summary>
        public BatchResult SendIndividualMail(string itemId, byte[] data, MailItemEntry entry)
        {
            var url = $"https://www.googleapis.com/upload/gmail/v1/users/{_mailUserId}/messages";
            var message = BuildMessage(ref url, entry);
            return PostIndividualMail(itemId, url, data, message, 0);
        }

        /// <summary>
        /// Vault items get no labels and a query flag on the URL. Other items get the entry's label
        /// names plus a system label for each property. Example: labels ["Work"] with properties
        /// is_inbox and is_sent give ["Work", "INBOX", "SENT"].
        /// </summary>
        private static Message BuildMessage(ref string url, MailItemEntry entry)
        {
            var message = new Message
            {
                LabelIds = new List<string>()
            };

            if (entry.MailItemProperties.Contains(global::Google.GData.Extensions.Apps.MailItemPropertyElement.VAULT))
            {
                // The url is passed by ref so that SendIndividualMail posts to the flagged
                // address.
                url += "?isVault=true";
                return message;
            }
            // Replaces the empty list created above with the entry's own label names, in order.
            message.LabelIds = (from l in entry.Labels select l.LabelName).ToList();
            foreach (var property in entry.MailItemProperties)
            {
                switch (property.Value)
                {
                    case global::Google.GData.Extensions.Apps.MailItemPropertyElement.MailItemProperty.is_inbox:
                        message.LabelIds.Add("INBOX");
                        // Continue skips the throw below, so only matched property values are
                        // accepted.
                        continue;

                    case global::Google.GData.Extensions.Apps.MailItemPropertyElement.MailItemProperty.is_chat:
                        message.LabelIds.Add("CHAT");
                        continue;

                    case global::Google.GData.Extensions.Apps.MailItemPropertyElement.MailItemProperty.is_trash:
                        message.LabelIds.Add("TRASH");
                        continue;

                    case global::Google.GData.Extensions.Apps.MailItemPropertyElement.MailItemProperty.is_spam:
                        message.LabelIds.Add("SPAM");
                        continue;

                    case global::Google.GData.Extensions.Apps.MailItemPropertyElement.MailItemProperty.is_sent:
                        message.LabelIds.Add("SENT");
                        continue;

                    case global::Google.GData.Extensions.Apps.MailItemPropertyElement.MailItemProperty.is_draft:
                        message.LabelIds.Add("DRAFT");
                        continue;
                }
                // Reached only for a property value outside the six cases above, which aborts the
                // whole send.
                throw new ArgumentOutOfRangeException();
            }
            return message;
        }

        /// <summary>
        /// The body is a header part, then the raw mail bytes, then an EOL, then the closing
        /// boundary. The metadata is serialized anew on each attempt.
        /// </summary>
        private BatchResult PostIndividualMail(string itemId, string url, byte[] data, object metadata, int retry)
        {
            try
            {
                _logger.Debug(string.Format("Sending Individual Mail Id[{0}] Retry[{1}]", itemId, retry));
                // A GUID with its hyphens removed gives a 32-character hex boundary. Each attempt
                // gets a new one.
                var boundary = Guid.NewGuid().ToString().Replace("-", string.Empty);
                var header = BuildMultipartHeader(metadata, boundary);
                var footer = Encoding.UTF8.GetBytes("--" + boundary + "--");
                // Must exactly match the four writes into the request stream below, because write
                // buffering is disabled.
                var contentLength = header.Length + data.Length + BinaryWriterExtensions.EOL.Length + footer.Length;
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.UserAgent = "google-migration-tool, v: " + VersionHelper.GetAppVersionString();
                request.ContentType = "multipart/related; boundary=" + boundary;
                request.ContentLength = contentLength;
                request.Method = "POST";
                request.KeepAlive = false;
                request.AllowAutoRedirect = true;
                request.Timeout = _configuration.GMailTimeout;
                request.ReadWriteTimeout = _configuration.GMailTimeout;
                request.AllowWriteStreamBuffering = false;

                var _tokenHelper = new GoogleTokenHelper(_configuration);
                if (string.IsNullOrEmpty(_mailOAuthParameters.AccessToken) || DateTime.UtcNow >= _mailOAuthParameters.TokenExpiry){
                    OAuthUtil.GetServiceAccountAccessToken(_mailOAuthParameters, new OAuth2TokenObtained(_tokenHelper.OAuth2TokenIssued));
                }

                request.Headers.Set(HttpRequestHeader.Authorization, string.Format("{0} {1}", _mailOAuthParameters.TokenType, _mailOAuthParameters.AccessToken));
                request.Headers.Add("Content-Transfer-Encoding", "quoted-printable");

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(header, 0, header.Length);
                    stream.Write(data, 0, data.Length);
                    stream.Write(BinaryWriterExtensions.EOL, 0, BinaryWriterExtensions.EOL.Length);
                    stream.Write(footer, 0, footer.Length);
                }
                // Reaching here means the request did not throw, and the result is recorded as 200
                // whatever the actual status.
                using (request.GetResponse())
                {
                    var result = new BatchResult {
                        Id = itemId,
                        Code = 200,
                        Reason = "OK"
                    };
                    return result;
                }
            }
            catch (WebException webException)
            {
                var handled = HandleWebException(itemId, retry, webException, _mailOAuthParameters, _accountName);
                // A fatal handler result whose detail mentions failedMailError is returned as
                // reported, without a retry.
                if (handled != null && handled.Fatal && !string.IsNullOrEmpty(handled.ExtraDetail) && handled.ExtraDetail.Contains("failedMailError"))
                {
                    var failedMail = handled;
                    return failedMail;
                }
                // Same stopping rule as SendMailToGroup: stop when the count is exhausted or the
                // handler says fatal.
                if (retry > _configuration.GMailRetryCount || (handled != null && handled.Fatal))
                {
                    BatchResult failed = handled ?? new BatchResult
                    {
                        Id = itemId,
                        Code = 500,
                        Reason = webException.Message
                    };
                    return failed;
                }
                return PostIndividualMail(itemId, url, data, metadata, retry + 1);
            }
            catch (Exception exception)
            {
                _logger.Debug(string.Concat("Sending Group Mail Id[", itemId, "] : ", exception.Message));
                if (retry > _configuration.GMailRetryCount)
                {
                    var failed = new BatchResult
                    {
                        Id = itemId,
                        Code = 500,
                        Reason = exception.Message
                    };
                    return failed;
                }
                // Non-web errors are retried up to the same count with the same metadata and URL.
                return PostIndividualMail(itemId, url, data, metadata, retry + 1);
            }
        }

        /// <summary>
        /// Writes the opening delimiter, the JSON part header, a blank line, and the metadata JSON.
        /// It then writes the delimiter for the mail part, its message/rfc822 header, and the blank
        /// line after which the raw mail bytes follow directly. Null fields are dropped, so only
        /// set fields such as the label list appear in the JSON.
        /// </summary>
        private static byte[] BuildMultipartHeader(object metadata, string boundary)
        {
            byte[] result;
            using (var memoryStream = new MemoryStream())
            {
                using (var binaryWriter = new BinaryWriter(memoryStream))
                {
                    binaryWriter.WriteLine("--" + boundary);
                    binaryWriter.WriteLine("Content-Type:application/json; charset=UTF-8");
                    binaryWriter.WriteLine();
                    binaryWriter.WriteLine(JsonConvert.SerializeObject(metadata, new JsonSerializerSettings
                    {
                         NullValueHandling = NullValueHandling.Ignore
                    }));
                    binaryWriter.WriteLine();
                    binaryWriter.WriteLine("--" + boundary);
                    binaryWriter.WriteLine("Content-Type:message/rfc822");
                    binaryWriter.WriteLine();
                    result = memoryStream.ToArray();
                }
            }
            return result;
        }
    }
}

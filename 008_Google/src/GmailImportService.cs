/*
 * Uploads mail to Gmail over HTTP: PostRawBatch sends an already built multipart batch body, and
 * ImportMail sends one raw message to the Gmail import endpoint. For a single message,
 * BuildMessage turns the entry's properties into label IDs or a neverMarkSpam query, and
 * BuildMessageBlockHeader wraps that JSON ahead of the raw bytes. Each upload refreshes its own
 * OAuth parameters object in place when the token is empty or expired. On failure, each upload
 * passes the error to HandleWebException and calls itself again with a higher try count until the
 * result is fatal or GMailRetryCount is exceeded.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Google;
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
using System.Text;

/// <summary>
///     Class handles all tasks involved in uploading a given gmail data file to Ggmail service
///     For safe side keep this class thread-safe
/// </summary>
internal sealed class GmailImportService :
    ServiceBase,
    IGMailService
{
    private static readonly Logger log = LogManager.GetLogger("GMailServiceUploader");
    /// <summary>
    /// Token state for PostRawBatch, built from the cloud key; it is refreshed in place, so later
    /// calls reuse the same token until it expires.
    /// </summary>
    private readonly OAuth2Parameters _oAuthParameters;
    /// <summary>
    /// Token state for UploadMessage, built from the user, and refreshed the same way as
    /// _oAuthParameters.
    /// </summary>
    private readonly OAuth2Parameters _oAuthParameters2;
    private readonly string _user2;
    private Service _currentService;
    private readonly string _user;
    private int _timeout;

    /// <summary>
    /// Leaves both OAuth parameter fields unset, so only ListLabels can rely on an instance built
    /// here; the uploads read those fields.
    /// </summary>
    public GmailImportService(Configuration configuration, string user, string user2)
        : base(configuration)
    {
        _user2 = user2;
        _user = user;
    }

    /// <summary>
    ///     Single upload group per instance; single threaded
    /// </summary>
    /// <param name="configuration"></param>
    /// <param name="cloudKey"></param>
    /// <param name="user"></param>
    /// <param name="user2"></param>
    public GmailImportService(Configuration configuration, string cloudKey, string user, string user2)
        : base(configuration)
    {
        _user2 = user2;
        _user = user;

        // Both parameter sets request the same mail scopes and differ only in the identity passed,
        // the cloud key for batches and the user for single imports.
        _oAuthParameters = BuildAuthParameters(configuration, cloudKey, false, GetMailScopes(configuration, false));

        _oAuthParameters2 = BuildAuthParameters(configuration, user, false,
                                                   GetMailScopes(configuration, false));
    }

    public Service Service
    {
        get { return _currentService; }
        set { _currentService = value; }
    }

    /// <summary>
    /// The HTTP requests in this class take their timeouts from _configuration.GMailTimeout rather
    /// than from this value.
    /// </summary>
    public int Timeout
    {
        get { return _timeout; }
        set { _timeout = value; }
    }

    /// <summary>
    /// Check availability of email service
    /// </summary>
    /// <param name="isDelegated"></param>
    public void ListLabels(bool isDelegated)
    {
        // Builds a fresh Gmail client on every call.
        GoogleServiceFactory serviceFactory = new GoogleServiceFactory(_configuration);
        GmailService service = serviceFactory.Gmail(_user, isDelegated);
        // The returned labels are discarded, so the call only completes or throws, with retries
        // handled by ExecuteWithRetry.
        service.Users.Labels.List(_user).ExecuteWithRetry(_configuration, null, ReturnBehaviour.Default, null, -1, isDelegated, ScopeMessageType.Mail);
    }

    /// <summary>
    ///     Upload mailboxes using multiple upload
    /// </summary>
    /// <param name="batchId"></param>
    /// <param name="batchUrl"></param>
    /// <param name="mimeBytes"></param>
    /// <param name="requestTryCount"></param>
    public BatchResult PostRawBatch(string batchId, string batchUrl, byte[] mimeBytes, int requestTryCount)
    {
        try
        {
            log.Debug(string.Format("Uploading [multiple mailboxes] [{0}] Try # [{1}]", batchId, requestTryCount));
            HttpWebRequest batchRequest = (HttpWebRequest)WebRequest.Create(batchUrl);
            batchRequest.UserAgent =
                ConstantsHelper.SYSTEM_UPLOAD_USER_AGENT +
                VersionHelper.GetAppVersionString();
            // The caller's mimeBytes must already be split by the END_OF_PART boundary named here,
            // because no boundary is generated for batches.
            batchRequest.ContentType = "multipart/related; boundary=END_OF_PART";
            batchRequest.ContentLength = mimeBytes.Length;
            batchRequest.Method = "POST";
            batchRequest.KeepAlive = false;
            batchRequest.AllowAutoRedirect = true;
            batchRequest.Timeout = _configuration.GMailTimeout;
            batchRequest.ReadWriteTimeout = _configuration.GMailTimeout;
            // With write buffering off, exactly ContentLength bytes must be written to the request
            // stream before the response is read.
            batchRequest.AllowWriteStreamBuffering = false;

            GoogleTokenHelper tokenInfo = new GoogleTokenHelper(_configuration, mireza.Migration.Core.Enums.Direction.Import);
            // Fetches a new token only when none is held or the expiry has passed, so the first
            // call on a new instance always fetches one.
            if (string.IsNullOrEmpty(_oAuthParameters.AccessToken) ||
                DateTime.UtcNow >= _oAuthParameters.TokenExpiry)
            {
                OAuthUtil.GetServiceAccountAccessToken(
                    _oAuthParameters,
                    tokenInfo.OAuth2TokenIssued);
            }

            batchRequest.Headers.Set(
                System.Net.HttpRequestHeader.Authorization,
                string.Format(
                    "{0} {1}", _oAuthParameters.TokenType, _oAuthParameters.AccessToken));
            batchRequest.Headers.Add("Authorize-As", "authorize-as-value");

            using (Stream outStream = batchRequest.GetRequestStream())
            {
                outStream.Write(mimeBytes, 0, mimeBytes.Length);
            }

            // Any response that does not throw is reported as success with its actual HTTP status
            // code.
            using (HttpWebResponse batchResponse = (HttpWebResponse)batchRequest.GetResponse())
            {
                return new BatchResult
                {
                    Id = batchId,
                    Code = (int)batchResponse.StatusCode,
                    Reason = ConstantsHelper.BATCH_RESULT_SUCCESS
                };
            }
        }
        catch (WebException ex)
        {
            // HandleWebException may return null, in which case the retry decision rests on the
            // try count alone.
            BatchResult errorBatchResult = HandleWebException(batchId, requestTryCount, ex, _oAuthParameters, _user2);
            // With GMailRetryCount of 3 and a first call at 0, failures at counts 0 to 3 retry and
            // the failure at count 4 returns, giving five attempts in all.
            if (requestTryCount > _configuration.GMailRetryCount || (errorBatchResult != null && errorBatchResult.Fatal))
            {
                return errorBatchResult ?? new BatchResult { Id = batchId, Code = 500, Reason = ex.Message };
            }

            // Retries reuse the same bytes and URL, and each retry adds a stack frame.
            return PostRawBatch(batchId, batchUrl, mimeBytes, requestTryCount + 1);
        }
        catch (Exception ex)
        {
            log.Debug("MimeId=" + batchId + ":" + ex.Message);
            // Non-web errors are never marked fatal, so only the try count stops their retries.
            if (requestTryCount > _configuration.GMailRetryCount)
            {
                return new BatchResult { Id = batchId, Code = 500, Reason = ex.Message };
            }
            return PostRawBatch(batchId, batchUrl, mimeBytes, requestTryCount + 1);
        }
    }

    /// <summary>
    ///     Uploads single message to gmail
    /// </summary>
    /// <param name="messageId"></param>
    /// <param name="messageBytes"></param>
    /// <param name="entry"></param>
    /// <returns></returns>
    public BatchResult ImportMail(string messageId, byte[] messageBytes, MailItemEntry entry)
    {
        // The user is placed in the URL unescaped.
        string importUrl = string.Format("https://www.googleapis.com/upload/gmail/v1/users/{0}/messages/import", _user);
        // BuildMessage may append a query string to importUrl, which is why it is passed by
        // reference; it runs outside UploadMessage's try block, so an exception here leaves
        // ImportMail without retrying.
        Message message = BuildMessage(ref importUrl, entry);
        return UploadMessage(messageId, importUrl, messageBytes, message, 0);
    }

    private static Message BuildMessage(ref string importUrl, MailItemEntry entry)
    {
        // LabelIds starts empty, so a vault entry is sent with an empty label list.
        Message message = new Message { LabelIds = new List<string>() };

        // A vault item gets only the neverMarkSpam flag, and neither its labels nor its other
        // properties are read.
        if (entry.MailItemProperties.Contains(MailItemPropertyElement.VAULT))
        {
            importUrl = $"{importUrl}?neverMarkSpam=true";
        }
        else
        {
            // Custom label names come first, and the system labels from properties are appended
            // after them; an IS_INBOX plus IS_UNREAD entry with label "Work" gives ["Work",
            // "INBOX", "UNREAD"] if the properties come in that order.
            message.LabelIds = entry.Labels.Select(l => l.LabelName).ToList();

            foreach (MailItemPropertyElement property in entry.MailItemProperties)
            {
                switch (property.Value)
                {
                    case MailItemPropertyElement.MailItemProperty.IS_UNREAD:
                        message.LabelIds.Add("UNREAD");
                        break;

                    case MailItemPropertyElement.MailItemProperty.IS_INBOX:
                        message.LabelIds.Add("INBOX");
                        break;

                    case MailItemPropertyElement.MailItemProperty.IS_SENT:
                        message.LabelIds.Add("SENT");
                        break;

                    case MailItemPropertyElement.MailItemProperty.IS_STARRED:
                        message.LabelIds.Add("STARRED");
                        break;

                    case MailItemPropertyElement.MailItemProperty.IS_TRASH:
                        message.LabelIds.Add("TRASH");
                        break;

                    case MailItemPropertyElement.MailItemProperty.IS_DRAFT:
                        message.LabelIds.Add("DRAFT");
                        break;

                    // Any property value outside these six throws, which aborts the import of this
                    // message.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        return message;
    }

    private BatchResult UploadMessage(string messageId, string batchUrl, byte[] messageBytes, object message, int requestTryCount)
    {
        try
        {
            log.Debug(string.Format("Uploading [single message] [{0}]  Try # [{1}]", messageId, requestTryCount));
            // A new boundary on every attempt, with dashes removed, so the same boundary string is
            // used in the header, the Content-Type and the footer.
            string mimeBoundary = Guid.NewGuid().ToString().Replace("-", string.Empty);
            byte[] messageBlockHeader = BuildMessageBlockHeader(message, mimeBoundary);
            byte[] messageBlockFooter = Encoding.UTF8.GetBytes("--" + mimeBoundary + "--");
            // The sum must match exactly what is written below: header, message bytes, one EOL and
            // the closing boundary.
            long requestLength = messageBlockHeader.Length +
                                 messageBytes.Length +
                                 BinaryWriterExtensions.EOL.Length +
                                 messageBlockFooter.Length;

            HttpWebRequest batchRequest = (HttpWebRequest)WebRequest.Create(batchUrl);
            batchRequest.UserAgent = ConstantsHelper.SYSTEM_UPLOAD_USER_AGENT + VersionHelper.GetAppVersionString();
            batchRequest.ContentType = "multipart/related; boundary=" + mimeBoundary;
            batchRequest.ContentLength = requestLength;
            batchRequest.Method = "POST";
            batchRequest.KeepAlive = false;
            batchRequest.AllowAutoRedirect = true;
            batchRequest.Timeout = _configuration.GMailTimeout;
            batchRequest.ReadWriteTimeout = _configuration.GMailTimeout;
            batchRequest.AllowWriteStreamBuffering = false;

            GoogleTokenHelper tokenInfo = new GoogleTokenHelper(_configuration, mireza.Migration.Core.Enums.Direction.Import);
            // Same refresh rule as PostRawBatch, applied to the per-user parameters.
            if (string.IsNullOrEmpty(_oAuthParameters2.AccessToken) ||
                DateTime.UtcNow >= _oAuthParameters2.TokenExpiry)
            {
                OAuthUtil.GetServiceAccountAccessToken(
                    _oAuthParameters2,
                    tokenInfo.OAuth2TokenIssued);
            }

            batchRequest.Headers.Set(
                System.Net.HttpRequestHeader.Authorization,
                string.Format(
                    "{0} {1}", _oAuthParameters2.TokenType, _oAuthParameters2.AccessToken));
            batchRequest.Headers.Add("Authorize-As", "authorize-as-value");

            using (var outStream = batchRequest.GetRequestStream())
            {
                // The write order builds the multipart body: the JSON part and the rfc822 part
                // header, then the raw message, then a line break before the closing boundary.
                outStream.Write(messageBlockHeader, 0, messageBlockHeader.Length);
                outStream.Write(messageBytes, 0, messageBytes.Length);
                outStream.Write(BinaryWriterExtensions.EOL, 0, BinaryWriterExtensions.EOL.Length);
                outStream.Write(messageBlockFooter, 0, messageBlockFooter.Length);
            }

            // The status code is not read; any response that GetResponse returns without throwing
            // is reported as 200.
            using (WebResponse batchResponse = batchRequest.GetResponse())
            {
                return new BatchResult
                {
                    Id = messageId,
                    Code = 200,
                    Reason = ConstantsHelper.BATCH_RESULT_SUCCESS
                };
            }
        }
        catch (WebException ex)
        {
            BatchResult errorBatchResult = HandleWebException(messageId, requestTryCount, ex, _oAuthParameters2, _user2);

            // A fatal result whose ExtraDetail mentions
            // insertInvalidMessageReferenceAfterFiltering is returned as it is, before the
            // retry-count check.
            if (errorBatchResult != null
                && errorBatchResult.Fatal
                && !string.IsNullOrEmpty(errorBatchResult.ExtraDetail)
                && errorBatchResult.ExtraDetail.Contains("insertInvalidMessageReferenceAfterFiltering"))
            {
                return errorBatchResult;
            }

            // Same stop rule as PostRawBatch: a fatal result or a try count above GMailRetryCount
            // ends the retries, and a null result becomes a 500 with the exception message.
            if (requestTryCount > _configuration.GMailRetryCount || (errorBatchResult != null && errorBatchResult.Fatal))
            {
                return errorBatchResult ?? new BatchResult { Id = messageId, Code = 500, Reason = ex.Message };
            }
            return UploadMessage(messageId, batchUrl, messageBytes, message, requestTryCount + 1);
        }
        catch (Exception ex)
        {
            log.Debug("MimeId=" + messageId + ":" + ex.Message);
            if (requestTryCount > _configuration.GMailRetryCount)
            {
                return new BatchResult { Id = messageId, Code = 500, Reason = ex.Message };
            }
            return UploadMessage(messageId, batchUrl, messageBytes, message, requestTryCount + 1);
        }
    }

    /// <summary>
    /// Builds the bytes up to the start of the raw message: an opening boundary, a JSON part
    /// holding the serialized message metadata, and a second boundary opening a message/rfc822 part
    /// whose body UploadMessage writes next.
    /// </summary>
    private static byte[] BuildMessageBlockHeader(object message, string mimeBoundary)
    {
        using (var ms = new MemoryStream())
        {
            using (var bw = new BinaryWriter(ms))
            {
                bw.WriteLine("--" + mimeBoundary);
                bw.WriteLine("Content-Type: application/json;");
                bw.WriteLine();
                // Null properties are omitted, so the JSON carries only the fields that were set,
                // such as labelIds.
                bw.WriteLine(JsonConvert.SerializeObject(message, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                }));
                bw.WriteLine();
                bw.WriteLine("--" + mimeBoundary);
                bw.WriteLine("Content-Type: message/rfc822");
                bw.WriteLine();
            }
            // ToArray runs after the writer is disposed, which flushes it; MemoryStream.ToArray
            // still works on a closed stream.
            return ms.ToArray();
        }
    }
}

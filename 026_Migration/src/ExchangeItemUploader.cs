/*
 * Uploads one mail message to an Exchange Web Services endpoint by building an HTTP POST by hand
 * and returns the ItemId read from the reply. The request body is an XML start fragment, then the
 * message content as base64, then an XML end fragment. UploadItem retries failed attempts and
 * calls CreateRequest for a fresh request each time. It uses ParseAndThrowXMLException to read the
 * error code from a 500 reply. Throttling and some proxy errors are waited out with
 * ExchangeService.Sleep before the next attempt, while a full, offline or soft-deleted mailbox
 * ends the upload with an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Threading;
using Independentsoft.Exchange;
using NLog;
using mireza.Common;
using mireza.Common.Exceptions;
using mireza.Common.Extensions;
using mireza.Migration.ExchangeWS;
using mireza.Migration.ExchangeWS.ServiceResolver;
using mireza.Migration.ExchangeWS.Utils;
using mireza.Migration.Core;
using mireza.Migration.Core.OAuth.Microsoft;

sealed class ExchangeItemUploader
{
    readonly Configuration _configuration;

    /// <summary>
    /// Built once for the import side and shared by every CreateRequest call, which overwrites its
    /// ExchangeUri before asking for a token.
    /// </summary>
    readonly AuthenticatedServiceConfiguration _authenticatedServiceConfiguration;
    readonly IMicrosoftTokenManager _microsoftTokenManager;

    public ExchangeItemUploader(Configuration configuration)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _authenticatedServiceConfiguration = new AuthenticatedServiceConfiguration(_configuration, isExport: false);
        _microsoftTokenManager = MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(configuration);
    }

    static readonly Logger Log = LogManager.GetLogger("ExchangeWSImporter");

    /// <summary>
    /// currentUploadRetry numbers the attempts, and the attempt where it equals
    /// ExchangeWsRetryCount - 1 rethrows its failure. Example with a count of 3 starting at 0:
    /// attempts 0, 1 and 2 run, and the third failure is thrown.
    /// </summary>
    public ItemId UploadItem(string uploadAddress, IAuthenticatedService service, MailMessage message, int currentUploadRetry)
    {
        do
        {
            try
            {
                Log.Debug("Importing Single Part - {0} | Attempt: {1}", message.Guid, currentUploadRetry);

                // Rewinds the content so that a retry sends the whole message again, not what was
                // left after the previous attempt.
                message.DataStream.Seek(0, SeekOrigin.Begin);

                var request = CreateRequest(uploadAddress, service, message);
                ExchangeService.ApiStats.IncrementApiLogCount("CreateItemRequestStreamAsync");
                using (var ms = request.GetRequestStream())
                {
                    // The start and end fragments are encoded with the service's request encoding,
                    // while the message content between them is written as ASCII base64.
                    var localBuffer = service.RequestEncoding.GetBytes(message.GetStartMessageFragment());
                    ms.Write(localBuffer, 0, localBuffer.Length);

                    ms.WriteAsAsciiBase64(message.DataStream);

                    localBuffer = service.RequestEncoding.GetBytes(message.GetEndMessageFragment());
                    ms.Write(localBuffer, 0, localBuffer.Length);
                }

                using (var webResponse = (HttpWebResponse)request.GetResponse())
                {
                string responseString = WebRequestHelper.GetResponseString(webResponse);
                XDocument response = ExchangeResponseUtil.ParseAndValidate(responseString);
                return ExchangeResponseUtil.GetItemIdFromResponse(response);
                }
            }
            catch (WebException webException)
            {
                // On the last allowed attempt any web error is rethrown unchanged.
                if (currentUploadRetry == _configuration.ExchangeWsRetryCount - 1)
                {
                    throw;
                }

                // A WebException without a response skips the checks below, so the loop tries
                // again without waiting.
                using (HttpWebResponse responseFailure = (HttpWebResponse)webException.Response)
                if (responseFailure != null)
                {
                    Log.Warn("Retrieved HttpStatusCode {0} - handling... {1}", responseFailure.StatusCode, webException.Message);
                    //507 error code applies when Office365 mailbox is out of space and "Allow unexpected over-usage of storage quota" option is not enabled on Office365 organization level. Rethrowing this error.
                    if (responseFailure.StatusCode == (HttpStatusCode)507)
                    {
                        throw;
                    }
                    // For 429 and 503 the wait also takes whatever ExchangeService.GetRetryAfter
                    // reads from the response.
                    if (responseFailure.StatusCode == (HttpStatusCode)429 || responseFailure.StatusCode == HttpStatusCode.ServiceUnavailable)
                        ExchangeService.Sleep(currentUploadRetry, responseFailure.StatusCode.ToString(), webException.Message, _configuration.ExchangeWsMaxWaitTime, ExchangeService.GetRetryAfter(responseFailure));

                    // A 500 reply is parsed for an EWS error code. That method waits, throws, or
                    // returns so that the loop retries. Other status codes retry at once.
                    if (responseFailure.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        ParseAndThrowXMLException(currentUploadRetry, webException, responseFailure);
                    }
                }
            }
            catch (Exception uploadException)
            {
                Log.Error(uploadException, "Unknown error uploading mail message - {0}", uploadException.Message);
                // This handler does not see exceptions thrown from the WebException handler above,
                // only those from the attempt itself. Other errors retry until the last attempt.
                if (uploadException is ExchangeWSImporterException)
                {
                    if (uploadException.Message.Contains("MailboxInSiteMailboxHoldException"))
                    {
                        throw; // skip user in finally block.
                    }
                    if (uploadException.Message.Contains("MailboxInSoftDeletedState"))
                    {
                        throw new FailMigrationException(uploadException.Message, uploadException); // mark user to retry migration.
                    }
                }

                if (currentUploadRetry == _configuration.ExchangeWsRetryCount - 1)
                {
                    throw;
                }

            }

        } while (currentUploadRetry++ < _configuration.ExchangeWsRetryCount);

        // Reached only when a failed attempt leaves the loop without rethrowing, for example when
        // the caller passes currentUploadRetry at or above ExchangeWsRetryCount.
        return null;
    }

    /// <summary>
    /// Creates a new POST for each attempt, using the configured timeout for both the whole request
    /// and stream reads and writes, and reusing the service's cookies and credentials.
    /// </summary>
    HttpWebRequest CreateRequest(string uploadAddress, IAuthenticatedService service, MailMessage message)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uploadAddress);
        request.UserAgent = VersionHelper.GetUserAgent();
        request.Method = "POST";
        request.AllowAutoRedirect = true;
        request.Timeout = _configuration.ExchangeWsTimeout;
        request.ReadWriteTimeout = _configuration.ExchangeWsTimeout;
        request.CookieContainer = service.CookieContainer;
        request.Credentials = service.Credentials;
        request.PreAuthenticate = true;
        request.ContentType = "text/xml;";
        // For Office 365 or when chunking is configured, the body is sent chunked without
        // buffering and the connection is not kept alive. Otherwise the whole body is buffered
        // before sending, over a kept-alive connection.
        if (_configuration.ExchangeUseChunkedWebRequests ||
            _configuration.MigrationPlatformImport == MigrationPlatformImport.Office365)
        {
            request.KeepAlive = false;
            request.SendChunked = true;
            request.AllowWriteStreamBuffering = false;
        }
        else
        {
            request.KeepAlive = true;
            request.SendChunked = false;
            request.AllowWriteStreamBuffering = true;
        }

        if (_configuration.ExchangeWsAnchorMailbox)
        {
            request.Headers.Add("X-AnchorMailbox", message.SmtpAddress);
        }

        // With modern authentication a bearer token for this upload address replaces credential
        // pre-authentication. ExchangeUri is set first because the token manager receives the
        // whole configuration object.
        if (_authenticatedServiceConfiguration.UseModernAuthentication)
        {
            _authenticatedServiceConfiguration.ExchangeUri = new Uri(uploadAddress);
            string accessToken = _microsoftTokenManager.GetExchangeWebServicesAccessToken(_authenticatedServiceConfiguration);
            request.Headers["Authorization"] = "Bearer " + accessToken;
            request.PreAuthenticate = false;
        }

        return request;
    }

    /// <summary>
    /// Reads ResponseCode and MessageText from the messages namespace of a 500 reply. It returns
    /// normally, letting UploadItem retry, when no code is found, when the code is not listed
    /// below, or after waiting for the proxy and site codes. The connection-limit, back-end and
    /// size-limit codes throw ExchangeWSImporterException.
    /// </summary>
    void ParseAndThrowXMLException(int currentUploadRetry, WebException webException, HttpWebResponse responseFailure)
    {
        var body = XDocument.Parse(WebRequestHelper.GetResponseString(responseFailure));
        var xmlResponseCode = body.Descendants(XName.Get("ResponseCode", ExchangeService.MessageNameSpace.Value)).FirstOrDefault();
        var xmlResponseMessage = body.Descendants(XName.Get("MessageText", ExchangeService.MessageNameSpace.Value)).FirstOrDefault();
        if (xmlResponseCode != null)
        {
            Log.Warn("WS Error Code: {0}, Message: {1}", xmlResponseCode.Value, xmlResponseMessage?.Value);
            switch (xmlResponseCode.Value)
            {
                case "ErrorProxyRequestProcessingFailed":
                case "ErrorProxyGlobalCatalogLookupFailure":
                case "ErrorProxyAnchorTargetForestDiscoveryFailed":
                    // Waits without a server-supplied delay, unlike the 429 and 503 path.
                    ExchangeService.Sleep(currentUploadRetry, responseFailure.StatusCode.ToString(), webException.Message, _configuration.ExchangeWsMaxWaitTime);
                    break;
                case "ErrorServerNotInSite":
                    ExchangeService.Sleep(currentUploadRetry, responseFailure.StatusCode.ToString(), webException.Message, _configuration.ExchangeWsMaxWaitTime);
                    break;
                case "ErrorExceededConnectionCount":
                case "503:UnableToLocateBackEndConnectionException":
                    // Probably offline mailbox, let finally to mark user as skipped and continue.
                    throw new ExchangeWSImporterException(xmlResponseMessage?.Value);
                case "ErrorExceededMessageSizeLimit":
                    // For a size-limit error the ErrorCode inside ItemOperation is preferred as
                    // the exception message, and MessageText is used when it is absent.
                    var xmlResponseItemOperation = body.Descendants(XName.Get("ItemOperation", ExchangeService.MessageNameSpace.Value)).FirstOrDefault();
                    var xmlResponseItemError = xmlResponseItemOperation?.Descendants(XName.Get("ErrorCode", ExchangeService.MessageNameSpace.Value)).FirstOrDefault();
                    if (xmlResponseItemError != null)
                    {
                        throw new ExchangeWSImporterException(xmlResponseItemError.Value);
                    }

                    throw new ExchangeWSImporterException(xmlResponseMessage?.Value);
            }
        }
    }
}

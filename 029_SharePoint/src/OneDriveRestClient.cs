/*
 * Downloads document content and performs JSON GET and POST calls against SharePoint/OneDrive REST
 * endpoints over HttpWebRequest. It uses the base class's configuration, authentication manager,
 * credentials and web-request helper. Online tenants get a bearer token per URL, while on-premise
 * requests use the stored credentials. The only exception is the POST path, which always uses a
 * token. Each public method retries by calling itself with an incremented retryCount, passing any
 * WebException to HandleWebException first. Once the configured retry limit is reached, it throws
 * the error wrapped by CreateMigrationException.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.CustomExceptions;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.SharePoint.Common;
using NLog;
using System;
using System.IO;
using System.Net;
using System.Text;

internal sealed class OneDriveRestClient : SharePointRequestBase, IOneDriveRest
{
    /// <summary>
    /// Static, so every instance shares this one logger.
    /// </summary>
    private static Logger logger = LogManager.GetLogger("OneDriveRest");

    public OneDriveRestClient(IConfigurationResolver config) : base(config)
    {
        // This is a process-wide ServicePointManager setting, so it raises the connection limit
        // for all HTTP endpoints contacted afterwards, not just this client's.
        ServicePointManager.DefaultConnectionLimit = 1000;
        logger = LogManager.GetLogger("OneDriveRest");
    }

    /// <summary>
    /// A failure with retryCount 0 and a configured RetryCount of 3 retries at 1, 2 and 3, giving
    /// four attempts in all before the wrapped exception is thrown.
    /// </summary>
    public Stream GetStream(InternalDocument document, long start, long end, string encryptionPassword, int retryCount)
    {
        Stream resultStream = null;

        SharePointHelper.LogStreamFlow(logger, document.Id, "Start -> OneDriveRest.GetStream()", null);

        try
        {
            if (logger.IsTraceEnabled)
                logger.Trace("GetStream => Request url: {0} Start Range: {1} End Range: {2} RetryCount {3}",
                    document.StreamLocation, start, end, retryCount);

            // WebRequest.Create returns a non-HTTP request type for schemes such as file, and
            // those are rejected here.
            if (!(WebRequest.Create(document.StreamLocation) is HttpWebRequest req))
                throw new InvalidOperationException();

            req.UserAgent = OneDriveHelper.SharePointThrottleUserAgent();

            if (!configurationResolver.Configuration.IsSharePointOnPremise(true))
            {
                // Because this sits inside the try, a missing token also counts as a failure, so
                // it is retried like a network error.
                string accessToken = authenticationManager.GetSharePointAccessToken(document.StreamLocation)?.AccessToken;

                if (string.IsNullOrEmpty(accessToken))
                {
                    throw new ObtainTokenAccessException("Cannot initialize valid SPOCredential to try to download OneDrive files.");
                }

                req.Headers.Add("Authorization", "Bearer " + accessToken);
                req.Headers.Add("Accept", "application/json;odata=verbose");
            }
            else
            {
                req.Credentials = credentials;
            }

            req.Timeout = configurationResolver.Timeout;
            req.KeepAlive = false;
            req.AllowWriteStreamBuffering = false;

            // A Range header is sent only when both bounds are non-zero. For example, start 0 with
            // end 499 sends no range, so the full content is requested.
            if (start != 0 && end != 0)
            {
                req.AddRange(start, end);
            }

            using (Stream responseStream = ((HttpWebResponse)req.GetResponse()).GetResponseStream())
            {
                // The response is handed to the helper, which builds the stream returned to the
                // caller from the document, the response and the encryption password.
                resultStream = webRequestHelper.GetEncryptedHashStream(document, responseStream, encryptionPassword, false);
            }

            return resultStream;
        }
        catch (Exception e)
        {
            // This disposes a wrapped stream if one was created before the failure, so it is not
            // leaked across the retry.
            resultStream?.Dispose();

            if (retryCount < configurationResolver.RetryCount)
            {
                retryCount++;

                if (e is WebException w) HandleWebException(document.StreamLocation, retryCount, w, null, null, null);

                return GetStream(document, start, end, encryptionPassword, retryCount);
            }

            throw CreateMigrationException(e);
        }
    }

    /// <summary>
    /// The response body is read into the same local that held the token, and it is returned as raw
    /// JSON text.
    /// </summary>
    public string GetRequest(string url, int retryCount, bool logResult = true, bool useTenantDomainForAccessToken = true)
    {
        if (logger.IsTraceEnabled) logger.Trace("GetRequest => Request url: {0} RetryCount {1}", url, retryCount);

        try
        {
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.UserAgent = OneDriveHelper.SharePointThrottleUserAgent();
            string token;

            // On-premise requests authenticate with the stored network credentials instead of a
            // token.
            if (!configurationResolver.IsSharePointOnPremise)
            {
                token = authenticationManager.GetSharePointAccessToken(url)?.AccessToken;

                if (string.IsNullOrEmpty(token))
                {
                    throw new ObtainTokenAccessException("Cannot initialize valid SPOCredential to try to perform OneDrive REST operations.");
                }

                req.Headers.Add("Authorization", "Bearer " + token);
            }
            else
            {
                req.Credentials = credentials;
                req.Headers.Add("Accept", "application/json;odata=verbose");
            }

            req.Method = "GET";
            req.Accept = "application/json;odata=verbose";
            req.ContentLength = 0;
            req.KeepAlive = false;
            using (StreamReader stream = new StreamReader(req.GetResponse().GetResponseStream() ?? throw new InvalidOperationException()))
            {
                token = stream.ReadToEnd();
            }

            // The non-short-circuit & still evaluates both flags. The body is logged only when
            // tracing is enabled and logResult is true.
            if (logger.IsTraceEnabled & logResult) logger.Trace("GetRequest => Result ->>>{0}", token);

            return token;
        }
        catch (Exception e)
        {
            if (retryCount < configurationResolver.RetryCount)
            {
                retryCount++;

                if (e is WebException w) HandleWebException(url, retryCount, w, null, null, null);

                // The retry always passes true for both optional flags.
                return GetRequest(url, retryCount, true, true);
            }

            throw CreateMigrationException(e);
        }
    }

    /// <summary>
    /// A null param is treated as an empty body, and such a request is sent with ContentLength 0
    /// and no request stream written.
    /// </summary>
    public string PostRequest(string url, string param, int retryCount)
    {
        param = param ?? string.Empty;

        if (logger.IsTraceEnabled) logger.Trace("PostRequest => Request url: {0} Parameters: {1} RetryCount {2}", url, param, retryCount);

        WebResponse response = null;

        try
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.UserAgent = OneDriveHelper.SharePointThrottleUserAgent();

            // Unlike the other methods, there is no on-premise branch, so a bearer token is always
            // required.
            string token = authenticationManager.GetSharePointAccessToken(url)?.AccessToken;

            if (string.IsNullOrEmpty(token))
            {
                throw new ObtainTokenAccessException("Cannot initialize valid SPOCredential to try to perform OneDrive REST operations.");
            }

            req.Headers.Add("Authorization", "Bearer " + token);

            req.ContentType = "application/json;odata=verbose";
            req.Accept = "application/json;odata=verbose";
            req.Method = "POST";
            req.Timeout = configurationResolver.Timeout;
            req.KeepAlive = false;

            byte[] byteArray = Encoding.UTF8.GetBytes(param);
            // The length is the UTF-8 byte count, not the character count. For example, "é" is one
            // character but two bytes.
            req.ContentLength = byteArray.Length;

            if (param.Length > 0)
            {
                using (BinaryWriter streamWriter = new BinaryWriter(req.GetRequestStream()))
                {
                    streamWriter.Write(byteArray);
                    streamWriter.Flush();
                }
            }

            response = req.GetResponse();
            string result;
            using (Stream stream = response.GetResponseStream())
            using (StreamReader sr = new StreamReader(stream ?? throw new InvalidOperationException()))
            {
                result = sr.ReadToEnd();
            }

            if (logger.IsTraceEnabled) logger.Trace("GetRequest => Result ->>>{0}", result);

            return result;
        }
        catch (Exception e)
        {
            if (retryCount < configurationResolver.RetryCount)
            {
                retryCount++;
                if (e is WebException w) HandleWebException(url, retryCount, w, null, null, null);
                return PostRequest(url, param, retryCount);
            }

            throw CreateMigrationException(e);
        }
        finally
        {
            // Each recursive attempt has its own response local, so this closes only the response
            // from the current attempt, whether it succeeded or failed.
            response?.Close();
        }
    }
}

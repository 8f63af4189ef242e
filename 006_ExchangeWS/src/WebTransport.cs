/*
 * Sends HTTP requests for a document and list session: ranged downloads wrapped by a helper
 * stream, text reads, stream uploads, JSON posts with a method override, and status probes. Each
 * call builds a new HttpWebRequest with the throttle user agent and the session's credentials,
 * cookies and form-digest header, and KeepAlive off. On failure a method calls itself with retry
 * incremented while retry is below retryCount, passing web errors to HandleWebException first.
 * After that it throws the result of ConvertToFailure.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using NLog;

using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using mireza.Common;
using mireza.Migration.Core;
using OneDriveHelper = mireza.Migration.ExchangeWS.OneDriveHelper;

/// <summary>
/// Sends HTTP requests for documents and list data.
/// </summary>
internal sealed class WebTransport : SharePointSession
{
    private readonly mireza.Migration.Core.WebRequestHelper _webRequestHelper;

    string sharepointToken = string.Empty;
    string sharepointHost = string.Empty;
    string sharepointPath = string.Empty;

    /// <summary>
    /// siteUrl is set to host before CacheSession runs with the user name and password held by the
    /// base session.
    /// </summary>
    public WebTransport(Configuration configuration, string host, string path, string token, bool verify, bool useWebClient, string domain):base(configuration,path,token,verify,useWebClient,domain)
    {
    config = configuration;

    siteUrl = host;

    CacheSession(userName, password, siteUrl, 0);

    // DefaultConnectionLimit is process-wide, so this limit applies to service points created
    // later by any code in the process.
    ServicePointManager.DefaultConnectionLimit = 1000;

    _webRequestHelper = new mireza.Migration.Core.WebRequestHelper(configuration);
    }

private static readonly Logger logger = LogManager.GetLogger("WebRequestHelper");

/// <summary>
/// Starting at retry 0 with retryCount 3, the download is attempted at most four times: with retry
/// 0, 1, 2 and 3. The fourth failure is converted and thrown.
/// </summary>
public Stream DownloadStream(InternalDocument doc, long start, long end,String userid, int retry)
{
    Stream result = null;

    try
    {
        // The message is written only when trace is enabled, though at Debug level.
        if (logger.IsTraceEnabled)
        {
            // Log
            logger.Debug("Downloading file from {0}, start = {1}, end = {2}, retry = {3}", doc.StreamLocation, start, end, retry);
        }

        HttpWebRequest httpRequest = System.Net.WebRequest.Create(doc.StreamLocation) as HttpWebRequest;
        httpRequest.UserAgent = OneDriveHelper.SharePointThrottleUserAgent(false);
        // For targets other than OneDrive, the session cookies and a fixed "f" header authenticate
        // the request. For OneDrive, only the credentials are sent.
        if(config.MigrationPlatform != MigrationPlatformExport.OneDrive)
        {
            //set cookies
            httpRequest.CookieContainer = cookies;
            httpRequest.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
        } else
        {
            // Credentials
            httpRequest.Credentials = credentials;
        }

        httpRequest.Timeout = timeoutMs;
        httpRequest.KeepAlive = false;
        httpRequest.AllowWriteStreamBuffering = false;
        // A range is requested only when both bounds are nonzero. For example, start 0 and end 999
        // sends no Range header and downloads the whole file.
        if (start != 0 && end != 0)
        {
            httpRequest.AddRange(start, end);
        }

        // The response stream is disposed as soon as GetEncryptedHashStream returns.
        using (var actualStream = httpRequest.GetResponse().GetResponseStream())
        {
            result = _webRequestHelper.GetEncryptedHashStream(doc, actualStream, userid);
        }
        return result;
    }
    catch (Exception ex)
    {
        // Dispose stream
        if (result != null)
        {
            result.Dispose();
        }

        // Retry
        if (retry < retryCount)
        {
            retry++;

            if (ex is WebException webException)
            {
                // HandleWebException receives the already incremented retry number.
                HandleWebException(doc.StreamLocation, retry, webException, null, null);
            }

            //now try again..
            return DownloadStream(doc,start, end, userid, retry);
        }

        // Propagate exception
        throw ConvertToFailure(ex);

    }
}


/// <summary>
/// GETs the URI and returns the whole response body as a string, asking for verbose OData JSON.
/// </summary>
public string ReadText(string uri, int retry, bool writeDebug)
{
    string results = string.Empty;

    if (logger.IsTraceEnabled)
    {
        logger.Debug(string.Format("Requesting {0}, retry {1}", uri, retry));
    }

    try
    {
        // Request content
        HttpWebRequest httpRequest = System.Net.WebRequest.Create(uri) as HttpWebRequest;
        httpRequest.UserAgent = OneDriveHelper.SharePointThrottleUserAgent(false);
        httpRequest.Credentials = credentials;
        // When isOnPremise is false, cookies are sent and the form digest goes in the header.
        // On-premise requests send the fixed "f" value and rely on credentials.
        if(isOnPremise == false)
        {
                httpRequest.CookieContainer = cookies;
                httpRequest.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", formDigest);
        } else
        {
                httpRequest.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
        }
        httpRequest.Method = "GET";
        httpRequest.Accept = "application/json; odata=verbose";
        httpRequest.ContentLength = 0;
        httpRequest.KeepAlive = false;

        using (var response = httpRequest.GetResponse())
        {
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream))
            {
                results = reader.ReadToEnd();
            }
        }

        // Log
        if (logger.IsTraceEnabled && writeDebug)
        {
            logger.Debug("Response: " + results);
        }
    }
    catch (Exception ex)
    {
        // Retry
        if (retry < retryCount)
        {
            retry++;

            if (ex is WebException webException)
            {
                HandleWebException(uri, retry, webException, null, null);
            }

            //now try again..
            return ReadText(uri, retry, true);
        }

        // Propagate exception
        throw ConvertToFailure(ex);
    }

    return results;
}

/// <summary>
/// POSTs the stream's contents to the document URI and returns the response body. A retry needs the
/// stream rewound or replaced, which the catch block handles.
/// </summary>
public string UploadStream(string document, System.IO.Stream value, int retry, IDisposableSourceStream resendDelegate, InternalDocument doc)
{
    if (logger.IsTraceEnabled)
    {
        //log document and size
        logger.Debug("Exporting file {0}, size {1}, failure {2}", document, doc.FileSize, retry);
    }

    HttpWebRequest httpRequest;
    WebResponse httpResponse = null;
    try
    {
        // Request content
        httpRequest = System.Net.WebRequest.Create(document) as HttpWebRequest;
        httpRequest.UserAgent = OneDriveHelper.SharePointThrottleUserAgent(false);
        httpRequest.Credentials = credentials;
        httpRequest.CookieContainer = cookies;
        httpRequest.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", formDigest);
        httpRequest.Method = "POST";
        httpRequest.Timeout = timeoutMs;
        httpRequest.Accept = "application/json; odata=verbose";
        // A file size of zero or less leaves ContentLength unset.
        if (doc.FileSize > 0)
        {
            httpRequest.ContentLength = doc.FileSize;
        }
        httpRequest.AllowWriteStreamBuffering = false;
        httpRequest.KeepAlive = false;

        // A seekable stream is rewound so a stream that was already read is sent from its start.
        if (value.CanSeek)
        {
            value.Position = 0;
        }
        using (Stream writer = httpRequest.GetRequestStream())
        {
            value.CopyToEx(writer, 81920);
        }

        httpResponse = httpRequest.GetResponse();
        string results;
        using (Stream reader = httpResponse.GetResponseStream())
        using(var streamReader = new StreamReader(reader))
        {
            results = streamReader.ReadToEnd();
        }

        // Log
        if (logger.IsTraceEnabled)
        {
            logger.Debug("Response: " + results);
        }
        return results;
    }
    catch (Exception ex)
    {
        // Retry
        if (retry < retryCount)
        {
            retry++;

            if (ex is WebException webException)
            {
                HandleWebException(document, retry, webException, null, null);
            }

            //put stream position back to start
            if (value.CanSeek)
            {
                value.Seek(0, SeekOrigin.Begin);
            }
            else
            {
                if (resendDelegate != null)
                {
                    logger.Warn(ex, "{0} retry to export file {1}, because {2}", retry, document, ex.Message);
                    value.Dispose();
                    value = resendDelegate.Stream(doc, 0, 0);
                }
                else
                {
                    throw;
                }
            }

            //now try again..
            return UploadStream(document, value, retry, resendDelegate, doc);
        }

        // Propagate exception
        throw ConvertToFailure(ex);
    }
    finally
    {
        // Each recursion level closes only its own response.
        if (httpResponse != null)
        {
            httpResponse.Close();
        }
    }
}


/// <summary>
/// POSTs a JSON body and returns the response text. A null body is sent as an empty one.
/// </summary>
public string SendBody(string uri, string value, UpdateMode metadataOperation, int retry)
    {
        value = value ?? string.Empty;

    if (logger.IsTraceEnabled)
    {
        logger.Debug("Sending to {0}: {1}, retry {2}, operation {3}", uri, value, retry, metadataOperation);
    }

    HttpWebRequest httpRequest;
    WebResponse httpResponse = null;
    try
    {
        // Request content
        httpRequest = (HttpWebRequest)System.Net.WebRequest.Create(uri);
        httpRequest.UserAgent = OneDriveHelper.SharePointThrottleUserAgent(false);
        httpRequest.Credentials = credentials;
        httpRequest.CookieContainer = cookies;
        httpRequest.ContentType = "application/json; odata=verbose";

        httpRequest.Headers["X-FORMS_BASED_AUTH_ACCEPTED"] = formDigest;
        // For example, Merge sends "X-HTTP-Method: MERGE" with "If-Match: *", so the update
        // matches any current version of the item. Delete sends "DELETE" with no If-Match, and
        // None sends no override.
        if (metadataOperation != UpdateMode.None)
        {
            httpRequest.Headers["X-HTTP-Method"] = metadataOperation.ToString().ToUpper();
            if (metadataOperation == UpdateMode.Merge)
            {
                httpRequest.Headers["If-Match"] = "*";
            }
        }
        httpRequest.Accept = "application/json; odata=verbose";
        httpRequest.Method = "POST";
        httpRequest.Timeout = timeoutMs;
        httpRequest.KeepAlive = false;
        // ContentLength is the UTF-8 byte count, not the character count. For example, "é" is one
        // character but two bytes.
        byte[] buffer = System.Text.Encoding.UTF8.GetBytes(value);
        httpRequest.ContentLength = buffer.Length;
        // Message
        if (value.Length > 0)
        {
            using(var posts = new BinaryWriter(httpRequest.GetRequestStream()))
            {
                posts.Write(buffer);
                posts.Flush();
            }            
        }

        using (httpResponse = httpRequest.GetResponse())
        {
            using (var actualStream = httpResponse.GetResponseStream())
            using(var streamReader = new StreamReader(actualStream))
            {
                string results = streamReader.ReadToEnd();

                // Log
                if (logger.IsTraceEnabled)
                {
                    logger.Debug("Response: " + results);
                }
                return results;
            }
        }
    }
    catch (Exception ex)
    {
        // Retry
        if (retry < retryCount)
        {
            retry++;
            if (ex is WebException webException)
            {
                HandleWebException(uri, retry, webException, null, null);
            }

            //now try again..
            return SendBody(uri, value, metadataOperation, retry);
        }

        // Propagate exception
        throw ConvertToFailure(ex);
    }
    finally
    {
        if (httpResponse != null)
        {
            httpResponse.Close();
        }
    }
}

    /// <summary>
    /// Returns the status of a GET to the URI. While retries remain, 403 and 404 are returned at
    /// once instead of retried. On the final attempt they are converted and thrown like other
    /// errors.
    /// </summary>
    public HttpStatusCode GetStatusCode(string uri, int retry)
    {
        try
        {
            // Request content
            HttpWebRequest httpRequest = System.Net.WebRequest.Create(uri) as HttpWebRequest;
            httpRequest.UserAgent = OneDriveHelper.SharePointThrottleUserAgent(false);
            httpRequest.Credentials = credentials;
            httpRequest.CookieContainer = cookies;
            httpRequest.Headers["X-FORMS_BASED_AUTH_ACCEPTED"] = formDigest;
            httpRequest.Method = "GET";
            httpRequest.Timeout = timeoutMs;
            using (var httpResponse = (httpRequest.GetResponse() as HttpWebResponse))
            {
                return httpResponse.StatusCode;
            }
        }
        catch (Exception ex)
        {
            // Retry
            if (retry < retryCount)
            {
                retry++;
                if (ex is WebException webException)
                {
                    //Forbidden
                    if (webException.Response != null)
                    {
                        HttpStatusCode code = ((HttpWebResponse)webException.Response).StatusCode;
                        if (code == HttpStatusCode.Forbidden)
                        {
                            return code;
                        }
                        else if (code == HttpStatusCode.NotFound)
                        {
                            return code;
                        }
                    }

                    //check throttling section
                    HandleWebException(uri, retry, webException, null, null);
                }


                //now try again..
                return GetStatusCode(uri, retry);
            }

            // Propagate exception
            throw ConvertToFailure(ex);
        }
    }

    /// <summary>
    /// Chooses the X-HTTP-Method override used by SendBody. None sends a plain POST.
    /// </summary>
    public enum UpdateMode
    {
        Merge = 0,
        Delete = 1,
        None = 2,
    }

}

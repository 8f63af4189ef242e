/*
 * Sends authenticated HTTP calls to the Box API for one admin and keeps that admin's OAuth2 token
 * current. The constructor loads the cached token, or mints one through JWT, and throws if neither
 * works. Request and GetBoxFileStream attach it as a Bearer header, optionally impersonating a
 * user through As-User. On failure they pass the exception and UpdateToken to
 * WebRequestHelper.HandleException. When that returns false, HandleException turns the error into
 * a readable exception wrapped as non-retryable; otherwise it is rethrown unchanged. UpdateToken
 * refreshes under a database row lock shared between servers, or under a local mutex, and the
 * refresh itself posts through Request.
 */
using mireza.Common;
using mireza.Migration.Core;
using Newtonsoft.Json;
using NLog;
using Pri.LongPath;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Transactions;

namespace mireza.Migration.Box
{
    public class BoxRequest
    {
        // 400 is minimum to prevent penalties
        // https://developer.box.com/guides/api-calls/permissions-and-errors/rate-limits/
        public const int SLEEP_TIME = 400;

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly string _adminEmail;
        /// <summary>
        /// The only mutable field; every request reads it, and only InitializeJwtToken, UpdateToken
        /// and UpdateTokenRefresh replace it.
        /// </summary>
        private BoxOAuthCache _boxToken;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly string _userSubjectId;
        private readonly Configuration _configuration;

        /// <summary>
        /// Wraps the refresh_token POST in UpdateTokenRefresh; built from BoxRetryCountExport,
        /// SLEEP_TIME and a fixed 10000.
        /// </summary>
        private readonly IRetryExecuter _retryOnLockRetry;

        private readonly WebRequestHelper _webHelper;

        public BoxRequest(Configuration configuration, string userId, string clientId, string clientSecret,
                          string adminEmail)
        {
            _configuration = configuration;
            _userSubjectId = userId;
            _clientId = clientId;
            _clientSecret = clientSecret;
            _adminEmail = adminEmail;
            // A cached token for the admin wins, and JWT is used to mint one only when nothing is
            // cached. InitializeJwtToken leaves the field null when minting fails, so the check
            // below throws.
            _boxToken = BoxTokenHelper.GetToken(_configuration, _adminEmail);
            if (_boxToken == null && _configuration.UseJWTAuthentication)
            {
                InitializeJwtToken();
            }

            if (_boxToken == null)
            {
                _logger.Debug("(BoxRequest) No Token");
                throw new BoxException("No OAuth2 token for current gsuite admin.");
            }

            _webHelper = new WebRequestHelper(configuration);

            var cnt = _configuration.BoxRetryCountExport;
            _retryOnLockRetry = new RetryExecuterBase(
                new RetryExecuterManualConfiguration(cnt, SLEEP_TIME, 10000));
        }

        /// <summary>
        /// Downloads the document's content from its StreamLocation URL and returns the stream
        /// built by GetEncryptedHashStream from the response and tempFile. The caller owns that
        /// stream and must dispose it.
        /// </summary>
        public Stream GetBoxFileStream(InternalDocument document, long from, long to,
                                       string tempFile, string userBoxId = null)
        {
            HttpWebRequest oHttp;
            Stream hashedStream = null;
            if (_logger.IsTraceEnabled)
            {
                _logger.Trace("(GetBoxFileStream) DocumentId: {0} from {1} to {2}", document.StreamLocation,
                              from, to);
            }
            try
            {
                //get the boxfile noting you can trying ?version={0} if the Id is known to get a older version
                oHttp = WebRequest.Create(document.StreamLocation) as HttpWebRequest;
                if (_boxToken != null)
                {
                    oHttp.Headers["Authorization"] = "Bearer " + _boxToken.AccessToken;
                }
                if (!string.IsNullOrEmpty(userBoxId))
                {
                    oHttp.Headers["As-User"] = userBoxId;
                }
                oHttp.Headers["Accept-Encoding"] = "gzip,deflate";
                oHttp.UserAgent = VersionHelper.GetUserAgent();
                oHttp.Timeout = _configuration.BoxTimeoutExport;
                oHttp.KeepAlive = false;
                oHttp.Method = RequestMethod.Get.ToString();

                // A Range header is sent only when both bounds are positive, so from=0, to=1023
                // downloads the whole file, not the first 1024 bytes. from=1024, to=2047 requests
                // exactly those 1024 bytes, since the bounds are inclusive.
                if (from > 0 && to > 0)
                {
                    oHttp.AddRange(from, to);
                }

                // The network response stream is closed when this block ends, after
                // GetEncryptedHashStream has returned.
                using (var boxFileStream = oHttp.GetResponse().GetResponseStream())
                {
                    hashedStream = _webHelper.GetEncryptedHashStream(document, boxFileStream, tempFile, false);
                }

                return hashedStream;
            }
            catch (Exception ex)
            {
                // Disposes the hashed stream if it was built before the failure, so it is not left
                // open while the error is classified.
                hashedStream?.Dispose();

                // A 403 on download is logged as a hint about the Accept-Encoding header set
                // above; the common handling below still runs.
                if (ex is WebException wex && wex.Response != null &&
                    (wex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden)
                {
                    _logger.Warn("Box permissions issue (possibly due to ACCEPT-ENCODING), check logs");
                }

                // When WebRequestHelper.HandleException returns false, HandleException converts
                // the failure and it is wrapped as non-retryable. Otherwise the original exception
                // is rethrown unchanged.
                if (!WebRequestHelper.HandleException(ex, UpdateToken))
                {
                    throw new NonRetryableException("(GetBoxFileStream) " + ex.Message, HandleException(ex));
                }

                throw;
            }
        }

        /// <summary>
        /// Issues one Box API call with the given method and optional body and returns the response
        /// text from WebRequestHelper.ThrowIfEmptyResponse. Failures go through the same split as
        /// in GetBoxFileStream.
        /// </summary>
        public string Request(string resourceUrl, string payLoad,
                              RequestMethod requestMethod, string userBoxId = null)
        {
            try
            {
                // A fresh GUID per call, used in the trace line and passed to ThrowIfEmptyResponse
                // so both can be matched up.
                var requestId = Guid.NewGuid();
                if (_logger.IsTraceEnabled)
                {
                    _logger.Trace("(Request) {0} {1} on behalf {2}, Request Id {3}",
                                  requestMethod, resourceUrl, userBoxId, requestId);
                }

                var oHttp = WebRequest.Create(resourceUrl) as HttpWebRequest;
                oHttp.UserAgent = VersionHelper.GetUserAgent();
                if (_boxToken != null)
                {
                    oHttp.Headers["Authorization"] = "Bearer " + _boxToken.AccessToken;
                }
                if (!string.IsNullOrEmpty(userBoxId))
                {
                    oHttp.Headers["As-User"] = userBoxId;
                }
                oHttp.Method = requestMethod.ToString();

                oHttp.Timeout = _configuration.BoxTimeoutExport;

                oHttp.KeepAlive = false;

                // A null payload sends no body at all; an empty string still sends one, see
                // SendPayload.
                if (payLoad != null)
                {
                    SendPayload(payLoad, oHttp);
                }

                var response = WebRequestHelper.ThrowIfEmptyResponse(oHttp, requestId, _logger);
                return response;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "(Request) Error processing Request");
                if (!WebRequestHelper.HandleException(ex, UpdateToken))
                {
                    throw new NonRetryableException("(Request) " + ex.Message, HandleException(ex));
                }
                throw;
            }
        }

        /// <summary>
        /// Picks the exception to wrap. Hashed-stream errors, and errors without an HTTP response,
        /// pass through as they are. Otherwise the response body is read and checked in this order:
        /// the API-permission text, then a body starting with '{' parsed as JSON, then an empty
        /// body explained from Retry-After, and finally the raw body as the BoxException message.
        /// </summary>
        private Exception HandleException(Exception ex)
        {
            if (ex is HashedStreamException)
            {
                return ex;
            }
            //get the exception as a web exception to determine the underlying issue
            var wex = ex as WebException;
            if (wex?.Response == null)
            {
                return ex;
            }
            var code = ((HttpWebResponse)wex.Response).StatusCode;
            // Read before the body so the empty-body fallback below can use it.
            string retryHeader = GetRetryAfterHeader(wex);
            using (var sr = new StreamReader(wex.Response.GetResponseStream()))
            {
                var responseString = sr.ReadToEnd();
                if (responseString.Contains("The provided API access token does not grant API permissions for the application"))
                {
                    Exception newException;
                    // A 409 body is parsed as BoxConflictError; any other status is parsed as
                    // BoxErrorResponse.
                    if (code.Equals(HttpStatusCode.Conflict))
                    {
                        var boxConflictEx = JsonConvert.DeserializeObject<BoxConflictError>(responseString);
                        _logger.Warn(
                            "(BoxRequest::HandleException) Detected Box API permissions is missing from key, so cannot impersonate, try registering the API key in the Google Admin Panel:\n {0}",
                            boxConflictEx);
                        newException = new BoxException(boxConflictEx.ToString());
                    }
                    else
                    {
                        var errorWrapper = JsonConvert.DeserializeObject<BoxErrorResponse>(responseString);
                        // A 404 with a parsed body is thrown from here as
                        // BoxFolderNotFoundException instead of being returned. Callers of Request
                        // and GetBoxFileStream then get it in place of the NonRetryableException
                        // wrapper.
                        if (errorWrapper != null && code == HttpStatusCode.NotFound)
                        {
                            throw new BoxFolderNotFoundException(errorWrapper.ToString());
                        }
                        var errorMessage = GetAuthenticationErrorMessage(errorWrapper.ToString());
                        _logger.Warn(
                            "Detected Box API permissions is missing from key, so cannot impersonate, try registering the API key in the Google Admin Panel:\n {0}",
                            errorMessage);
                        newException = new BoxException(errorMessage);
                    }

                    return newException;
                }
                // Any other JSON body is read as the generic BoxError, and its non-null fields
                // become the message.
                if (responseString.StartsWith("{"))
                {
                    var boxUserError = JsonConvert.DeserializeObject<BoxError>(responseString);

                    _logger.Warn(
                        "Possible list does not have permissions on Box from the trustee account so check permissions\n {0}",
                        boxUserError);
                    return new BoxException(boxUserError.ToString());
                }
                _logger.Warn("Possible permission problem from the trustee account check permissions {0} {1}",
                              responseString, retryHeader);
                // For a header value such as realm="x", description="an oauth2 token is required",
                // only the second comma-separated piece contains description=. Stripping the key
                // and the quotes leaves an oauth2 token is required, which
                // GetAuthenticationErrorMessage swaps for the permissions hint. Several
                // description pieces are joined with commas.
                if (string.IsNullOrEmpty(responseString) && !string.IsNullOrEmpty(retryHeader))
                {
                    // We sometimes can receive invalid JSON or even HTML from Box (usually 403 Forbbiden with some internal gray log)
                    // In that case we can use Retry-Header (if sent) to detect possible scenario
                    var description = string.Join(",", retryHeader.Split(',')
                        .Where(s => s.Contains("description="))
                        .Select(s => s.Replace("description=", string.Empty).Replace("\"", string.Empty)
                            .Trim()));
                    return new BoxException(GetAuthenticationErrorMessage(description));
                }
                return new BoxException(responseString);
            }
        }

        /// <summary>
        /// Writes the payload as UTF-8 and sets Content-Length to the byte count, not the character
        /// count: "é" is one char but two bytes. An empty payload is replaced by a single space, so
        /// Content-Length is 1 and a body is still written.
        /// </summary>
        private void SendPayload(string payLoad, HttpWebRequest oHttp)
        {
            if (payLoad.Length == 0)
            {
                payLoad = " ";
            }
            var encoding = Encoding.UTF8;
            var buffer = encoding.GetBytes(payLoad);
            oHttp.ContentLength = buffer.Length;
            if (payLoad.Length > 0)
            {
                using (var reqStream = new BinaryWriter(oHttp.GetRequestStream()))
                {
                    reqStream.Write(buffer);
                    reqStream.Flush();
                }
            }
        }

        /// <summary>
        /// Refreshes the token under a lock. When MultiServerMigration is set, the lock is the
        /// BoxOAuthToken table shared between servers; otherwise it is a named local mutex waited
        /// on with no timeout.
        /// </summary>
        private void UpdateToken()
        {
            if (_configuration.MultiServerMigration)
            {
                //if this  is in another host domain we need to lock the table
                _logger.Debug("(UpdateToken) Updating with LOCKING MultiServerMigration is true");

                // RequiresNew keeps the lock claim out of any ambient transaction. If Complete is
                // not reached, disposing the scope rolls back the Locker update.
                using (var ts = new TransactionScope(TransactionScopeOption.RequiresNew,
                                                     new TransactionOptions {IsolationLevel = IsolationLevel.ReadCommitted}))
                {
                    var boxToken = BoxTokenHelper.GetToken(_configuration, _adminEmail);

                    // The boolean result of the UPDATE below is treated as whether this server won
                    // the lock.
                    var dbAccess = DbAccessFactory.Create(_configuration, typeof(BoxOAuthCache), true, false, false);
                    var p = new Dictionary<string, object>
                    {
                        {"@host", Guid.NewGuid().ToString()},
                        {"@oldhost", boxToken.Locker}
                    };
                    // Claims the row by writing a fresh GUID into Locker. The claim succeeds only
                    // if Locker still holds the value read above, is NULL, or LastUpdated is older
                    // than MaxTimeout seconds. For example, with MaxTimeout 60 and LastUpdated 90
                    // seconds ago, a lock held by another server is taken over.
                    var o = dbAccess.ExecuteSingleCustomQuery<bool>(
                        "UPDATE BoxOAuthToken SET Locker = @host " +
                        "WHERE (Locker = @oldhost OR " +
                        "Locker is NULL OR " +
                        "DATEDIFF(second, LastUpdated , GETDATE()) > MaxTimeout) ",
                        p);
                    // Only the winner refreshes and commits. A loser rereads the stored token,
                    // assuming another server is refreshing or has refreshed it.
                    if (o)
                    {
                        UpdateTokenRefresh();
                        ts.Complete();
                        _logger.Debug("(UpdateToken) RESULT: TRANSACTION COMPLETED WITH NEW TOKEN");
                    }
                    else
                    {
                        _logger.Debug("(UpdateToken) RESULT: Falling back to try read already updated token");
                        _boxToken = BoxTokenHelper.GetToken(_configuration, _adminEmail);
                    }
                }
            }
            else
            {
                MutexLocker.LockAndExecute(UpdateTokenLock, "UpdateToken", Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Decides who refreshes by comparing refresh tokens between the local token and the stored
        /// entry. A match, or no local token, means this instance must fetch a new token and save
        /// it. A missing stored entry throws BoxException. Every failure is logged and rethrown.
        /// </summary>
        private void UpdateTokenRefresh()
        {
            try
            {
                BoxOAuthCache responseObject = null;
                _logger.Debug("(UpdateTokenRefresh) Updating");
                var serverDbEntry = BoxTokenHelper.GetToken(_configuration, _adminEmail);
                if (serverDbEntry != null)
                {
                    if (_boxToken == null || _boxToken.RefreshToken.Equals(serverDbEntry.RefreshToken))
                    {
                        // we are first using the tokens OR time locks meant the serverDbEntry IS as expired as we we have tried to request a new token
                        if (_configuration.UseJWTAuthentication)
                        {
                            responseObject = GetJwtAccessToken();
                            if (responseObject == null)
                            {
                                throw new BoxException("No OAuth2 token for current gsuite admin.");
                            }
                        }
                        else
                        {
                            // Form body for a refresh_token grant, built from the stored refresh
                            // token and this client's credentials.
                            var body = ObjectExtensions.ToQueryString(new BoxToken
                            {
                                RefreshToken = serverDbEntry.RefreshToken,
                                ClientId = _clientId,
                                ClientSecret = _clientSecret,
                                GrantType = "refresh_token",
                            }, "");
                            // Posts through Request inside the retry executer, so the token call
                            // gets the same timeout and error handling as any API call. It also
                            // carries the Bearer header of the current token when one is set.
                            var result = _retryOnLockRetry.Execute(() =>
                                                                       Request("https://api.box.com/oauth2/token", body,
                                                                               RequestMethod.Post), "UpdateToken");
                            _logger.Debug("(UpdateTokenRefresh) https request complete");
                            responseObject = JsonConvert.DeserializeObject<BoxOAuthCache>(result);
                        }

                        // update local cached tables
                        BoxTokenHelper.OAuth2TokenSave(_configuration, _adminEmail, responseObject);
                        // The saved token becomes this instance's token, so the next request uses
                        // it.
                        _boxToken = responseObject;
                        _logger.Debug("(UpdateTokenRefresh) UPDATED AND REFRESH TOKEN");
                    }
                    else
                    {
                        // token is new, someone has been granted a new token from the cloud db
                        _boxToken = serverDbEntry;
                        _logger.Debug("(UpdateTokenRefresh) NO UPDATE REQUIRED");
                    }
                }
                else
                {
                    _logger.Debug("(BoxRequest) No Token");
                    throw new BoxException("No OAuth2 token for current gsuite admin.");
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "(UpdateToken) Failed GRANT: {0}", ex.Message);
                throw;
            }
        }

        private string GetRetryAfterHeader(WebException wex)
        {
            // Returns null when the exception or its response is null.
            return ((HttpWebResponse)wex?.Response)?.GetResponseHeader("Retry-After");
        }

        /// <summary>
        /// Replaces two known Box error texts, matched case-insensitively by lowercasing, with
        /// hints about trustee-account permissions. Any other text, including null or empty, is
        /// returned unchanged.
        /// </summary>
        private string GetAuthenticationErrorMessage(string errorMessageFragment)
        {
            if (!string.IsNullOrEmpty(errorMessageFragment) &&
                errorMessageFragment.ToLower().Contains("an oauth2 token is required"))
            {
                errorMessageFragment =
                    "Possible list does not have permissions on Box from the trustee account so check permissions for a list in Box. " +
                    "If you are using JWT please ensure this is also enabled in the Box Admin console";
            }
            else if (!string.IsNullOrEmpty(errorMessageFragment) &&
                     errorMessageFragment.ToLower().Contains("the current user has insufficient permissions"))
            {
                errorMessageFragment =
                    "Possible insufficient permission of trustee account to get temp. authentication token. Check OAuthFullTrustEmail option";
            }
            return errorMessageFragment;
        }

        /// <summary>
        /// Mints a token through JWT. The settings JSON comes from CertificateHelper.GetFileData
        /// or, when that yields nothing, from the file at JWTConfigurationFile; if neither gives
        /// content, FileNotFoundException is thrown. The settings become form data posted to the
        /// Box OAuth2 token endpoint.
        /// </summary>
        internal BoxOAuthCache GetJwtAccessToken()
        {
            BoxOAuthCache result = null;
            var jsonFileContent = string.Empty;
            var fileData = CertificateHelper.GetFileData(_configuration, _configuration.JWTConfigurationFile);
            if (fileData != null && fileData.Length > 0)
            {
                jsonFileContent = Encoding.UTF8.GetString(fileData);
            }

            if (string.IsNullOrEmpty(jsonFileContent) && SafeFileUtils.Exists(_configuration.JWTConfigurationFile))
            {
                jsonFileContent = File.ReadAllText(_configuration.JWTConfigurationFile);
            }

            if (string.IsNullOrEmpty(jsonFileContent))
            {
                throw new FileNotFoundException("Please check Box Jwt file exists: " + _configuration.JWTConfigurationFile);
            }
            var jwtSettings = JsonConvert.DeserializeObject<BoxJWTAuthModel>(jsonFileContent);
            var formData = BoxTokenHelper.GetBoxJwtAuthCodeContent(jwtSettings);
            using (var client = new HttpClient())
            {
                // Blocks on the async call. On a failed status or an empty body, null is
                // returned, not an exception.
                var response = client.PostAsync("https://api.box.com/oauth2/token", formData).Result;

                if (response != null && response.IsSuccessStatusCode)
                {
                    var responseJson = response.Content.ReadAsStringAsync().Result;
                    if (!string.IsNullOrEmpty(responseJson))
                    {
                        result = JsonConvert.DeserializeObject<BoxOAuthCache>(responseJson);
                        // we dont use refresh_token with JWT so set to empty
                        if (result != null) result.RefreshToken = string.Empty;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Called from the constructor. When minting fails it returns without touching _boxToken or
        /// the store, so the constructor's null check decides the outcome.
        /// </summary>
        internal void InitializeJwtToken()
        {
            var responseObject = GetJwtAccessToken();
            if (responseObject == null)
            {
                return;
            }
            BoxTokenHelper.OAuth2TokenSave(_configuration, _adminEmail, responseObject);
            _boxToken = responseObject;
            _logger.Debug("(InitializeJwtToken) Updated Box OAuth2 Token");
        }

        /// <summary>
        /// Parameterless wrapper, so the refresh can be passed as the delegate that
        /// MutexLocker.LockAndExecute runs.
        /// </summary>
        private void UpdateTokenLock()
        {
            UpdateTokenRefresh();
        }
    }
}

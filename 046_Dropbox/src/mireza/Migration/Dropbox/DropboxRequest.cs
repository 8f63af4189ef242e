/*
 * Sends authenticated HTTP calls to the Dropbox API: JSON requests that return response text,
 * single ranged downloads, and chunked downloads assembled into a hashed stream. Each request
 * carries a bearer token from the base DropboxService's GetToken, plus optional team member or
 * admin member headers. Failures go to WebRequestHelper.HandleException with a callback that
 * refreshes the OAuth token. Those it reports as not handled are rethrown as
 * NonRetryableException, whose inner exception DropboxResponseContent builds from the Dropbox
 * error body. Chunked downloads loop over byte ranges, write each into the caller's
 * HashedResettableCryptoStreamWrapper, then rewind it and compare its hash with the document's
 * source hash.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

using mireza.Common;
using mireza.Migration.Core;

using Newtonsoft.Json;

using NLog;

namespace mireza.Migration.Dropbox
{
	public class DropboxRequest : DropboxService, IDropboxRequest
	{
	    /// <summary>
	    /// Text fragments and error tags from Dropbox API error responses, exposed for callers to
	    /// match against; nothing in this class reads them.
	    /// </summary>
	    public const string DROPBOX_FOLDER_ALREADY_EXISTS = "already exists";
	    public const string DROPBOX_USER_DOES_NOT_EXIST = "no such user";
	    public const string DROPBOX_USER_INACTIVE = "inactive users are not supported yet";
	    public const string DROPBOX_NO_ENDPOINT_ACCESS = "app does not have access to this endpoint";
	    public const string DROPBOX_TEAM_LICENSE_LIMIT = "team_license_limit";
	    public const string DROPBOX_USER_ALREADY_ON_TEAM = "user_already_on_team";
	    public const string DROPBOX_USER_NOT_ON_TEAM = "user_not_on_team";
	    public const string DROPBOX_COPY_REF_LIMIT = "too many files referenced by this copy_ref";
		
		/// <summary>
		/// Passed to the wrapper factory as its allowedHeaders argument by the obsolete chunk path;
		/// being a public static list, any change to it affects every instance.
		/// </summary>
		public static List<string> AllowedHeaders = new List<string>()
		{
			WebRequestHeaders.AccessToken,
			WebRequestHeaders.DropboxMemberId,
			WebRequestHeaders.DropboxAdminMemberId,
			WebRequestHeaders.DropboxApiArg,
		};
        
		private readonly Migration.Core.Configuration configuration;
		private readonly WebRequestHelper webRequestHelper;

		/// <summary>
		/// One client for every instance and call, so connections are pooled instead of opened for
		/// each chunk.
		/// </summary>
		private static readonly HttpClient httpClient = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		private static readonly Logger logger = LogManager.GetLogger("DropboxRequest");

		public DropboxRequest(Migration.Core.Configuration configuration, IDropboxServiceInitArgs dropboxServiceInitArgs)
            : base (dropboxServiceInitArgs)
		{
			ThrowIf.Argument.IsNull(dropboxServiceInitArgs, nameof(dropboxServiceInitArgs));
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			this.configuration = configuration;
			this.webRequestHelper = new WebRequestHelper(this.configuration);
		    // The HttpClient is static and shared, so the configured timeout is applied to each
		    // request instead of to the client.
        }

        /// <summary>
        /// Downloads bytes from..to of resourceUrl in one GET, with payLoad sent in the Dropbox API
        /// argument header instead of a body, and returns the stream that GetEncryptedHashStream
        /// builds from the response and tempFile.
        /// </summary>
        public Stream GetDropboxFileStream(InternalDocument document, string resourceUrl, long from, long to, string payLoad, string userTeamMemberId, string tempFile, string adminMemberId = null)
		{
		    HttpWebRequest request;
		    Stream resourceContent = null;

            if (logger.IsTraceEnabled)
			{
				logger.Trace("GetDropboxFileStream: Url={0}, FromBytes={1}, ToBytes={2}", resourceUrl, from, to);
			}
			
			try
			{
				request = WebRequest.Create(resourceUrl) as HttpWebRequest;
				request.UserAgent = VersionHelper.GetUserAgent();
				request.Headers[WebRequestHeaders.Authorization] = WebRequestHeaders.AuthorizationHeaderBearer + this.GetToken();
				
				// Member and admin headers are exclusive: the member id is sent only when no admin
				// id is given, so an admin id replaces it.
				if (!string.IsNullOrEmpty(userTeamMemberId) && string.IsNullOrEmpty(adminMemberId))
				{
					request.Headers[WebRequestHeaders.DropboxMemberId] = userTeamMemberId;
				}

				if (!string.IsNullOrEmpty(adminMemberId))
				{
					request.Headers[WebRequestHeaders.DropboxAdminMemberId] = adminMemberId;
				}
				
				request.Headers[WebRequestHeaders.DropboxApiArg] = payLoad;
				request.Timeout = configuration.DropboxTimeoutExport;
				request.KeepAlive = false;
				request.Method = WebRequestHelper.RequestMethodGet;
				// AddRange sets an inclusive Range header, e.g. from 0 to 1023 asks for
				// bytes=0-1023, which is 1024 bytes.
				request.AddRange(from, to);
				
				using (var responseStream = ((HttpWebResponse)request.GetResponse()).GetResponseStream())
				{
					resourceContent = webRequestHelper.GetEncryptedHashStream(document, responseStream, tempFile, false);
				}

				return resourceContent;
			}
			catch (Exception e)
			{
                // Disposes whatever stream was produced before the failure; it is still null if
                // the failure came earlier.
                resourceContent?.Dispose();
                // HandleException may call back to refresh the OAuth token; when it returns false
                // the error is wrapped as NonRetryableException with a Dropbox-derived inner
                // exception, otherwise the original exception is rethrown unchanged.
                if (!WebRequestHelper.HandleException(
				    e,
				    () =>
				    {
				        this.RefreshOAuthToken(false);
				    }
				    ))
				{
                    // DropboxResponseContent can itself throw DropboxNotFoundException or the file
                    // lock exception, and then that exception escapes instead of the
                    // NonRetryableException.
                    throw new NonRetryableException("GetDropboxFileStream: Exception=" + e.Message, this.DropboxResponseContent(e));
                }

				throw;
			}
		}

        
		/// <summary>
		/// Older chunk path that builds each ranged request through the supplied wrapper factory
		/// and downloads it with DownloadChunk.
		/// </summary>
		[Obsolete]
		public Stream GetDropboxFileStreamChunk(IHttpWebRequestWrapperFactory httpWebRequestWrapperFactory, InternalDocument document, IRetryExecuter retryExecuter, int chunkSize,
			HashedResettableCryptoStreamWrapper hashedStream, Uri uri, WebHeaderCollection headers)
		{
			try
			{
				if (logger.IsTraceEnabled)
				{
					logger.Trace("GetDropboxFileStreamChunk: Url={0}, DocumentId={1}, Title={2}", uri, document.Id, document.Title);
				}

				var range = chunkSize;
				var fileSize = document.FileSize;

				// Ranges are inclusive and step by chunkSize: with FileSize 10 and chunkSize 4 the
				// requests are 0-3, 4-7 and 8-10, and from 12 ends the loop.
				for (var from = 0L; from <= fileSize; from += range)
				{
					var fromByte = from;
					var toByte = Math.Min(from + range - 1, document.FileSize);

				    // Stops when a range collapses to one position, e.g. FileSize 8 and chunkSize
				    // 4 give 0-3, 4-7, then 8-8, which breaks instead of requesting.
				    if (fromByte >= toByte)
					{
						break;
					}

					this.GetDropboxFileStreamChunkIteration(uri, WebRequestMethods.Http.Get, false, fromByte, toByte, headers, AllowedHeaders, this.configuration.DropboxTimeoutExport, httpWebRequestWrapperFactory, hashedStream);
				}
			}
			catch (Exception e)
			{
                hashedStream?.Stream?.Dispose();
				logger.Error(e, "GetDropboxFileStreamChunk: Exception={0}", e.Message);
				throw;
			}

			// Rewinds so the caller reads from the start; the hash is read only after every chunk
			// has been written.
			hashedStream.Stream.Seek(0, SeekOrigin.Begin);
			var sourceHash = hashedStream.SourceHash;

			// An empty expected hash skips the check; a mismatch disposes the stream and is made
			// non-retryable.
			if (!string.IsNullOrEmpty(document.SourceContentHash) && document.SourceContentHash != sourceHash)
			{
				var errorMessage = string.Format("Source hash {0} does not match received hash {1}", document.SourceContentHash, sourceHash);
				logger.Error(errorMessage);
                hashedStream?.Stream?.Dispose();
				throw new NonRetryableException(new HashedStreamException(errorMessage));
			}

			return hashedStream.Stream;
		}

        /// <summary>
        /// Downloads the document in chunkSize ranges over the shared HttpClient, appending each
        /// chunk to hashedStream, then rewinds and verifies the hash as the obsolete overload does.
        /// </summary>
        public Stream GetDropboxFileStreamChunk(InternalDocument document, int chunkSize, HashedResettableCryptoStreamWrapper hashedStream, Uri uri, WebHeaderCollection headers)
        {
            try
            {
                if (logger.IsTraceEnabled)
                {
                    logger.Trace("GetDropboxFileStreamChunk: Url={0}, DocumentId={1}, Title={2}", uri, document.Id, document.Title);
                }

                var range = chunkSize;
                var fileSize = document.FileSize;

                for (var from = 0L; from <= fileSize; from += range)
                {
                    var fromByte = from;
                    var toByte = Math.Min(from + range - 1, document.FileSize);

                    if (fromByte >= toByte)
                    {
                        break;
                    }

                    // WebHeaderCollection derives from NameValueCollection, so this call binds to
                    // the HttpClient-based iteration; chunks are appended at the stream's current
                    // position, so they must arrive in order, which this sequential loop gives.
                    GetDropboxFileStreamChunkIteration(uri, WebRequestMethods.Http.Get, fromByte, toByte, headers, hashedStream);
                }
            }
            catch (Exception e)
            {
                // On any failure the partly filled stream is disposed before rethrowing, so the
                // caller cannot reuse it.
                hashedStream?.Stream?.Dispose();
                logger.Error(e, "GetDropboxFileStreamChunk: Exception={0}", e.Message);
                throw;
            }

            hashedStream.Stream.Seek(0, SeekOrigin.Begin);
            var sourceHash = hashedStream.SourceHash;

            if (!string.IsNullOrEmpty(document.SourceContentHash) && document.SourceContentHash != sourceHash)
            {
                var errorMessage = string.Format("Source hash {0} does not match received hash {1}", document.SourceContentHash, sourceHash);
                logger.Error(errorMessage);
                hashedStream?.Stream?.Dispose();
                throw new NonRetryableException(new HashedStreamException(errorMessage));
            }

            return hashedStream.Stream;
        }

        /// <summary>
        /// Sends one prepared ranged request and copies its body into hashedStream at the request's
        /// From offset; used by the obsolete path.
        /// </summary>
        public void DownloadChunk(IHttpWebRequestWrapper httpWebRequestWrapper, HashedResettableCryptoStreamWrapper hashedStream)
		{
			try
			{
				if (logger.IsTraceEnabled)
				{
					// The doubled braces survive interpolation as {0} to {3}, which NLog then
					// fills from the arguments.
					logger.Trace($"{nameof(GetDropboxFileStreamChunk)}: {{0}}: AbsoluteUri={{1}}, StartBytes={{2}}, EndBytes={{3}}", WebRequestMethods.Http.Get, httpWebRequestWrapper.Uri, httpWebRequestWrapper.From, httpWebRequestWrapper.To);
				}

				using (var responseStream = httpWebRequestWrapper.GetResponse().GetResponseStream())
				{
					// Seeking to From writes each chunk at its own offset, so on this path the
					// order in which chunks arrive does not matter.
					hashedStream.Stream.Seek(httpWebRequestWrapper.From, SeekOrigin.Begin);
					responseStream?.CopyTo(hashedStream.Stream);
				}
			}
            catch (Exception e)
            {
                if (!WebRequestHelper.HandleException(
                    e,
                    () =>
                    {
                        this.RefreshOAuthToken(false);
                    }
                ))
                {
                    throw new NonRetryableException("DownloadChunk: Exception=" + e.Message, this.DropboxResponseContent(e));
                }

                throw;
            }
		}

		/// <summary>
		/// Sends a request to resourceUrl and returns the response text from ThrowIfEmptyResponse;
		/// pathRoot, memberId and adminMemberId add optional Dropbox headers.
		/// </summary>
		public string PostRequest(string resourceUrl, string payLoad, string memberId, RequestMethod requestMethod, string adminMemberId = null, string pathRoot = null)
		{
			// A new id for each call, logged in the trace line and passed to ThrowIfEmptyResponse
			// together with the logger.
			var requestId = Guid.NewGuid();

			if (logger.IsTraceEnabled)
			{
				logger.Trace("PostRequest: resourceUrl={0}, payLoad={1}, memberId={2}, requestId={3}", resourceUrl, payLoad, memberId, requestId);
			}

			try 
			{
                HttpWebRequest request = WebRequest.Create(resourceUrl) as HttpWebRequest;
                request.UserAgent = VersionHelper.GetUserAgent();
                request.Headers[WebRequestHeaders.Authorization] = WebRequestHeaders.AuthorizationHeaderBearer + this.GetToken();

				if (!string.IsNullOrEmpty(pathRoot))
				{
					request.Headers[WebRequestHeaders.DropboxApiPathRoot] = pathRoot;
				}

				if (!string.IsNullOrEmpty(memberId) && string.IsNullOrEmpty(adminMemberId))
				{
					request.Headers[WebRequestHeaders.DropboxMemberId] = memberId;
				}

				if (!string.IsNullOrEmpty(adminMemberId))
				{
					request.Headers[WebRequestHeaders.DropboxAdminMemberId] = adminMemberId;
				}
				
				// The enum name, upper-cased, becomes the HTTP verb: Put becomes PUT and Post
				// becomes POST.
				request.Method = requestMethod.ToString().ToUpper();
				request.Timeout = this.configuration.DropboxTimeoutExport;
				
				// JSON Accept and Content-Type are set only when a body will be sent; a null
				// payLoad sends none.
				if (payLoad != null)
				{
				    request.Accept = WebRequestHelper.AcceptJson;
					request.ContentType = WebRequestHelper.ContentTypeJson;
				}
				
				request.KeepAlive = false;

				SetPayload(payLoad, request);
			
				return WebRequestHelper.ThrowIfEmptyResponse(request, requestId, logger);
			}
			catch (Exception e) 
			{
                if (!WebRequestHelper.HandleException(
					e,
					() =>
					{
						this.RefreshOAuthToken(false);
					}
				))
				{
					throw new NonRetryableException("PostRequest=" + e.Message, this.DropboxResponseContent(e));
				}

				throw;
			}
		}

        
		/// <summary>
		/// Writes payLoad as a UTF-8 body; null sends nothing and an empty string is sent as "{}".
		/// ContentLength counts bytes, so "é" gives 2 though its length is 1.
		/// </summary>
		private static void SetPayload(string payLoad, HttpWebRequest request)
		{
			if (payLoad != null)
			{
				if (payLoad.Length == 0)
				{
					payLoad = "{}";
				}

				var data = Encoding.UTF8.GetBytes(payLoad);
				request.ContentLength = data.Length;
				
				if (payLoad.Length > 0)
				{
					using (var requestWriter = new BinaryWriter(request.GetRequestStream()))
					{
						requestWriter.Write(data);
						requestWriter.Flush();
					}
				}
			}
		}

		/// <summary>
		/// Builds the inner exception for NonRetryableException: hash errors and exceptions without
		/// an HTTP response pass through unchanged, otherwise the response body is logged and
		/// mapped from Dropbox's JSON error.
		/// </summary>
		private Exception DropboxResponseContent(Exception exception)
		{
			if (exception is HashedStreamException hashedStreamException)
			{
				return hashedStreamException;
			}

			// Exceptions from the HttpClient path, such as the HttpRequestException from
			// EnsureSuccessStatusCode, are not WebException and are returned here unchanged.
			WebException webException = exception as WebException;
			
			if (webException?.Response == null)
			{
				return exception;
			}

			this.LogExceptionResponseHeaders(webException);
			
			using (var stream = webException.Response.GetResponseStream())
			{
				using (var sr = new StreamReader(stream))
				{
					var responseBody = sr.ReadToEnd();
					logger.Error("Exception={0}", responseBody);

					// Only bodies starting with "{" are parsed as DropboxError; any other body
					// yields the WebException message.
					if (responseBody.StartsWith("{"))
					{
						var dropboxError = JsonConvert.DeserializeObject<DropboxError>(responseBody);
						
						if (dropboxError != null)
						{
							logger.Warn("DropboxError: {0}", dropboxError);

							if (dropboxError.ErrorDetail != null && dropboxError.ErrorDetail.Path != null)
							{
								// These two tags throw instead of returning, so the exception
								// leaves the caller's catch block in place of the
								// NonRetryableException.
								if (dropboxError.ErrorDetail.Path.Tag != null && ".tag".Equals(dropboxError.ErrorDetail.Path.Tag))
								{
									throw new DropboxNotFoundException("Document not found");
								}
								else if (dropboxError.ErrorDetail.Path.Tag != null && "other".Equals(dropboxError.ErrorDetail.Path.Tag))
								{
									throw new Exception("Dropbox file lock timeout");
								}
								else
								{
									return new Exception(dropboxError.ErrorSummary);
								}
							}
							
							// Without path detail, the summary text from Dropbox becomes the
							// message.
							return new Exception(dropboxError.ErrorSummary);
						}
						
						return new Exception(string.IsNullOrEmpty(responseBody) ? webException.Message : responseBody);
					}
					
					return new Exception(webException.Message);
				}
			}
		}

		/// <summary>
		/// Logs every response header as key=value on its own line, and does nothing when there are
		/// no headers.
		/// </summary>
		private void LogExceptionResponseHeaders(WebException webException)
		{
			var response = (HttpWebResponse) webException?.Response;
			
			if (webException?.Response?.Headers == null)
			{
				return;
			}
			
			StringBuilder headers = new StringBuilder();

			foreach (var key in response.Headers.AllKeys)
			{
				headers.AppendWindowsEndOfLine($"{key}={response.Headers[key]}");
			}

			logger.Warn("Response Headers: {0}", headers);
		}

		/// <summary>
		/// Builds one ranged request through the factory, sets the bearer token with Set so it
		/// replaces any Authorization header already there, and downloads the range.
		/// </summary>
		private void GetDropboxFileStreamChunkIteration(Uri uri, string httpMethod, bool preAuthenticate, long from, long to, WebHeaderCollection headers, List<string> allowedHeaders, int timeout, IHttpWebRequestWrapperFactory httpWebRequestWrapperFactory, HashedResettableCryptoStreamWrapper hashedStream)
		{
			IHttpWebRequestWrapper httpWebRequestWrapper = httpWebRequestWrapperFactory.GetHttpWebRequestWrapper(uri, httpMethod, preAuthenticate, from, to, headers, allowedHeaders, timeout);
			httpWebRequestWrapper.Headers.Set(WebRequestHeaders.Authorization, WebRequestHeaders.AuthorizationHeaderBearer + this.GetToken());
			this.DownloadChunk(httpWebRequestWrapper, hashedStream);
		}

        /// <summary>
        /// Sends one ranged GET with the shared HttpClient, copies every value of every caller
        /// header onto it, and appends the whole body to hashedStream.
        /// </summary>
        private void GetDropboxFileStreamChunkIteration(Uri uri, string httpMethod, long from, long to, NameValueCollection headers, HashedResettableCryptoStreamWrapper hashedStream)
        {
            HttpResponseMessage httpResponseMessage = null;

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, uri);
                // RangeHeaderValue is inclusive, matching the from/to pairs produced by the chunk
                // loop.
                request.Headers.Range = new RangeHeaderValue(from, to);
                request.Headers.UserAgent.ParseAdd(VersionHelper.GetUserAgent());
                request.Headers.Authorization = new AuthenticationHeaderValue(WebRequestHeaders.AccessTokenHeaderBearer, this.GetToken());

                for (int i = 0; i < headers.Count; ++i)
                {
                    string header = headers.GetKey(i);

                    foreach (string value in headers.GetValues(i))
                    {
                        request.Headers.Add(header, value);
                    }
                }

                // The timeout is in milliseconds; SendAsync by default buffers the full body
                // before completing, so the token also bounds the body download, while the later
                // read is from memory.
                using (var cancellationTokenSource = new System.Threading.CancellationTokenSource(TimeSpan.FromMilliseconds(this.configuration.DropboxTimeoutExport)))
                {
                    httpResponseMessage = TaskHelper.ExecuteSyncTask(() => httpClient.SendAsync(request, cancellationTokenSource.Token));
                }
                httpResponseMessage.EnsureSuccessStatusCode();
                var buffer = TaskHelper.ExecuteSyncTask(() => httpResponseMessage.Content.ReadAsByteArrayAsync());
                TaskHelper.ExecuteSyncTask(() => hashedStream.Stream.WriteAsync(buffer, 0, buffer.Length));
            }
            catch (Exception e)
            {
                // When no response was received (a send failure or cancellation) the exception is
                // rethrown as is; with a response, HandleException decides from it and may refresh
                // the token.
                if (httpResponseMessage != null && !WebRequestHelper.HandleException(
                        httpResponseMessage,
                        () => { this.RefreshOAuthToken(false); }
                    ))
                {
                    throw new NonRetryableException("DownloadChunk: Exception=" + e.Message, this.DropboxResponseContent(e));
                }

                throw;
            }
            finally
            {
                // Disposed on success and failure alike, which frees the buffered content.
                httpResponseMessage?.Dispose();
            }
        }

        /// <summary>
        /// Used by PostRequest, which sends the upper-cased member name as the HTTP verb.
        /// </summary>
        public enum RequestMethod
        {
			Put,
			Post,
			None
		}
	}
}

/*
 * Talks to a REST connector service through RestSharp. One call checks the service's status
 * endpoint; the other posts a Recon request for an archived item and returns the item's message
 * bytes. The Recon reply carries base64 data, either a ZIP holding an .eml file or the content
 * inline. Problems found in a reply become StubRehydrationException, and the fetch runs inside
 * RetryExecuterBase so it can be attempted again. The nested Models classes give the JSON shape of
 * requests and replies.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using mireza.Common;
using Newtonsoft.Json;
using NLog;
using RestSharp;

namespace mireza.Migration.Core
{

    public class StubRehyrator
    {
        private static readonly Logger _logger = LogManager.GetLogger("StubRehyrator");

        public StubRehyrator()
        {
        }

        /// <summary>
        /// Checks the status of the EV connector service
        /// </summary>
        /// <param name="url">EV connector service base API endpoint</param>
        public static void GetEvStatus(string url)
        {
            // Returns silently on HTTP 200. Any other status, including 0 when no reply arrived,
            // throws through newStubRehydrationException; the body is never read.
            var client = new RestClient(url);
            client.UserAgent = VersionHelper.GetUserAgent();
            var request = new RestRequest("/api/v1/Status", Method.GET);
            var response = client.Execute(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw newStubRehydrationException(response);
            }

        }

        /// <summary>
        /// Fetches the actual stub mime file from the EV connector service endpoint.
        /// </summary>
        /// <param name="url">Base API endpoint of EV connector service.</param>
        /// <param name="apiKey">API key for service requests.</param>
        /// <param name="timeout">Request timeout in ms</param>
        /// <param name="retry">Number of request retries</param>
        /// <param name="savesetId">savesetId of the new EV archive server</param>
        /// <param name="archiveId">archiveId of the new EV archive server</param>
        public static byte[] GetStubMimeBytes(string url, string apiKey, int timeout, int retry, string savesetId, string archiveId)
        {

            // Each attempt runs this lambda from scratch, with a new client, request and body, so
            // no state is carried between tries.
            var executeRequest = new Func<byte[]>(() =>
            {
                _logger.Trace("Create REST client");
                var client = new RestClient(url);
                client.UserAgent = VersionHelper.GetUserAgent();

                _logger.Trace("Create REST Request");
                // savesetId is sent as ExArchiveSignature; ZipResult and GetLog are fixed at true
                // and false for every call.
                var jsonRequest = new Models.ReconRequest
                {
                    ApiKey = apiKey,
                    ArchiveId = archiveId,
                    ExArchiveSignature = savesetId,
                    GetLog = false,
                    ZipResult = true
                };
                var request = new RestRequest("/api/v1/Recon", Method.POST);

                // Newtonsoft writes the ReconRequest properties under their own names in
                // declaration order, for example
                // {"ExArchiveSignature":…,"ArchiveId":…,"ApiKey":…,"ZipResult":true,"GetLog":false}.
                var serializedRequestBody = JsonConvert.SerializeObject(jsonRequest);

                request.AddParameter("application/json", serializedRequestBody, ParameterType.RequestBody);

                // The same value in milliseconds is used for both RestSharp timeouts.
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;

                _logger.Debug("User endpoint {ApiEndpoint}, {ServiceMethod} request for archive {ArchiveId}", url, "/api/v1/Recon", archiveId);
                var response = client.Execute<Models.ReconResponse>(request);
                // A missing response or an undeserializable body throws StubRehydrationException, so
                // the retry executer can try again.
                if (response == null || response.Data == null)
                {
                    throw new StubRehydrationException($@"No data for fetching stub file from {url}{"/api/v1/Recon"}");
                }

                _logger.Debug("User endpoint {ApiEndpoint}, {ServiceMethod} response code {ResponseCode}", url, "/api/v1/Recon", response.StatusCode);

                // Call back from REST service: Content is the stub file...
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var reconResponse = response.Data;

                    // A 200 reply without Data reports only the first entry of Errors, as "Type -
                    // Description". When there is no usable error, the message is "No data for
                    // stub!".
                    if (reconResponse.Data == null)
                    {
                        var errors = reconResponse.Errors;
                        if (errors != null && errors.Length > 0 && errors[0] != null)
                        {
                            throw new StubRehydrationException($@"{errors[0].Type} - {errors[0].Description}");
                        }

                        throw new StubRehydrationException("No data for stub!");
                    }

                    // "File" and "Inline" are compared case-sensitively, so any other DataType,
                    // for example "file", falls through to the generic error at the end.
                    _logger.Debug("Data Type: {DataType}", reconResponse.DataType);

                    // By default, content is pretty small when de-stubbed, e.g., a few Mbytes --> Careful when increasing the timeout values!
                    if ("File".Equals(reconResponse.DataType))
                    {
                        // Decoding the base64 text yields the ZIP bytes, which are read in memory;
                        // text that is not valid base64 makes Convert throw a FormatException.
                        using (var memoryStream = new MemoryStream(Convert.FromBase64String(reconResponse.Data)))
                        {
                            using (var zipArchive = new ZipArchive(memoryStream))
                            {
                                // The archive must hold at least one entry and the first one must
                                // end in .eml.
                                if (zipArchive.Entries != null 
                                    && zipArchive.Entries.Count > 0 
                                    && zipArchive.Entries[0].Name.EndsWith(".eml", StringComparison.OrdinalIgnoreCase))
                                {
                                    var zipArchiveEntry = zipArchive.Entries[0];
                                    // The returned array has the first entry's uncompressed
                                    // Length; any further entries in the archive are ignored.
                                    var buffer = new byte[zipArchiveEntry.Length];
                                    using (var eml = zipArchiveEntry.Open())
                                    {
                                        StreamUtils.CopyStreamToFixedSizeByteArray(eml, ref buffer);
                                        // Returning inside the using blocks still disposes the
                                        // entry stream, the archive and the memory stream.
                                        return buffer;
                                    }
                                }
                                else
                                {
                                    throw new StubRehydrationException("No valid ZIP archive with EML found!");
                                }
                            }
                        }
                    }
                    else if ("Inline".Equals(reconResponse.DataType))
                    {
                        // chars from base64 string to byte[]
                        return Convert.FromBase64String(reconResponse.Data);
                    }
                }

                // Reached for a non-200 status, and for a 200 whose DataType is neither "File" nor
                // "Inline".
                throw newStubRehydrationException(response);
            });

            // The lambda is run by RetryExecuterBase under the name "GetStubMime()", configured
            // with the caller's retry value; the byte array it yields is returned.
            return new RetryExecuterBase(new RetryExecuterManualConfiguration(retry, 250, 10000)).Execute<byte[]>(executeRequest, "GetStubMime()", null, false);
        }

        /// <summary>
        /// Builds the error for a failed reply. With a status other than 0, the body is read as an
        /// ErrorResponse: a 404 whose ExceptionMessage is "Archive not found" gives "NotFound -
        /// Archive not found". A JSON body without ExceptionMessage yields only the status, for
        /// example "OK - " for an unknown DataType. An empty body deserializes to null, and a
        /// non-JSON body fails to parse; either throws here, which is caught. The message then
        /// falls back to ResponseStatus and ErrorMessage, for example "TimedOut - …".
        /// </summary>
        private static Exception newStubRehydrationException(IRestResponse response)
        {
            if (response.StatusCode != 0)
            {
                try
                {
                    var errorResponse = JsonConvert.DeserializeObject<Models.ErrorResponse>(response.Content);
                    return new StubRehydrationException($@"{response.StatusCode} - {errorResponse.ExceptionMessage}");
                }
                catch (Exception)
                {
                    // response content is no error object, use the transport error instead
                }
            }

            return new StubRehydrationException($@"{response.ResponseStatus} - {response.ErrorMessage}");
        }

        /// <summary>
        /// Mirrors the EV connector service response json object.
        /// </summary>
        public class Models
        {
            /// <summary>
            /// Error body shape read by newStubRehydrationException, which uses only
            /// ExceptionMessage; InnerException nests the same shape.
            /// </summary>
            public class ErrorResponse
            {
                private string _message;

                public string Message
                {
                    get { return _message; }
                    set { _message = value; }
                }

                private string _exceptionMessage;

                public string ExceptionMessage
                {
                    get { return _exceptionMessage; }
                    set { _exceptionMessage = value; }
                }

                private string _exceptionType;

                public string ExceptionType
                {
                    get { return _exceptionType; }
                    set { _exceptionType = value; }
                }

                private string _stackTrace;

                public string StackTrace
                {
                    get { return _stackTrace; }
                    set { _stackTrace = value; }
                }

                private ErrorResponse _innerException;

                public ErrorResponse InnerException
                {
                    get { return _innerException; }
                    set { _innerException = value; }
                }
            }

            /// <summary>
            /// Recon request
            /// </summary>
            public class ReconRequest
            {
                private string _exArchiveSignature;

                public string ExArchiveSignature
                {
                    get { return _exArchiveSignature; }
                    set { _exArchiveSignature = value; }
                }

                private string _archiveId;

                public string ArchiveId
                {
                    get { return _archiveId; }
                    set { _archiveId = value; }
                }

                private string _apiKey;

                public string ApiKey
                {
                    get { return _apiKey; }
                    set { _apiKey = value; }
                }

                private bool _zipResult;

                public bool ZipResult
                {
                    get { return _zipResult; }
                    set { _zipResult = value; }
                }

                private bool _getLog;

                public bool GetLog
                {
                    get { return _getLog; }
                    set { _getLog = value; }
                }
            }

            /// <summary>
            /// Recon response
            /// </summary>
            public class ReconResponse
            {
                /// <summary>
                /// Data holds base64 text whose form DataType selects. Errors is consulted only
                /// when Data is null, and then only its first element.
                /// </summary>
                private string _exArchiveSignature;

                public string ExArchiveSignature
                {
                    get { return _exArchiveSignature; }
                    set { _exArchiveSignature = value; }
                }

                private string _archiveId;

                public string ArchiveId
                {
                    get { return _archiveId; }
                    set { _archiveId = value; }
                }

                private string _log;

                public string Log
                {
                    get { return _log; }
                    set { _log = value; }
                }

                private string _dataType;

                public string DataType
                {
                    get { return _dataType; }
                    set { _dataType = value; }
                }

                private string _data;

                public string Data
                {
                    get { return _data; }
                    set { _data = value; }
                }

                private ReconResponseError[] _errors;

                public ReconResponseError[] Errors
                {
                    get { return _errors; }
                    set { _errors = value; }
                }
            }

            /// <summary>
            /// Recon response error
            /// </summary>
            public class ReconResponseError
            {
                private string _type;

                public string Type
                {
                    get { return _type; }
                    set { _type = value; }
                }

                private string _description;

                public string Description
                {
                    get { return _description; }
                    set { _description = value; }
                }

            }

            /// <summary>
            /// Status response
            /// </summary>
            public class StatusResponse
            {
                private string _connector;

                public string Connector
                {
                    get { return _connector; }
                    set { _connector = value; }
                }

                private string _licenseStatus;

                public string LicenseStatus
                {
                    get { return _licenseStatus; }
                    set { _licenseStatus = value; }
                }
            }
        }
    }
}

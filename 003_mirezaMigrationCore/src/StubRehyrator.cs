/*
 * Talks over HTTP to a stub rehydration service through RestSharp. GetEvStatus probes the status
 * resource and throws on any non-OK reply. GetStubMimeBytes posts a JSON recon request for one
 * archive item inside a retry executer and turns the reply into raw message bytes, either
 * unpacking the first entry of a zipped payload or base64-decoding an octet-stream payload. Every
 * failure path raises an exception, with HandleStubRehydratorError building a message from the
 * service's JSON error body when one can be read. The nested Models classes are the JSON request
 * and response shapes.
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
        private static readonly Logger LoggerShared = LogManager.GetLogger("SHARED");

        public class Models
        {
            public class StatusResponse
            {
                public string Connector { get; set; }
                public string LicenseStatus { get; set; }
            }

            public class ErrorResponse
            {
                public string Message { get; set; }
                public string ExceptionMessage { get; set; }
                public string ExceptionType { get; set; }
                public string StackTrace { get; set; }
                /// <summary>
                /// Error bodies can nest, each level carrying its own exception details.
                /// </summary>
                public ErrorResponse InnerException { get; set; }
            }

            public class ReconRequest
            {
                public string ExArchiveSignature { get; set; }
                public string ArchiveId { get; set; }
                public string ApiKey { get; set; }
                /// <summary>
                /// Sent as true by GetStubMimeBytes, which then expects a zip payload.
                /// </summary>
                public bool ZipResult { get; set; }
                public bool GetLog { get; set; }
            }

            public class ReconResponse
            {
                public string ExArchiveSignature { get; set; }
                public string ArchiveId { get; set; }

                public string Log { get; set; }

                public string DataType { get; set; }
                public string Data { get; set; }

                public ReconResponseError[] Errors { get; set; }
            }

            public class ReconResponseError
            {
                public string Type { get; set; }
                public string Description { get; set; }
            }
        }

        public static void GetEvStatus(string url)
        {
            var client = new RestClient(url);
            client.UserAgent = $"BatchTools/{VersionHelper.GetAppVersionString()}";
            var req = new RestRequest("status", Method.GET);
            var response = client.Execute(req);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw HandleStubRehydratorError(response);
            }
        }

        public static byte[] GetStubMimeBytes(string url, string apiKey, int timeout,
            int retry, string savesetId,
            string archiveId)
        {
            {
                var config = new RetryExecuterManualConfiguration(retry, 250, 10000);
                var executer = new RetryExecuterBase(config);
                // A new client and request are built inside the lambda, so each retry attempt
                // starts from a fresh request.
                var bytes = executer.Execute(() =>
                {
                    var client = new RestClient(url);
                    client.UserAgent = $"BatchTools/{VersionHelper.GetAppVersionString()}";
                    var req = new RestRequest("recon", Method.POST);
                    var request = new Models.ReconRequest()
                    {
                        ApiKey = apiKey,
                        ArchiveId = archiveId,
                        ExArchiveSignature = savesetId,
                        ZipResult = true,
                        GetLog = false
                    };
                    var data = JsonConvert.SerializeObject(request);
                    req.AddParameter("application/json", data, ParameterType.RequestBody);
                    req.Timeout = timeout;
                    req.ReadWriteTimeout = timeout;

                    // The key is masked only after the body was serialized, so the sent request
                    // keeps the real key while the debug log shows the mask.
                    request.ApiKey = "***";
                    LoggerShared.Debug(">> Making Request. BaseUrl: {0} | Resource {1} | Data: {2}",
                        url,
                        "recon",
                        JsonConvert.SerializeObject(request)
                    );

                    var response = client.Execute<Models.ReconResponse>(req);

                    // A missing response or a body that did not deserialize is raised as
                    // non-retryable.
                    if (response == null || response.Data == null)
                    {
                        throw new NonRetryableException(String.Format("BaseUrl: {0} | Resource {1}: Failed to Rehydrate",
                            url, "recon"));
                    }

                    LoggerShared.Debug("Response: BaseUrl: {0} | Resource {1} | Status Code {2}", url,
                        "recon", response.StatusCode);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var reconResponse = response.Data;
                        // An OK status with no data is still a failure; the first error's type and
                        // description are reported when the service sent any.
                        if (reconResponse.Data == null)
                        {
                            var errors = reconResponse.Errors;
                            if (errors != null && errors.Length > 0 && errors[0] != null)
                            {
                                throw new StubRehydrationException(String.Format("{0} {1}", errors[0].Type,
                                    errors[0].Description));
                            }

                            throw new StubRehydrationException("Stub Connector Returned null or empty data");
                        }

                        LoggerShared.Debug("DataType: " + reconResponse.DataType);

                        if ("application/zip".Equals(reconResponse.DataType))
                        {
                            using (var s = new MemoryStream(Convert.FromBase64String(reconResponse.Data)))
                            {
                                using (var zipArchive = new ZipArchive(s))
                                {
                                    // Requires at least one entry, with the first named *.eml.
                                    // Only that first entry's bytes are returned.
                                    if (zipArchive.Entries != null && zipArchive.Entries.Count > 0 &&
                                        zipArchive.Entries[0].Name.EndsWith(".eml", StringComparison.OrdinalIgnoreCase)
                                    )
                                    {
                                        var first = zipArchive.Entries[0];
                                        // The buffer is sized from the entry's uncompressed length
                                        // and then filled from the entry stream.
                                        var mem = new byte[first.Length];
                                        using (var entryStream = first.Open())
                                        {
                                            StreamUtils.CopyStreamToFixedSizeByteArray(entryStream, ref mem);
                                            return mem;
                                        }
                                    }

                                    throw new StubRehydrationException("Response did not contain zip");
                                }
                            }
                        }
                        else if ("application/octet-stream".Equals(reconResponse.DataType))
                        {
                            return Convert.FromBase64String(reconResponse.Data);
                        }
                    }

                    // Reached for any non-OK status and for an OK reply whose DataType is neither
                    // zip nor octet-stream.
                    throw HandleStubRehydratorError(response);
                }, $"BaseUrl: {url} | Resource {"recon"}");

                return bytes;
            }
        }

        private static Exception HandleStubRehydratorError(IRestResponse response)
        {
            // A status code of 0 means no HTTP status was received, so there is no error body to
            // parse.
            if (response.StatusCode != 0)
            {
                try
                {
                    // If the body is not valid JSON, or deserializes to null so the property
                    // access throws, the exception is swallowed and the transport-level message
                    // below is used.
                    var r = JsonConvert.DeserializeObject<Models.ErrorResponse>(response.Content);
                    return new StubRehydrationException(string.Format("Status {0}. Message: {1}",
                        response.StatusCode, r.ExceptionMessage));
                }
                catch (Exception)
                {
                }
            }

            // Falls back to RestSharp's response status and error message.
            return new StubRehydrationException(String.Format("Status {0}. Message: {1}", response.ResponseStatus,
                response.ErrorMessage));
        }
    }
}

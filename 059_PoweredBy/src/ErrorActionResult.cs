/*
 * Builds Web API error responses that carry a status code, a reason phrase and the originating
 * request. The two static factories fix the status code to 401 or 503, and the private constructor
 * stores the three values. ExecuteAsync turns them into an HttpResponseMessage synchronously and
 * wraps it in a completed task.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

/// <summary>
/// Represents an error response with a status code and a reason phrase
/// </summary>
internal sealed class ErrorActionResult : IHttpActionResult
{
    private HttpStatusCode _statusCode;
    private string _reason;
    private HttpRequestMessage _request;

    private ErrorActionResult(HttpStatusCode statusCode, string reason, HttpRequestMessage request)
    {
        _statusCode = statusCode;
        _reason = reason;
        _request = request;
    }

    public HttpStatusCode GetStatusCode()
    {
        return _statusCode;
    }

    public string GetReason()
    {
        return _reason;
    }

    public HttpRequestMessage GetRequest()
    {
        return _request;
    }

    public static ErrorActionResult Unauthorized(string reason, HttpRequestMessage request)
    {
        return new ErrorActionResult(HttpStatusCode.Unauthorized, reason, request);
    }

    public static ErrorActionResult ServiceUnavailable(string reason, HttpRequestMessage request)
    {
        return new ErrorActionResult(HttpStatusCode.ServiceUnavailable, reason, request);
    }

    /// <summary>
    /// The cancellation token is ignored because the response is built in memory and returned as an
    /// already completed task.
    /// </summary>
    public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(CreateResponse());
    }

    private HttpResponseMessage CreateResponse()
    {
        // Setting RequestMessage ties the response to the request it answers, and the reason
        // phrase is passed through as given.
        return new HttpResponseMessage(GetStatusCode())
        {
            RequestMessage = GetRequest(),
            ReasonPhrase = GetReason()
        };
    }
}

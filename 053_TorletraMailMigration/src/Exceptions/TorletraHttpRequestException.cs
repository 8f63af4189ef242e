/*
 * HttpRequestException subtype with extra settable fields for a failed request: status code,
 * reason phrase, response body text and the retry count reached. Callers set these fields after
 * construction.
 */
using System.Net;
using System.Net.Http;

namespace Torletra.MailMigration.Exceptions
{
    public class TorletraHttpRequestException : HttpRequestException
    {
	    public TorletraHttpRequestException()
	    {
	    }

	    public TorletraHttpRequestException(string message) : base(message)
	    {
	    }

	    public HttpStatusCode StatusCode { get; set; }

	    public int CurrentRetryCount { get; set; }

	    public string ResponseContentString { get; set; }

	    public string ReasonPhrase { get; set; }
    }
}

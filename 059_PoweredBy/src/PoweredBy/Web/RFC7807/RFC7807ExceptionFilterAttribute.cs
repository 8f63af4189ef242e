/*
 * Web API exception filter that turns every action exception into an RFC 7807 problem response.
 * Exceptions that are not RFC7807Exception are wrapped as 500s, with the request URI as the
 * instance. The type URI then points to a help page for the action, or to a fixed RFC link when no
 * base URL was given. The response is written as application/problem+json.
 */
namespace PoweredBy.Web.RFC7807
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Web.Http.Filters;

    public class RFC7807ExceptionFilterAttribute : ExceptionFilterAttribute
    {
        private string _baseUrl;
        private string _contentType = "application/problem+json";
        private string _pathPrefix = "Help/Api";
        /// <summary>
        /// Fallback type URI, used when the filter is built with a null or empty base URL.
        /// </summary>
        private Uri _notImplemented = new Uri("https://tools.ietf.org/html/rfc7231#section-6.6.2");

        public RFC7807ExceptionFilterAttribute(string baseUrl)
        {
            _baseUrl = baseUrl;
        }

        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            var ex = actionExecutedContext.Exception as RFC7807Exception;
            if (ex == null)
            {
                // Wraps the original exception so that any failure produces problem details, with
                // status 500 and its message as detail.
                ex = new RFC7807Exception(actionExecutedContext.Exception, actionExecutedContext.Request.RequestUri);
            }

            // This replaces any type URI the thrower set, whenever problem details exist.
            ex.SetTypeUri(GetFullUrl(actionExecutedContext));

            actionExecutedContext.Response = CreateResponse(actionExecutedContext.Request, ex);
        }

        private HttpResponseMessage CreateResponse(HttpRequestMessage request, RFC7807Exception ex)
        {
            MediaTypeFormatter formatter = request.GetConfiguration().Formatters.JsonFormatter;

            // The HTTP status comes from ProblemDetails.Status and is cast to HttpStatusCode; the
            // body uses the configured JSON formatter with the problem content type.
            return request.CreateResponse((HttpStatusCode)ex.ProblemDetails.Status, ex.ProblemDetails, formatter, _contentType);
        }

        private Uri GetFullUrl(HttpActionExecutedContext context)
        {
            Uri url = _notImplemented;

            if (!string.IsNullOrEmpty(_baseUrl))
            {
                var uri = context.Request.RequestUri;
                UriBuilder uriBuilder = new UriBuilder(uri.Scheme, uri.Host, uri.Port);
                url = new Uri(uriBuilder.Uri, _pathPrefix + _baseUrl + context?.ActionContext?.ActionDescriptor?.ActionName);
            }

            return url;
        }
    }
}

/*
 * Exception carrying RFC 7807 problem details. Depending on the constructor, it builds them from a
 * status, wraps another exception as a 500 with that exception's message as detail, or takes
 * ready-made details. The standard message and serialization constructors leave ProblemDetails
 * null. Message prefers Detail, then Title, then the base message.
 */
namespace PoweredBy.Web.RFC7807
{
    using System;
    using System.Net;
    using System.Runtime.Serialization;

    [Serializable]
    public class RFC7807Exception : Exception
    {
        public RFC7807Exception(HttpStatusCode status, Uri instanceUri = null, string detail = null)
        {
            ProblemDetails = new RFC7807ProblemDetails(status, instanceUri)
            {
                Detail = detail
            };
        }

        public RFC7807Exception(RFC7807ProblemDetails problemDetails)
        {
            ProblemDetails = problemDetails;
        }

        /// <summary>
        /// Only the wrapped exception's message is copied into Detail; it is not passed on as
        /// InnerException.
        /// </summary>
        public RFC7807Exception(Exception ex, Uri instanceUri)
        {
            ProblemDetails = new RFC7807ProblemDetails(HttpStatusCode.InternalServerError)
            {
                Detail = ex.Message,
                Instance = instanceUri
            };
        }

        public RFC7807Exception()
        {
        }

        public RFC7807Exception(string message) : base(message)
        {
        }

        public RFC7807Exception(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected RFC7807Exception(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Does nothing when there are no problem details or no URI, so it is safe after the
        /// standard constructors.
        /// </summary>
        public void SetTypeUri(Uri typeUri)
        {
            if (ProblemDetails != null && typeUri != null)
            {
                ProblemDetails.Type = typeUri;
            }
        }

        /// <summary>
        /// Example: with Detail null and Title "Not Found", Message returns "Not Found".
        /// </summary>
        public override string Message => ProblemDetails?.Detail ?? ProblemDetails?.Title ?? base.Message;

        public RFC7807ProblemDetails ProblemDetails { get; set; }
    }
}

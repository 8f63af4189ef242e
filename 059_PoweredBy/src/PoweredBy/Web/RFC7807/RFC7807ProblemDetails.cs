using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace PoweredBy.Web.RFC7807
{
    /// <summary>
    /// Error body following the RFC 7807 field names; Extentions and Errors are extra members
    /// serialized alongside the standard ones.
    /// </summary>
    public class RFC7807ProblemDetails
    {
        public RFC7807ProblemDetails()
        {
            Type = new Uri("about:blank");  // RFC 7807 default type ("about-blank" is no URI and threw)
        }

        /// <summary>
        /// Status is stored as its numeric value, so HttpStatusCode.NotFound becomes 404 in the
        /// JSON.
        /// </summary>
        public RFC7807ProblemDetails(HttpStatusCode status, Uri type = null, string title = null) : this()
        {
            Status = (int)status;

            //check if type is set
            if (type != null)
            {
                Type = type;
            }

            //check if title is set
            if (string.IsNullOrEmpty(title))
            {
                title = status.ToString();  // the status name (a date format is no enum format and threw)
            }

            //set title
            Title = title;
        }

        #region Public Properties

        [JsonProperty("type")]
        public Uri Type { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("detail")]
        public string Detail { get; set; }

        [JsonProperty("instance")]
        public Uri Instance { get; set; }

        [JsonProperty("extentions")]
        public Dictionary<string, object> Extentions { get; set; }

        [JsonProperty("errors")]
        public IList<ErrorDetail> Errors { get; set; }

        #endregion
    }
}

/*
 * Carries one audit record for JSON output; the customer, email, message and user agent text pass
 * through SanitizeJsonConvertor when serialized.
 */
using System;
using Newtonsoft.Json;
using PoweredBy.Domain.Json;

namespace PoweredBy.Web.Models.Admin
{
    public class AuditModel
    {
        public int AuditId { get; set; }

        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string Customer { get; set; }

        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string UserEmail { get; set; }

        /// <summary>
        /// Kept out of the JSON; DateFormatted is the date field serialized with the record.
        /// </summary>
        [JsonIgnore]
        public DateTime Date { get; set; }

        public DateTime DateFormatted { get; set; }

        public string AuditType { get; set; }

        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string Message { get; set; }

        public string IpAddress { get; set; }

        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string UserAgent { get; set; }
    }
}

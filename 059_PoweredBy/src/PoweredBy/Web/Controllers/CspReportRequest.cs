using Newtonsoft.Json;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Body of a browser's content-security-policy violation report (the W3C "csp-report" JSON),
    /// as ContentSecurityPolicyReportController reads it.
    /// </summary>
    public class CspReportRequest
    {
        [JsonProperty("csp-report")]
        public CspReport CspReport { get; set; }
    }

    public class CspReport
    {
        [JsonProperty("document-uri")]
        public string DocumentUri { get; set; }

        [JsonProperty("referrer")]
        public string Referrer { get; set; }

        [JsonProperty("blocked-uri")]
        public string BlockedUri { get; set; }

        [JsonProperty("violated-directive")]
        public string ViolatedDirective { get; set; }

        [JsonProperty("effective-directive")]
        public string EffectiveDirective { get; set; }

        [JsonProperty("original-policy")]
        public string OriginalPolicy { get; set; }
    }
}

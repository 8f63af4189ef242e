/*
 * Shapes the common table response; the JsonProperty attributes write these fields under the
 * sEcho, iTotalRecords and iTotalDisplayRecords keys.
 */
using Newtonsoft.Json;

namespace PoweredBy.Web.Models.Common
{
    public class BaseDataTableResponse
    {
        [JsonProperty("sEcho")]
        public int Echo { get; set; }

        [JsonProperty("iTotalRecords")]
        public int TotalRecords { get; set; }

        [JsonProperty("iTotalDisplayRecords")]
        public int TotalDisplayRecords { get; set; }
    }
}

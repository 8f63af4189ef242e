/*
 * Holds one Dropbox permission entry read from JSON: whether it is allowed, plus the action and
 * the reason, each as a .tag-wrapped Tag.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Dropbox.Models.V2
{
    public class Permission
    {
        private bool _allow;
        private Tag _action;
        private Tag _reason;

        public Permission()
        {

        }

        [JsonProperty("allow")]
        public bool Allow { get => _allow; set => _allow = value; }

        [JsonProperty("action")]
        public Tag Action { get => _action; set => _action = value; }

        [JsonProperty("reason")]
        public Tag Reason { get => _reason; set => _reason = value; }
    }

}

/*
 * System.Text.Json shapes for an audit log response, whose value array holds entries that give the
 * display name of the app that started them.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace mireza.Migration.SharePoint.Common.Models
{
    public class AuditLog
    {
        [JsonPropertyName("value")]
        public IList<Value> Values { get; set; }

        /// <summary>
        /// Serializes back to JSON without null properties, so an entry with no initiatedBy prints
        /// as an empty object.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializer.Serialize(this, new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
        }

        public class Value
        {
            [JsonPropertyName("initiatedBy")]
            public InitiatedBy InitiatedBy { get; set; }
        }

        public class InitiatedBy
        {
            [JsonPropertyName("app")]
            public App App { get; set; }
        }

        public class App
        {
            [JsonPropertyName("displayName")]
            public string DisplayName { get; set; }
        }
    }
}

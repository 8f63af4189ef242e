/*
 * Test result states, written to JSON by name rather than by number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace mireza.Common {
  [JsonConverter(typeof(StringEnumConverter))]
  public enum TestStatus {
    Info,
    Success,
    Warning,
    Failed,
    Progress,
    Stopped
  }
}

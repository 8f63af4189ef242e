/*
 * Names six states that Newtonsoft.Json writes and reads by name rather than number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace mireza.Common
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TestStatus
    {
        Info = 0,
        Success = 10,
        Warning = 20,
        Failed = 30,
        Progress = 40,
        Stopped = 50
    }
}

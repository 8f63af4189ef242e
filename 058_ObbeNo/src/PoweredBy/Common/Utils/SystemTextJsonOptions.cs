using System.Text.Json;

namespace PoweredBy.Common.Utils
{
    /// <summary>
    /// Shared System.Text.Json settings.
    /// </summary>
    public static class SystemTextJsonOptions
    {
        /// <summary>
        /// camelCase property names, read without regard to case.
        /// </summary>
        public static JsonSerializerOptions CamelCase { get; } = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true
        };
    }
}

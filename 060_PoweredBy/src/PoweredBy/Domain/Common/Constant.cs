/*
 * Shared string constants: a session key for the culture, a cache key format with one placeholder,
 * an exception message and an "Unknown" label.
 */
using mireza.Common.Database;

namespace PoweredBy.Domain.Common
{
    public class Constant
    {
        public const string CULTURE_KEY_SESSION = "Culture";

        public const string CACHE_IS_ANY_O365_CONFIGURATION_IN_PROJECT = "o365_config_{0}";

        public const string INVALID_OPERATION_EXCEPTION_MESSAGE = "Invalid operation exception has occured";

        public const string UNKNOWN = "Unknown";
    }
}

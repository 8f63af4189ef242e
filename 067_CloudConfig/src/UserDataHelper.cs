using System;
using System.Linq;

namespace CloudConfig
{
    public static class UserDataHelper
    {
        /// <summary>
        /// Text before the first '@': "a@b@c" gives "a"; with no '@' the whole string.
        /// </summary>
        public static string ParseEmail(this string email) => email.Split('@').ElementAtOrDefault(0);

        public static Guid ParseGuid(this string s)
        {
            try
            {
                return new Guid(s);
            }
            catch
            {
                // Null or malformed input gives Guid.Empty.
                return Guid.Empty;
            }
        }
    }
}

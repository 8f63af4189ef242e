using mireza.Common;
using System;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Lowercases the result. A user that is already a valid address keeps its own domain and
    /// ignores the given domain.
    /// </summary>
    public class EmailAddressUtil
    {
        public static string GetEmail(string user, string domain)
        {
            if (StringUtil.IsValidEmail(user))
            {
                return user.ToLowerInvariant();
            }
            else
            {
                return (user + "@" + domain).ToLowerInvariant();
            }
        }
    }
}

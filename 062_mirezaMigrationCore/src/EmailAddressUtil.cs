using mireza.Common;

namespace mireza.Migration.Core
{
    public static class EmailAddressUtil
    {
        public static string GetEmail(string user, string domain)
        {
            if (StringUtil.IsValidEmail(user))
            {
                return user.ToLowerInvariant();
            }

            return $"{user}@{domain}".ToLowerInvariant();
        }
    }
}

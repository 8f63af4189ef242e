using System.Web;
using PoweredBy.Common.User;

namespace PoweredBy.Web.Helpers {
  public class CookiesHelper
    {
        public static void TruncateCookiesUserInfo(UserInfo userInfo)
        {
            // Names longer than 100 characters keep only their first 100, so the cookie stays well
            // under its size limit; a null UserName throws here.
            if (userInfo.UserName.Length > 100)
            {
              userInfo.UserName = userInfo.UserName.Substring(0, 100); // since HttpCookie max length is 4096, truncate it also
            }
        }
    }
}

/*
 * Holds one user's share entry: an email, a numeric security mask and a CalendarPermissionLevel.
 * ToString writes it as "email:mask:level" and FromString reads that form back. Malformed input
 * yields null instead of an exception, and an unparseable level is ignored.
 */
using System;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class SharedUser
    {
        /// <summary>
        /// The defaults apply when a value is not given: the mask starts as
        /// InternalCalendar.RIGHTS_READ and the level starts as None.
        /// </summary>
        string emailAddress; int securityMask = mireza.Common.InternalCalendar.RIGHTS_READ; CalendarPermissionLevel permissionLevel = CalendarPermissionLevel.None;

        public SharedUser()
        {

        }

        public string EmailAddress { get => emailAddress; set => emailAddress = value; }
        public int SecurityMask { get => securityMask; set => securityMask = value; }
        public CalendarPermissionLevel PermissionLevel { get => permissionLevel; set => permissionLevel = value; }

        /// <summary>
        /// Any parse failure is swallowed, so the previous PermissionLevel is kept as it was.
        /// </summary>
        public void TrySetPermissionLevel(string strPerm)
        {
            try
            {
                this.PermissionLevel = mireza.Common.Enum<CalendarPermissionLevel>.Parse(strPerm);
            }
            catch { }
        }

        public static SharedUser FromString(string userStr)
        {
            if (!string.IsNullOrEmpty(userStr))
            {
                SharedUser user = new SharedUser();
                string[] tokens = userStr.Split(new char[] { ':' });
                if (tokens.Length > 1 && mireza.Common.StringUtil.IsValidEmail(tokens[0]))
                {
                    user.EmailAddress = tokens[0];
                    int mask;
                    if (int.TryParse(tokens[1], out mask))
                    {
                        user.SecurityMask = mask;
                        if (tokens.Length > 2)
                        {
                            try
                            {
                                // A bad level token leaves PermissionLevel at None, and the user
                                // is still returned.
                                user.PermissionLevel = mireza.Common.Enum<CalendarPermissionLevel>.Parse(tokens[2]);
                            }
                            catch { }
                        }
                        return user;
                    }
                }
            }
            return null;
        }

        public override string ToString()
        {
            // Produces the same colon-separated form that FromString splits on.
            return string.Format("{0}:{1}:{2}", 
                this.EmailAddress, this.SecurityMask, this.PermissionLevel);
        }

    }
}

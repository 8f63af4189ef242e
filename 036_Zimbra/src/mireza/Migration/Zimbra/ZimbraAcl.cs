/*
 * Holds one ACL entry as a user ID and a permission bit mask, and converts a Zimbra rights string
 * into that mask.
 */
using System;

using mireza.Migration.Core;


namespace mireza.Migration.Zimbra
{
    public class ZimbraAcl
    {
        string userId;
        int permission;

        public ZimbraAcl()
        {
        }

        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        public int Permission
        {
            get { return permission; }
            set { permission = value; }
        }

        /// <summary>
        /// Each letter is tested anywhere in the string, so order and repeats do not matter, e.g.
        /// rw gives RIGHTS_READ | RIGHTS_EDIT; letters not listed add nothing, an empty string
        /// gives 0, and a null string throws.
        /// </summary>
        public static int GetPermissions(string permission)
        {
            var pFlag = 0;

            if (permission.Contains("r")) { pFlag |= InternalCalendar.RIGHTS_READ; }
            if (permission.Contains("w")) { pFlag |= InternalCalendar.RIGHTS_EDIT; }
            if (permission.Contains("i")) { pFlag |= InternalCalendar.RIGHTS_ADD; }
            if (permission.Contains("d")) { pFlag |= InternalCalendar.RIGHTS_DELETE; }
            if (permission.Contains("a")) { pFlag |= InternalCalendar.RIGHTS_ALL; }
            if (permission.Contains("r")) { pFlag |= InternalCalendar.RIGHTS_READ; }

            if (permission.Contains("f")) { pFlag |= InternalCalendar.RIGHTS_FREE_BUSY; }
            if (permission.Contains("c")) { pFlag |= InternalCalendar.RIGHTS_ADD_FOLDER; }

            return pFlag;
        }
    }
}

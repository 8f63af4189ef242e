/*
 * Holds a user id with a permission bitmask, and converts a string of Zimbra rights letters into
 * that mask.
 */
using System;
using System.Linq;

namespace mireza.Migration.Zimbra
{
    public class ZimbraAcl
    {
        private String uid;
        private int permission;

        public ZimbraAcl() { }

        public string UserId { get => uid; set => uid = value; }
        public int Permission { get => permission; set => permission = value; }

        /// <summary>
        /// Each letter found anywhere in the string adds its flag, so order and repeats do not
        /// matter, unknown letters are ignored and an empty string gives 0. For example, "rw"
        /// yields RIGHTS_READ | RIGHTS_EDIT, and "g" adds the same read flag as "r". A null string
        /// throws.
        /// </summary>
        public static int GetPermissions(string permission)
        {
            var r = 0;
            if (permission.Contains("r"))
                r |= Core.InternalCalendar.RIGHTS_READ;
            if (permission.Contains("w"))
                r |= Core.InternalCalendar.RIGHTS_EDIT;
            if (permission.Contains("i"))
                r |= Core.InternalCalendar.RIGHTS_ADD;
            if (permission.Contains("d"))
                r |= Core.InternalCalendar.RIGHTS_DELETE;
            if (permission.Contains("a"))
                r |= Core.InternalCalendar.RIGHTS_ALL;
            if (permission.Contains("g"))
                r |= Core.InternalCalendar.RIGHTS_READ;
            if (permission.Contains("f"))
                r |= Core.InternalCalendar.RIGHTS_FREE_BUSY;
            if (permission.Contains("p"))
                r |= Core.InternalCalendar.RIGHTS_ADD_FOLDER;
            return r;
        }
    }
}

/*
 * XML-serializable share entry, with XML type name sharedUser, that records an email address, an
 * integer rights mask and a CalendarPermissionLevel. ToString writes the entry as
 * email:mask:level, and FromString reads that form back, returning null for input it cannot use. A
 * new instance starts with InternalCalendar.RIGHTS_READ as its mask and
 * CalendarPermissionLevel.None as its level.
 */
using System.Xml.Serialization;
using System;
using mireza.Common;

namespace mireza.Migration.Core
{
    [Serializable()]
    [XmlType(TypeName = "sharedUser")]
    public class SharedUser
    {
        private int _mask = InternalCalendar.RIGHTS_READ;
        private string _emailAddress;
        private CalendarPermissionLevel _permissionLevel = CalendarPermissionLevel.None;

        public string EmailAddress
        {
            get { return _emailAddress; }
            set { _emailAddress = value; }
        }
        public int SecurityMask
        {
            get { return _mask; }
            set { _mask = value; }
        }

        public CalendarPermissionLevel PermissionLevel
        {
            get { return _permissionLevel; }
            set { _permissionLevel = value; }
        }

        /// <summary>
        /// Parse failures are swallowed, so PermissionLevel keeps whatever value it had before.
        /// </summary>
        public void TrySetPermissionLevel(string strPerm)
        {
            try
            {
                PermissionLevel = Common.Enum<CalendarPermissionLevel>.Parse(strPerm);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Splits on ':' and returns null unless there are at least two parts, the first passes
        /// StringUtil.IsValidEmail and the second is an integer. A third part sets the level only
        /// if it parses, and any later parts are ignored. For example, an input of the form
        /// &lt;email&gt;:5 yields mask 5 and level None.
        /// </summary>
        public static SharedUser FromString(string userStr)
        {
            if (!string.IsNullOrEmpty(userStr))
            {
                var shareUser = new SharedUser();
                var userParts = userStr.Split(new char[] { ':' });
                if (userParts.Length > 1 && StringUtil.IsValidEmail(userParts[0]))
                {
                    shareUser.EmailAddress = userParts[0];
                    int mask;
                    if (int.TryParse(userParts[1], out mask))
                    {
                        shareUser.SecurityMask = mask;
                        if (userParts.Length > 2)
                        {
                            try
                            {
                                shareUser.PermissionLevel = Common.Enum<CalendarPermissionLevel>.Parse(userParts[2]);
                            }
                            catch
                            {

                            }
                        }
                        return shareUser;
                    }
                }
            }
            return null;
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}", EmailAddress, SecurityMask, PermissionLevel);
        }
    }
}

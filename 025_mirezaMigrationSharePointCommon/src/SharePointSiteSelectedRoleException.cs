/*
 * Exception type for failures concerning a SharePoint site-selected role, with the usual message,
 * inner-exception and serialization constructors so it can carry a cause.
 */
using System;
using System.Runtime.Serialization;

namespace mireza.Migration.SharePoint.Common
{
    [Serializable]
    public class SharePointSiteSelectedRoleException : Exception
    {
        public SharePointSiteSelectedRoleException()
        {
        }

        public SharePointSiteSelectedRoleException(string message) : base(message)
        {
        }

        public SharePointSiteSelectedRoleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Used when the exception is rebuilt from serialized data.
        /// </summary>
        protected SharePointSiteSelectedRoleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

using System;
using System.Collections.Generic;

namespace mireza.Migration.Core  // the newer callers (029, 025) find it with Core's other O365 group classes
{
    public class GroupCleanup
    {
        public string ActiveDirectoryUserId { get; set; }
        public Guid GroupId { get; set; }
        /// <summary>
        /// Null until assigned; nothing here creates the list.
        /// </summary>
        public List<string> PermissionsAdded { get; set; }
        public bool IsExport { get; set; }
        public string Email { get; set; }
    }
}

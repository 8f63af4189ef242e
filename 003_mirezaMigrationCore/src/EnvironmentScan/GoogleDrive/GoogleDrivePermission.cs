/*
 * Permission records for Drive items. SimpleDrivePermission is a detailed entry with ids, scope,
 * role, domain and sharing and ownership flags. UniqueDrivePermission reduces an entry to a user,
 * an access level and an external-sharing flag.
 */
using System;

namespace mireza.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class SimpleDrivePermission : PermissionBase
    {
        public String Title { get; set; }


        /// <summary>
        ///     Worksapce permission feld
        /// </summary>
        public String PermissionId { get; set; }

        /// <summary>
        ///     Worksapce permission feld
        /// </summary>
        public String UserId { get; set; }

        public String Scope { get; set; }
        /// <summary>
        /// The access level is typed as DriveAclEnum rather than a string.
        /// </summary>
        public DriveAclEnum Role { get; set; }
        public String Domain { get; set; }

        public bool ExternallyShared { get; set; }

        public bool ExternallyOwned { get; set; }

        public bool IsFile { get; set; }
    }

    public class UniqueDrivePermission
    {
        /// <summary>
        /// The empty constructor leaves UserId null, Level at the enum default and ExternallyShared
        /// false.
        /// </summary>
        public UniqueDrivePermission()
        {
            
        }

        public string UserId { get; set; }
        public DriveAclEnum Level { get; set; }

        public bool ExternallyShared { get; set; }

    }
}

/*
 * Serializable record of one SharePoint permission entry: the member and whether it is a user, the
 * role name, the access rights, and the permission bit mask as text. The JsonProperty attributes
 * fix the JSON names, so renaming a C# property leaves the serialized form unchanged. The debugger
 * display shows the member, role and rights.
 */
using Newtonsoft.Json;

namespace mireza.Migration.ExchangeWS
{
    [System.Diagnostics.DebuggerDisplay("MemberName = {MemberName}, RoleName = {RoleName}, AccessRights = {AccessRights}")]
    public class SharePointPermissionObject
    {
        private string memberName;
        private bool memberIsUser;
        private string roleName;
        private string accessRights;
        /// <summary>
        /// Stored as text rather than as a numeric mask.
        /// </summary>
        private string permissionsBitMask;

        /// <summary>
        /// Json.NET can use this parameterless constructor to create instances when deserializing.
        /// </summary>
        public SharePointPermissionObject()
        {
        }

        [JsonProperty("MemberName")]
        public string MemberName
        {
            get
            {
                return this.memberName;
            }
            set
            {
                this.memberName = value;
            }
        }

        [JsonProperty("MemberIsUser")]
        public bool MemberIsUser
        {
            get
            {
                return this.memberIsUser;
            }
            set
            {
                this.memberIsUser = value;
            }
        }

        [JsonProperty("RoleName")]
        public string RoleName
        {
            get
            {
                return this.roleName;
            }
            set
            {
                this.roleName = value;
            }
        }

        [JsonProperty("AccessRights")]
        public string AccessRights
        {
            get
            {
                return this.accessRights;
            }
            set
            {
                this.accessRights = value;
            }
        }

        [JsonProperty("PermissionsBitMask")]
        public string PermissionsBitMask
        {
            get
            {
                return this.permissionsBitMask;
            }
            set
            {
                this.permissionsBitMask = value;
            }
        }
    }
}

/*
 * Holds one permission entry, made of a member name, whether that member is a user, a role name,
 * access rights and a permission bit mask, serialised to JSON under property names matching its
 * own.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace mireza.Migration.SharePoint
{
    [DebuggerDisplay("MemberName = {MemberName}, RoleName = {RoleName}, AccessRights = {AccessRights}")]
    public class SharePointPermissionObject
    {
        [JsonProperty("MemberName")]
        public string MemberName { get; set; }

        [JsonProperty("MemberIsUser")]
        public bool MemberIsUser { get; set; }

        [JsonProperty("RoleName")]
        public string RoleName { get; set; }

        [JsonProperty("AccessRights")]
        public string AccessRights { get; set; }

        [JsonProperty("PermissionsBitMask")]
        public string PermissionsBitMask { get; set; }
    }
}

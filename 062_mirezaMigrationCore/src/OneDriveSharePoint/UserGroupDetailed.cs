using System.Collections.Generic;

namespace mireza.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// A user or group of the directory or of a site, with the ids and addresses by which
    /// permissions and chat messages are mapped to it. InternalId is the key the caches use.
    /// </summary>
    public class UserGroupDetailed
    {
        public string UniqueId { get; set; }

        public string InternalId { get; set; }

        public string PrincipalId { get; set; }

        public string DisplayName { get; set; }

        public string UserPrincipalName { get; set; }

        public string Email { get; set; }

        public string Login { get; set; }

        public string Scope { get; set; }

        public string Description { get; set; }

        public HashSet<string> ProxyAddresses { get; set; } = new HashSet<string>();
    }
}

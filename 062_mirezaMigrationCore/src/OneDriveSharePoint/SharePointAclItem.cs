using System;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// One permission entry of a SharePoint item: the principal and the role definitions it holds.
    /// Two entries are the same when the login matches (ignoring case) and they hold the same roles.
    /// </summary>
    public class SharePointAclItem : IEquatable<SharePointAclItem>
    {
        public string PrincipalLogin { get; set; }

        public List<RoleDefId> RoleDef { get; set; } = new List<RoleDefId>();

        public string Scope { get; set; }

        public UserGroupDetailed UserGroupDetailed { get; set; }

        public bool Equals(SharePointAclItem other)
        {
            return new Comparer().Equals(this, other);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SharePointAclItem);
        }

        public override int GetHashCode()
        {
            return new Comparer().GetHashCode(this);
        }

        /// <summary>
        /// Compares entries by login and roles, for Except/Contains over ACL lists.
        /// </summary>
        public class Comparer : IEqualityComparer<SharePointAclItem>
        {
            public bool Equals(SharePointAclItem x, SharePointAclItem y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x == null || y == null) return false;
                return string.Equals(x.PrincipalLogin, y.PrincipalLogin, StringComparison.OrdinalIgnoreCase)
                    && new HashSet<RoleDefId>(x.RoleDef ?? new List<RoleDefId>()).SetEquals(y.RoleDef ?? new List<RoleDefId>());
            }

            public int GetHashCode(SharePointAclItem obj)
            {
                return obj?.PrincipalLogin == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.PrincipalLogin);
            }
        }
    }
}

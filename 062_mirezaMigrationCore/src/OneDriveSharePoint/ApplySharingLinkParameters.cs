/*
 * Groups the inputs for applying sharing links to one document: site and user, a REST client, list
 * and item GUIDs, ACL entries and a name-to-id map.
 */
namespace mireza.Migration.Core.OneDriveSharePoint
{
    using System.Collections.Generic;

    using mireza.Migration.Core.OneDriveSharePoint.Interfaces;

    public class ApplySharingLinkParameters
    {
        public string SiteUrl { get; set; }

        public string UserId { get; set; }

        public IOneDriveRest Request { get; set; }

        public string DocumentId { get; set; }

        public List<AclItem> Acls { get; set; }

        public System.Guid ListId { get; set; }

        public System.Guid ListItemId { get; set; }

        /// <summary>
        /// Keys ignore case under the invariant culture, so "Members" and "members" share one slot.
        /// </summary>
        public Dictionary<string, int> SiteUsersGroups
        { get; set; } = new Dictionary<string, int>(System.StringComparer.InvariantCultureIgnoreCase);
    }
}

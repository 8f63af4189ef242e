/*
 * Groups the group, user and invitee membership entries of one shared Dropbox item.
 */
namespace mireza.Migration.Dropbox
{
    using System.Collections.Generic;
    using global::Dropbox.Api.Sharing;

    public class SharedItemAcls
    {
        /// <summary>
        /// All three lists start empty rather than null, so callers can add entries at once.
        /// </summary>
        public SharedItemAcls()
        {
            this.GroupMembershipInfo = new List<GroupMembershipInfo>();
            this.UserGroupMembershipInfo = new List<UserMembershipInfo>();
            this.InviteeMembershipInfo = new List<InviteeMembershipInfo>();
        }

        public List<GroupMembershipInfo> GroupMembershipInfo { get; set; }
        public List<UserMembershipInfo> UserGroupMembershipInfo { get; set; }
        public List<InviteeMembershipInfo> InviteeMembershipInfo { get; set; }
    }
}

/*
 * Gathers the three kinds of sharing membership for one item (groups, users and invitees) into
 * separate lists. IDropboxServiceWriter.ListFolderMembers returns this type.
 */
using Dropbox.Api.Sharing;
using System.Collections.Generic;

namespace mireza.Migration.Dropbox
{
    public class SharedItemAcls
    {
        private List<GroupMembershipInfo> _groupMembershipInfo;
        private List<UserMembershipInfo> _userGroupMembershipInfo;
        private List<InviteeMembershipInfo> _inviteeMembershipInfo;

        /// <summary>
        /// Starts every list empty rather than null, so callers can add or iterate at once; the
        /// setters can still replace them.
        /// </summary>
        public SharedItemAcls()
        {
            GroupMembershipInfo = new List<GroupMembershipInfo>();
            // The global:: prefix keeps the bare name Dropbox from binding to this project's
            // namespace instead of the SDK.
            UserGroupMembershipInfo = new List<global::Dropbox.Api.Sharing.UserMembershipInfo>();
            InviteeMembershipInfo = new List<InviteeMembershipInfo>();
        }

        public List<GroupMembershipInfo> GroupMembershipInfo { get => _groupMembershipInfo; set => _groupMembershipInfo = value; }
        public List<global::Dropbox.Api.Sharing.UserMembershipInfo> UserGroupMembershipInfo { get => _userGroupMembershipInfo; set => _userGroupMembershipInfo = value; }
        public List<InviteeMembershipInfo> InviteeMembershipInfo { get => _inviteeMembershipInfo; set => _inviteeMembershipInfo = value; }
    }

}

/*
 * Holds a group's identity, owner details, membership settings and current-user permission flags
 * as plain properties.
 */
namespace mireza.Migration.Core.OneDriveSharePoint
{
    public class GroupCsom
    {
        public string LoginName { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Typed as the SharePointPrincipalType enum, whereas OneDriveGroupResource.D keeps the
        /// same field as a plain int.
        /// </summary>
        public SharePointPrincipalType PrincipalType { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>Login name of the group's owner (the name is spelled as callers spell it).</summary>
        public string OnwerTitle { get; set; }

        public bool OwnerIsUser { get; set; }

        public bool IsHiddenInUI { get; set; }

        public bool AllowMembersEditMembership { get; set; }

        public bool AllowRequestToJoinLeave { get; set; }

        public bool AutoAcceptRequestToJoinLeave { get; set; }

        public bool CanCurrentUserEditMembership { get; set; }

        public bool CanCurrentUserManageGroup { get; set; }

        public bool CanCurrentUserViewMembership { get; set; }

        public bool OnlyAllowMembersViewMembership { get; set; }

        /// <summary>
        /// A string here, whereas OneDriveGroupResource.D types the same-named field as object.
        /// </summary>
        public string RequestToJoinLeaveEmailSetting { get; set; }
    }
}

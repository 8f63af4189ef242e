// Stand-in for the Dropbox.Api library: sharing types (access levels, members of a shared item,
// the status of a remove-member job).
using Dropbox.Api.Stone;

namespace Dropbox.Api.Sharing
{
    /// <summary>What a member may do with a shared item.</summary>
    public abstract class AccessLevel
    {
        public bool IsOwner => this is Owner;
        public bool IsEditor => this is Editor;
        public bool IsViewer => this is Viewer;
        public bool IsViewerNoComment => this is ViewerNoComment;
        public bool IsOther => this is Other;

        public sealed class Owner : AccessLevel { public static readonly Owner Instance = new Owner(); public override string ToString() => "owner"; }
        public sealed class Editor : AccessLevel { public static readonly Editor Instance = new Editor(); public override string ToString() => "editor"; }
        public sealed class Viewer : AccessLevel { public static readonly Viewer Instance = new Viewer(); public override string ToString() => "viewer"; }
        public sealed class ViewerNoComment : AccessLevel { public static readonly ViewerNoComment Instance = new ViewerNoComment(); public override string ToString() => "viewer_no_comment"; }
        public sealed class Other : AccessLevel { public static readonly Other Instance = new Other(); public override string ToString() => "other"; }
    }

    /// <summary>A member of a shared item and the member's access.</summary>
    public abstract class MembershipInfo
    {
        protected MembershipInfo(AccessLevel accessType, bool isInherited)
        {
            AccessType = accessType;
            IsInherited = isInherited;
        }

        public AccessLevel AccessType { get; }

        public bool IsInherited { get; }
    }

    /// <summary>A team member's access.</summary>
    public sealed class UserMembershipInfo : MembershipInfo
    {
        public UserMembershipInfo(AccessLevel accessType, string accountId, string email, string displayName, bool isInherited = false)
            : base(accessType, isInherited)
        {
            AccountId = accountId;
            Email = email;
            DisplayName = displayName;
        }

        public string AccountId { get; }
        public string Email { get; }
        public string DisplayName { get; }
    }

    /// <summary>A group's access.</summary>
    public sealed class GroupMembershipInfo : MembershipInfo
    {
        public GroupMembershipInfo(AccessLevel accessType, string groupId, string groupName, bool isInherited = false)
            : base(accessType, isInherited)
        {
            GroupId = groupId;
            GroupName = groupName;
        }

        public string GroupId { get; }
        public string GroupName { get; }
    }

    /// <summary>An invited person's access (not yet a member).</summary>
    public sealed class InviteeMembershipInfo : MembershipInfo
    {
        public InviteeMembershipInfo(AccessLevel accessType, string email, bool isInherited = false)
            : base(accessType, isInherited)
        {
            Email = email;
        }

        public string Email { get; }
    }

    /// <summary>Why a shared folder could not be reached.</summary>
    public sealed class SharedFolderAccessError : Union
    {
        public SharedFolderAccessError(string tag) : base(tag) { }

        public bool IsInvalidId => Is("invalid_id");
        public bool IsNotAMember => Is("not_a_member");
        public bool IsOther => Is("other");
    }

    /// <summary>Why a member could not be found in a shared folder.</summary>
    public sealed class SharedFolderMemberError : Union
    {
        public SharedFolderMemberError(string tag) : base(tag) { }

        public bool IsInvalidDropboxId => Is("invalid_dropbox_id");
        public bool IsNotAMember => Is("not_a_member");
        public bool IsOther => Is("other");
    }

    /// <summary>Why a member could not be removed from a shared folder.</summary>
    public sealed class RemoveFolderMemberError : Union
    {
        public RemoveFolderMemberError(string tag, object value = null) : base(tag, value) { }

        public bool IsAccessError => Is("access_error");
        public UnionValue<SharedFolderAccessError> AsAccessError => As<SharedFolderAccessError>("access_error");
        public bool IsMemberError => Is("member_error");
        public UnionValue<SharedFolderMemberError> AsMemberError => As<SharedFolderMemberError>("member_error");
        public bool IsFolderOwner => Is("folder_owner");
        public bool IsGroupAccess => Is("group_access");
        public bool IsTeamFolder => Is("team_folder");
        public bool IsNoPermission => Is("no_permission");
        public bool IsTooManyFiles => Is("too_many_files");
        public bool IsOther => Is("other");
    }

    /// <summary>State of a remove-member job.</summary>
    public sealed class RemoveMemberJobStatus : Union
    {
        public RemoveMemberJobStatus(string tag, object value = null) : base(tag, value) { }

        public bool IsInProgress => Is("in_progress");
        public bool IsComplete => Is("complete");
        public bool IsFailed => Is("failed");
        public UnionValue<RemoveFolderMemberError> AsFailed => As<RemoveFolderMemberError>("failed");
    }
}

using System.Collections.Generic;
using Newtonsoft.Json;

namespace mireza.Migration.Dropbox.Models.V2
{
    /// <summary>
    /// One page of the members of a shared folder or file: users, groups and invitees, each with the
    /// access they have. While Cursor is set, more pages follow.
    /// </summary>
    public class DropboxListMembers
    {
        [JsonProperty("users")]
        public List<UserDetail> Users { get; set; } = new List<UserDetail>();

        [JsonProperty("groups")]
        public List<GroupDetail> Groups { get; set; } = new List<GroupDetail>();

        [JsonProperty("invitees")]
        public List<InviteeDetail> Invitees { get; set; } = new List<InviteeDetail>();

        [JsonProperty("cursor")]
        public string Cursor { get; set; }

        /// <summary>
        /// Access of a member: its ".tag" is "owner", "editor", "viewer", "viewer_no_comment".
        /// </summary>
        public class AccessType
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class UserDetail
        {
            [JsonProperty("access_type")]
            public AccessType AccessType { get; set; }

            [JsonProperty("user")]
            public UserInfo User { get; set; }

            [JsonProperty("is_inherited")]
            public bool IsInherited { get; set; }

            public override string ToString() => JsonConvert.SerializeObject(this);
        }

        public class UserInfo
        {
            [JsonProperty("account_id")]
            public string AccountId { get; set; }

            /// <summary>
            /// Outside the team the service may leave it out; it is then looked up by account id.
            /// </summary>
            [JsonProperty("email")]
            public string MemberEmail { get; set; }

            [JsonProperty("display_name")]
            public string DisplayName { get; set; }

            [JsonProperty("same_team")]
            public bool SameTeam { get; set; }

            /// <summary>Null for users outside the team.</summary>
            [JsonProperty("team_member_id")]
            public string TeamMemberId { get; set; }

            public override string ToString() => JsonConvert.SerializeObject(this);
        }

        public class GroupDetail
        {
            [JsonProperty("access_type")]
            public AccessType AccessType { get; set; }

            [JsonProperty("group")]
            public GroupInfo Group { get; set; }

            [JsonProperty("is_inherited")]
            public bool IsInherited { get; set; }

            public override string ToString() => JsonConvert.SerializeObject(this);
        }

        public class GroupInfo
        {
            [JsonProperty("group_name")]
            public string GroupName { get; set; }

            [JsonProperty("group_id")]
            public string GroupId { get; set; }

            [JsonProperty("same_team")]
            public bool SameTeam { get; set; }

            [JsonProperty("member_count")]
            public long? MemberCount { get; set; }
        }

        public class InviteeDetail
        {
            [JsonProperty("access_type")]
            public AccessType AccessType { get; set; }

            [JsonProperty("invitee")]
            public InviteeInfo Invitee { get; set; }

            [JsonProperty("is_inherited")]
            public bool IsInherited { get; set; }
        }

        public class InviteeInfo
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }

            [JsonProperty("email")]
            public string Email { get; set; }
        }
    }
}

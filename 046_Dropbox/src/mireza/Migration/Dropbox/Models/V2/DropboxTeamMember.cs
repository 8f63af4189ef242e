using System.Collections.Generic;
using Newtonsoft.Json;

namespace mireza.Migration.Dropbox.Models.V2
{
    /// <summary>
    /// Shape of the team members list: each member's profile and role, read with Newtonsoft.Json.
    /// </summary>
    public class DropboxTeamMember
    {
        /// <summary>
        /// One page of members; while HasMore is true, Cursor fetches the next one.
        /// </summary>
        public class TeamMembers : DropboxList
        {
            [JsonProperty("members")]
            public List<Member> Members { get; set; } = new List<Member>();
        }

        public class Member
        {
            [JsonProperty("profile")]
            public DropboxUserProfile.Profile Profile { get; set; }

            [JsonProperty("role")]
            public DropboxUserProfile.Role Role { get; set; }

            public override string ToString() => JsonConvert.SerializeObject(this);
        }
    }
}

/*
 * Maps a Dropbox team member JSON object onto classes that Newtonsoft.Json fills by their
 * snake_case keys; the root carries a .tag, a profile and a role. Values that Dropbox sends as
 * tagged unions arrive as objects holding only a .tag string, so each gets a one-field class. Keys
 * absent from the JSON leave fields at their defaults: null for references and false for
 * EmailVerified. Profile can also write itself back out as JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;


namespace mireza.Migration.Dropbox.Models.V2
{
    /// <summary>
    /// Root object for one member entry; the reader's GetTeamMemberInfo returns a list of these.
    /// </summary>
    public class DropboxUserProfile
    {
        private string _tag;
        private Profile _userProfile;
        private Role _userRole;

        public DropboxUserProfile()
        {

        }

        /// <summary>
        /// Dropbox marks the variant of a union with a .tag key, and this property holds that
        /// variant name for the whole entry.
        /// </summary>
        [JsonProperty(".tag")]
        public string Tag { get => _tag; set => _tag = value; }

        [JsonProperty("profile")]
        public Profile UserProfile { get => _userProfile; set => _userProfile = value; }

        [JsonProperty("role")]
        public Role UserRole { get => _userRole; set => _userRole = value; }

        public class MembershipType
        {
            private string _tag;

            public MembershipType()
            {

            }

            [JsonProperty(".tag")]
            public string Tag { get => _tag; set => _tag = value; }
        }

        public class Name
        {
            private string _givenName;
            private string _surname;
            private string _familiarName;
            private string _displayName;

            public Name()
            {

            }

            [JsonProperty("given_name")]
            public string GivenName { get => _givenName; set => _givenName = value; }

            [JsonProperty("surname")]
            public string Surname { get => _surname; set => _surname = value; }

            [JsonProperty("familiar_name")]
            public string FamiliarName { get => _familiarName; set => _familiarName = value; }

            [JsonProperty("display_name")]
            public string DisplayName { get => _displayName; set => _displayName = value; }
        }

        /// <summary>
        /// The reader's UserTeamMemberProfile property exposes this type directly.
        /// </summary>
        public class Profile
        {
            private string _teamMemberId;
            private string _email;
            private bool _emailVerified;
            private Status _status;
            private Name _name;
            private MembershipType _membershipType;
            private IList<string> _groups;
            private string _externalId;
            private string _accountId;

            public Profile()
            {

            }

            [JsonProperty("team_member_id")]
            public string TeamMemberId { get => _teamMemberId; set => _teamMemberId = value; }

            [JsonProperty("email")]
            public string Email { get => _email; set => _email = value; }

            /// <summary>
            /// Because this is a plain bool, a false here cannot tell an unverified email from a
            /// missing key.
            /// </summary>
            [JsonProperty("email_verified")]
            public bool EmailVerified { get => _emailVerified; set => _emailVerified = value; }

            [JsonProperty("status")]
            public Status Status { get => _status; set => _status = value; }

            [JsonProperty("name")]
            public Name Name { get => _name; set => _name = value; }

            [JsonProperty("membership_type")]
            public MembershipType MembershipType { get => _membershipType; set => _membershipType = value; }

            /// <summary>
            /// Stays null, not an empty list, when the JSON has no groups key.
            /// </summary>
            [JsonProperty("groups")]
            public IList<string> Groups { get => _groups; set => _groups = value; }

            [JsonProperty("external_id")]
            public string ExternalId { get => _externalId; set => _externalId = value; }

            [JsonProperty("account_id")]
            public string AccountId { get => _accountId; set => _accountId = value; }

            [JsonProperty("member_folder_id")]
            public string MemberFolderId { get; set; }

            public override string ToString()
            {
                // Serializes with the same JsonProperty keys, nested objects included, so the
                // output follows the incoming JSON layout.
                return JsonConvert.SerializeObject(this);
            }
        }

        public class Role
        {
            private string _tag;

            public Role()
            {

            }

            [JsonProperty(".tag")]
            public string Tag { get => _tag; set => _tag = value; }
        }

        public class Status
        {
            private string _tag;

            public Status()
            {

            }

            [JsonProperty(".tag")]
            public string Tag { get => _tag; set => _tag = value; }
        }
    }
}

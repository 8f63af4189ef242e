/*
 * Deserialization targets for a current-user account JSON object, with Root as the top-level type
 * and every other nested class reached through its properties. Root holds the Name, Team,
 * AccountType and RootInfo objects, Team holds SharingPolicies and OfficeAddinPolicy, and
 * SharingPolicies holds the four policy classes. Snake_case properties bind to JSON keys of the
 * same name without attributes, so renaming one of them stops it from being filled.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Dropbox.Models.V2
{
    public class DropboxCurrentUserAccount
    {
        /// <summary>
        /// Each single-field class here wraps only a ".tag" string, and the attribute is needed
        /// because ".tag" cannot be written as a C# identifier.
        /// </summary>
        public class AccountType
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class GroupCreationPolicy
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class Name
        {
            public string given_name { get; set; }
            public string surname { get; set; }
            public string familiar_name { get; set; }
            public string display_name { get; set; }
            public string abbreviated_name { get; set; }
        }

        public class OfficeAddinPolicy
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class Root
        {
            public string account_id { get; set; }
            public Name name { get; set; }
            public string email { get; set; }
            /// <summary>
            /// A missing boolean key leaves the property false, which cannot be told apart from an
            /// explicit false.
            /// </summary>
            public bool email_verified { get; set; }
            public bool disabled { get; set; }
            public string country { get; set; }
            public string locale { get; set; }
            public string referral_link { get; set; }
            public Team team { get; set; }
            public string team_member_id { get; set; }
            public bool is_paired { get; set; }
            public AccountType account_type { get; set; }

            /// <summary>
            /// The JSON key differs from the property name by its underscore, so this attribute is
            /// what lets the value bind.
            /// </summary>
            [JsonProperty("root_info")]
            public RootInfo RootInfo { get; set; }
        }

        /// <summary>
        /// Mixes a ".tag" discriminator with namespace ids and home_path, all kept as plain
        /// strings.
        /// </summary>
        public class RootInfo
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
            public string root_namespace_id { get; set; }
            public string home_namespace_id { get; set; }
            public string home_path { get; set; }
        }

        public class SharedFolderJoinPolicy
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class SharedFolderMemberPolicy
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class SharedLinkCreatePolicy
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class SharingPolicies
        {
            public SharedFolderMemberPolicy shared_folder_member_policy { get; set; }
            public SharedFolderJoinPolicy shared_folder_join_policy { get; set; }
            public SharedLinkCreatePolicy shared_link_create_policy { get; set; }
            public GroupCreationPolicy group_creation_policy { get; set; }
        }

        public class Team
        {
            public string id { get; set; }
            public string name { get; set; }
            public SharingPolicies sharing_policies { get; set; }
            public OfficeAddinPolicy office_addin_policy { get; set; }
        }
    }
}

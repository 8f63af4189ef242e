using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace mireza.Migration.Dropbox.Models.V2
{
    /// <summary>
    /// One page of the shared folders that a user can reach. While Cursor is set, more pages follow.
    /// </summary>
    public class DropboxSharedListFolder
    {
        [JsonProperty("entries")]
        public List<SharedEntry> Entries { get; set; } = new List<SharedEntry>();

        [JsonProperty("cursor")]
        public string Cursor { get; set; }

        public class SharedEntry
        {
            [JsonProperty("access_type")]
            public DropboxListMembers.AccessType AccessType { get; set; }

            [JsonProperty("is_inside_team_folder")]
            public bool IsInsideTeamFolder { get; set; }

            [JsonProperty("is_team_folder")]
            public bool IsTeamFolder { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("path_lower")]
            public string PathLower { get; set; }

            [JsonProperty("shared_folder_id")]
            public string SharedFolderId { get; set; }

            [JsonProperty("parent_shared_folder_id")]
            public string ParentSharedFolderId { get; set; }

            [JsonProperty("time_invited")]
            public DateTime? TimeInvited { get; set; }

            public override string ToString() => JsonConvert.SerializeObject(this);
        }
    }
}

/*
 * Maps a folder's two team-folder flags from JSON, and absent keys deserialize as false.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Dropbox.Models.V2
{
    public class DropboxFolderMetadata
    {
        [JsonProperty("is_inside_team_folder")]
        public bool IsInsideTeamFolder { get; set; }

        [JsonProperty("is_team_folder")]
        public bool IsTeamFolder { get; set; }
    }
}

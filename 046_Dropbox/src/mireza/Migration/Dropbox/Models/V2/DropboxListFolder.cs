/*
 * Models one page of a folder listing, made of the inherited has_more flag and cursor plus the
 * entries, each a ListFolderEntry bound from JSON. Entries also carry team-folder flags, sharing
 * members, a parent folder id and a team-space flag that no JSON attribute maps and nothing here
 * assigns. Two computed properties are derived from PathDisplay.
 */
using mireza.Migration.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Dropbox.Models.V2
{
    public class DropboxListFolder : DropboxList
    {
        [JsonProperty("entries")]
        public IList<ListFolderEntry> Entries { get; set; }

        public class ListFolderEntry
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("path_lower")]
            public string PathLower { get; set; }

            [JsonProperty("path_display")]
            public string PathDisplay { get; set; }

            [JsonProperty("id")]
            public string Id { get; set; }

            /// <summary>
            /// Nullable so that an absent key leaves null instead of false, and the date and size
            /// fields below follow the same rule.
            /// </summary>
            [JsonProperty("is_downloadable")]
            public bool? IsDownloadable { get; set; }

            [JsonProperty("has_explicit_shared_members")]
            public bool HasExplicitSharedMembers { get; set; }

            [JsonProperty("sharing_info")]
            public SharingInfo SharingInfo { get; set; }

            [JsonProperty("client_modified")]
            public DateTime? ClientModified { get; set; }

            [JsonProperty("server_modified")]
            public DateTime? ServerModified { get; set; }

            [JsonProperty("rev")]
            public string Rev { get; set; }

            [JsonProperty("size")]
            public long? Size { get; set; }

            [JsonProperty("content_hash")]
            public string Hash { get; set; }

            public bool IsInsideTeamFolder { get; set; }

            public bool IsTeamFolder { get; set; }

            public List<DropboxListMembers.UserDetail> Users { get; set; }
            public List<DropboxListMembers.GroupDetail> Groups { get; set; }
            public List<DropboxListMembers.InviteeDetail> Invitees { get; set; }

            /// <summary>
            /// Recomputed on every access through DropboxHelper.GetParent, so it follows later
            /// changes to PathDisplay.
            /// </summary>
            public string ParentPath => DropboxHelper.GetParent(this.PathDisplay);

            public string ParentFolderId { get; set; }

            /// <summary>
            /// Empty when PathDisplay is null or empty, contains no Constant.Character.DOT, or Tag
            /// does not equal Constant.ServiceResult.FILE. Otherwise it is the substring from the
            /// last DOT to the end, with the DOT included.
            /// </summary>
            public string Extension => string.IsNullOrEmpty(this.PathDisplay) ? string.Empty : this.PathDisplay.LastIndexOf(Constant.Character.DOT) == -1 ? string.Empty : Constant.ServiceResult.FILE.Equals(this.Tag) ? this.PathDisplay.Substring((this.PathDisplay.LastIndexOf(Constant.Character.DOT))) : string.Empty;

            public bool IsTeamSpace { get; set; }

            /// <summary>
            /// Serializes every public property, so ParentPath and Extension are computed and
            /// GetParent is called during output.
            /// </summary>
            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }

        public class SharingInfo
        {
            [JsonProperty("read_only")]
            public bool ReadOnly { get; set; }

            [JsonProperty("shared_folder_id")]
            public string SharedFolderId { get; set; }

            [JsonProperty("parent_shared_folder_id")]
            public string ParentSharedFolderId { get; set; }

            [JsonProperty("no_access")]
            public bool NoAccess { get; set; }
        }
    }
}

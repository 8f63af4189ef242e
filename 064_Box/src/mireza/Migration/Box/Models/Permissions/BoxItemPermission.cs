using Newtonsoft.Json;

namespace mireza.Migration.Box.Models.Permissions
{
    /// <summary>
    /// What the caller may do with an item; files and folders add their own flags.
    /// </summary>
    public class BoxItemPermission
    {
        [JsonProperty(PropertyName = "can_download")]
        public bool CanDownload { get; set; }

        [JsonProperty(PropertyName = "can_upload")]
        public bool CanUpload { get; set; }

        [JsonProperty(PropertyName = "can_rename")]
        public bool CanRename { get; set; }

        [JsonProperty(PropertyName = "can_delete")]
        public bool CanDelete { get; set; }

        [JsonProperty(PropertyName = "can_share")]
        public bool CanShare { get; set; }

        [JsonProperty(PropertyName = "can_set_share_access")]
        public bool CanSetShareAccess { get; set; }
    }
}

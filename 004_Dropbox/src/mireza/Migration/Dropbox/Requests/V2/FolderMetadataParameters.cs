/*
 * Request body carrying one shared_folder_id, serialized by Newtonsoft.Json, for asking about a
 * single shared folder's metadata.
 */
using Newtonsoft.Json;

namespace mireza.Migration.Dropbox.Requests.V2
{
    public class FolderMetadataParameters
    {
        private string _sharedFolderId;

        public FolderMetadataParameters()
        {

        }

        [JsonProperty("shared_folder_id")]
        public string SharedFolderId { get => _sharedFolderId; set => _sharedFolderId = value; }
    }
}

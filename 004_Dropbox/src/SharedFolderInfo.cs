/*
 * Maps a shared folder id and its list of action Tags from the JSON keys "shared_folder_id" and
 * "actions" through Newtonsoft.Json. Both properties store values exactly as given and stay null
 * when their key is missing.
 */
using System.Collections.Generic;
using mireza.Migration.Dropbox.Models.V2;

internal sealed class SharedFolderInfo
{
    private string sharedFolderId;
    private List<Tag> actions;

    [Newtonsoft.Json.JsonProperty("shared_folder_id")]
    public string SharedFolderId
    {
        get
        {
            return sharedFolderId;
        }

        set
        {
            sharedFolderId = value;
        }
    }

    [Newtonsoft.Json.JsonProperty("actions")]
    public List<Tag> Actions
    {
        get
        {
            return actions;
        }

        set
        {
            actions = value;
        }
    }
}

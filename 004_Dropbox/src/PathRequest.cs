/*
 * Carries one path string, serialized by Newtonsoft.Json under the JSON key "path".
 */
using System.IO;

internal sealed class PathRequest
{
    private string path;

    [Newtonsoft.Json.JsonProperty("path")]
    public string Path
    {
        get
        {
            return path;
        }

        set
        {
            path = value;
        }
    }
}

/// <summary>
/// Carries a single cursor string, serialized by Newtonsoft.Json under the JSON key "cursor".
/// </summary>
internal sealed class CursorRequest
{
    private string cursor;

    [Newtonsoft.Json.JsonProperty("cursor")]
    public string Cursor
    {
        get
        {
            return cursor;
        }

        set
        {
            cursor = value;
        }
    }
}

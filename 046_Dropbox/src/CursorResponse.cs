/*
 * Reads the cursor string from a JSON response, which is null when the key is missing.
 */
using Newtonsoft.Json;

internal sealed class CursorResponse
{
    [JsonProperty("cursor")]
    public string Cursor
    {
        get => this.cursor;
        set => this.cursor = value;
    }

    public CursorResponse()
    {
    }

    private string cursor;
}

/*
 * Deserializes the JSON members array into a list of MemberEmailRecord, and Members stays null
 * when the key is absent.
 */
using Newtonsoft.Json;

internal sealed class MemberListResponse
{
    [JsonProperty("members")]
    public System.Collections.Generic.List<MemberEmailRecord> Members
    {
        get => this.members;
        set => this.members = value;
    }

    public MemberListResponse()
    {
    }

    private System.Collections.Generic.List<MemberEmailRecord> members;
}

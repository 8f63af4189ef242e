/*
 * JSON model of a team member identity: email, external id, member id, and a type tag read from
 * the ".tag" key.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

internal sealed class MemberIdentity
{
    private string _externalId;
    private string _memberId;
    private string _email;
    private string _tag;

    [JsonProperty("email")]
    public string Email
    {
        get => _email;
        set => _email = value;
    }

    [JsonProperty("external_id")]
    public string ExternalId
    {
        get => _externalId;
        set => _externalId = value;
    }

    /// <summary>
    /// The setter is private, but the JsonProperty attribute lets Newtonsoft.Json still fill this
    /// value during deserialization.
    /// </summary>
    [JsonProperty("member_id")]
    public string MemberId
    {
        get => _memberId;
        private set => _memberId = value;
    }

    [JsonProperty(".tag")]
    public string Tag
    {
        get => _tag;
        set => _tag = value;
    }
}

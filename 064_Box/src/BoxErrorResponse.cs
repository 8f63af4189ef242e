/// <summary>
/// Box error body that also holds an HTTP-style status and a general error context, both filled
/// from JSON, and renders itself back to JSON as its text form.
/// </summary>
internal sealed class BoxErrorResponse : mireza.Migration.Box.BoxError
{
    private int status;

    private mireza.Migration.Box.Models.BoxErrorContextInfo contextInfo;

    public BoxErrorResponse()
    {
    }

    [Newtonsoft.Json.JsonPropertyAttribute("status")]
    public int Status
    {
        get
        {
            return status;
        }
        set
        {
            status = value;
        }
    }

    [Newtonsoft.Json.JsonPropertyAttribute("context_info")]
    public mireza.Migration.Box.Models.BoxErrorContextInfo ContextInfo
    {
        get
        {
            return contextInfo;
        }
        set
        {
            contextInfo = value;
        }
    }

    public override string ToString()
    {
        // Null-valued properties are left out, so a missing ContextInfo writes no context_info
        // key, while the non-nullable int Status is written even when it is 0.
        return Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings() {NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore});
    }
}

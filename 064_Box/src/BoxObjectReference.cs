/// <summary>
/// Minimal reference to a Box object by id and type, mapped to the JSON members "id" and "type".
/// </summary>
internal sealed class BoxObjectReference
{
    private string id;

    private System.Nullable<mireza.Migration.Box.Models.BoxType> type;

    public BoxObjectReference()
    {
    }

    [Newtonsoft.Json.JsonPropertyAttribute("id")]
    public string Id
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    [Newtonsoft.Json.JsonPropertyAttribute("type")]
    [Newtonsoft.Json.JsonConverterAttribute(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public System.Nullable<mireza.Migration.Box.Models.BoxType> Type
    {
        get
        {
            return type;
        }
        set
        {
            type = value;
        }
    }
}

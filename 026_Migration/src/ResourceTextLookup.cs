/// <summary>
/// The name the ExchangeWS part calls the hidden-string lookup by. It hands on to StringDecoder
/// (018), which holds the lookup: nothing is decoded here.
/// </summary>
internal static class ResourceTextLookup
{
    internal static string LookupString(int id)
    {
        return StringDecoder.GetString(id);
    }
}

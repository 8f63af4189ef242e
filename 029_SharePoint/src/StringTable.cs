/// <summary>
/// The name the SharePoint part calls the hidden-string lookup by. It hands on to StringDecoder
/// (018), which holds the lookup: nothing is decoded here.
/// </summary>
internal static class StringTable
{
    internal static string GetString(int id)
    {
        return StringDecoder.GetString(id);
    }

    /// <summary>Other names callers use for <see cref="GetString"/> (004); they hand on the same way.</summary>
    internal static string Get(int id)
    {
        return StringDecoder.GetString(id);
    }

    internal static string jh(int id)
    {
        return StringDecoder.GetString(id);
    }

    /// <summary>The name the older ExchangeWS files (006) call it by; hands on the same way.</summary>
    internal static string xp(int id)
    {
        return StringDecoder.GetString(id);
    }
}

/// <summary>
/// Another name of the hidden-string lookup (the Graph client builder's); hands on to
/// StringDecoder like StringTable.
/// </summary>
internal static class ff
{
    internal static string bpd(int id)
    {
        return StringDecoder.GetString(id);
    }
}

namespace mireza.Migration.ExchangeWS
{
    /// <summary>
    /// Texts of the ExchangeWS part, imported by AuthenticatedService with 'using static'. None of
    /// its members is read yet, so it holds none.
    /// </summary>
    public static class ExchangeStrings
    {
    }
}

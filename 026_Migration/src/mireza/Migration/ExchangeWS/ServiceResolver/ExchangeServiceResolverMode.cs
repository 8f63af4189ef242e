namespace mireza.Migration.ExchangeWS.ServiceResolver
{
    /// <summary>
    /// Exchange service resolver mode
    /// </summary>
    public enum ExchangeServiceResolverMode
    {
        /// <summary>
        /// Exchange 2007 only.
        /// </summary>
        Exchange2007,
        /// <summary>
        /// Exchange 2010 or later, also used for Google.
        /// </summary>
        Exchange2010OrLater
    }
}

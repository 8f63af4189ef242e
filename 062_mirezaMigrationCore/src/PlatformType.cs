namespace mireza.Migration.Core
{
    /// <summary>
    /// The side or kind of a platform: the source or destination side of a readiness scan
    /// (Destination is pinned to 10 rather than 1, so stored or compared numbers keep that value),
    /// and the kind of a platform connection a token or a set of connection files belongs to (the
    /// Microsoft 365 source or destination, a tenant's Office 365, Exchange Online, the files kept
    /// for a connection, the e-mail notification settings).
    /// </summary>
    public enum PlatformType
    {
        Source,
        Destination = 10,
        Office365,
        Office365Tenant,
        ExchangeOnline,
        SourceOffice365,
        DestinationOffice365,
        ConnectionsFiles,
        EmailNotitfication
    }
}

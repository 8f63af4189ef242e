namespace PoweredBy.Domain.Utils;

/// <summary>
/// Cache keys of the portal data the web app keeps; {0} is the licence key.
/// </summary>
public static class AppPortalConstants
{
    public const string CacheKeyStatistics = "PortalStatistics_{0}";
}

/// <summary>
/// Resources of the portal statistics API, relative to the configured PortalStatisticInfoUrl; {0}
/// is the licence key.
/// </summary>
public static class ApiConstants
{
    public const string DomainRegistration = "domainregistration/{0}";
}

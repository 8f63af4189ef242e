namespace mireza.Migration.Core.MigrationStats
{
    /// <summary>
    /// What every statistics message sent to the portal carries: the domain it is about and the
    /// licence it was counted under.
    /// </summary>
    public abstract class StatisticsForPortalBase
    {
        public string DomainName { get; set; }

        public string LicenseKey { get; set; }
    }
}

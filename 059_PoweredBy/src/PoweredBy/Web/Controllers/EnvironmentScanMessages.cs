namespace PoweredBy.Web.Controllers
{
    // Localization keys of the environment scan page (EnvironmentScanController). A key that the
    // localization tables lack is shown as given.
    internal static class EnvironmentScanMessages
    {
        public const string ItemsSummaryFormat = "EnvironmentScan.ItemsSummaryFormat";
    }
}

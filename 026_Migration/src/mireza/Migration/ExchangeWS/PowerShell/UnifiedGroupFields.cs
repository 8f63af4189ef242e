/*
 * Names three unified group properties as string constants so callers share one spelling.
 */
namespace mireza.Migration.ExchangeWS.PowerShell
{
    public class UnifiedGroupFields
    {
        public const string SharePointSiteUrl = "SharePointSiteUrl";
        public const string Alias = "Alias";
        public const string DisplayName = "DisplayName";
    }
}

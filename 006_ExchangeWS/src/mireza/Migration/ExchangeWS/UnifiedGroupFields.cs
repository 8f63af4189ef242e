/*
 * Gathers string constants for unified group property names; each value equals its constant's own
 * identifier.
 */
namespace mireza.Migration.ExchangeWS
{
    public class UnifiedGroupFields
    {
        // SPO-specific - carries a URL to SharePoint Site
        public const string SharePointSiteUrl = "SharePointSiteUrl";

        // mailnickname.
        // This is the attribute that stores email address but if unspecified its the unique name
        // in Active Directory
        public const string Alias = "Alias";

        // Used for display purposes
        public const string DisplayName = "DisplayName";
    }
}

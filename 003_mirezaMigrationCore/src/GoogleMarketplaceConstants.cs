/*
 * Holds constant identifiers for a Google Marketplace app: its app id, an admin console page for
 * it, and a service account.
 */
namespace mireza.Migration.Core
{
    public class GoogleMarketplaceConstants
    {
        public const string MARKETPLACE_APP_ID = "<MARKETPLACE_APP_ID>";

        public const string GOOGLE_MARKETPLACE_APP_ADMIN_URL = "https://admin.google.com/AdminHome?fral=1#AppDetails:service=<MARKETPLACE_APP_ID>";

        public const string GOOGLE_MARKETPLACE_APP_SERVICE_ACCOUNT = "<SERVICE_ACCOUNT_EMAIL>";
    }
}

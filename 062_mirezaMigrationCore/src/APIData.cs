using System.Configuration;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Addresses of the vendor's web APIs that the engine reports to. They are settings
    /// (appSettings), so a run reaches only the host that the configuration names.
    /// </summary>
    public static class APIData
    {
        /// <summary>The API that receives the migration statistics (appSettings "ManageApiUrl").</summary>
        public static readonly string API_URL_MANAGE = ConfigurationManager.AppSettings["ManageApiUrl"] ?? "http://127.0.0.1/";
    }
}

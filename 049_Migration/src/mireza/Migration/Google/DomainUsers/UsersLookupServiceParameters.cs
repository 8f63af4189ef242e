/*
 * Holds the settings for a user lookup against the Google Directory API. These include the
 * configuration, directory service, domain, optional progress handler, user id and query, and a
 * domain scope flag. It also holds an export flag and retry bounds.
 */
using mireza.Migration.Core;
using Google.Apis.Admin.Directory.directory_v1;

namespace mireza.Migration.Google.DomainUsers
{
    public class UsersLookupServiceParameters
    {
        public UsersLookupServiceParameters(Configuration configuration, DirectoryService directoryService, string domain,
                                            UsersObtainedHandler usersObtainedHandler = null, string userId = null,
                                            string query = null, bool allDomains = true, bool export = false)
        {
            Configuration = configuration;
            DirectoryService = directoryService;
            Domain = domain;
            UsersObtainedHandler = usersObtainedHandler;
            UserId = userId;
            Query = query;
            AllDomains = allDomains;
            // The property initializer sets Export to true, but the constructor's export parameter
            // defaults to false and always overwrites it. So instances built here start with false
            // unless told otherwise.
            Export = export;
        }

        public string Domain { get; set; }
        public Configuration Configuration { get; set; }
        public UsersObtainedHandler UsersObtainedHandler { get; set; }
        /// <summary>
        /// The constructor does not set CustomerId, so it stays null until assigned.
        /// </summary>
        public string CustomerId { get; set; }
        public string UserId { get; set; }
        public string Query { get; set; }
        public bool AllDomains { get; set; }
        public DirectoryService DirectoryService { get; set; }
        /// <summary>
        /// The retry bounds default to 10000 and 60000, and the constructor never changes them.
        /// </summary>
        public int RetryMinTime { get; set; } = 10000;
        public int RetryMaxTime { get; set; } = 60000;
        public bool Export { get; set; } = true;
    }
}

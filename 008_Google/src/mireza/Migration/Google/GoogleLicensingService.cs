/*
 * Lists the users of one domain who hold a Google Vault license by paging through the Licensing
 * API's license assignments for that product. The constructor gets a LicensingService from a
 * GoogleServiceFactory for the given user and direction. GetVaultLicensedUserList then reuses that
 * service for every page, collecting each assigned user ID into one list.
 */
namespace mireza.Migration.Google
{
    using mireza.Common;
    using mireza.Migration.Core;
    using global::Google.Apis.Licensing.v1;
    using global::Google.Apis.Licensing.v1.Data;
    using NLog;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Google license service. From https://developers.google.com/admin-sdk/licensing/v1/reference/licenseAssignments/listForProduct 
    /// </summary>
    public class GoogleLicensingService : ServiceBase
    {
        private static Logger logger = LogManager.GetLogger("Migration.Google.GoogleLicensingService");

        private static readonly object ThreadLock = new object();

        private readonly LicensingService service;
        private readonly string domain;
        private readonly string userEmail;

        public GoogleLicensingService(Configuration configuration, string domain, string userEmail, bool export) : base(configuration)
        {
            this.domain = domain;
            this.userEmail = userEmail;

            GoogleServiceFactory factory = new GoogleServiceFactory(this._configuration);
            // A new factory is made for each instance, so its cache is not shared with other
            // factories. The export flag picks the export or the import service-account
            // credentials.
            this.service = factory.Licensing(userEmail, export);
        }

        public List<string> GetVaultLicensedUserList()
        {
            return this.GetVaultLicensedUserList(CancellationToken.None);
        }
        /// <summary>
        /// Get the list of users in the specified domain that
        /// have a license for Google Vault.
        /// </summary>
        public List<string> GetVaultLicensedUserList(CancellationToken token)
        {
            List<string> result = new List<string>();

            logger.Debug("GetVaultLicensedUserList: Will retrieve licensed users in " + this.domain + " domain.");

            var request = this.service.LicenseAssignments.ListForProduct("Google-Vault", this.domain);
            // Asks for up to 500 assignments per page; the loop below keeps requesting until the
            // server stops returning a page token.
            request.MaxResults = 500;

            do
            {
                // On cancellation the users gathered so far are returned rather than an empty
                // list, so callers may receive a partial result.
                if (token.IsCancellationRequested) { return result; }
                LicenseAssignmentList assignments = request.ExecuteWithRetry(this._configuration);
                if (assignments != null)
                {
                    request.PageToken = assignments.NextPageToken;
                    if (assignments.Items != null && assignments.Items.Any())
                    {
                        foreach (LicenseAssignment licenseAssignment in assignments.Items)
                        {
                            if (licenseAssignment != null && !string.IsNullOrEmpty(licenseAssignment.UserId))
                            {
                                // Entries that are null or have an empty UserId are skipped. The
                                // rest are passed through GetEmailNamePart and lowercased, and
                                // duplicates are kept.
                                result.Add(licenseAssignment.UserId.GetEmailNamePart().ToLowerInvariant());
                            }
                        }
                    }
                }
                else
                {
                    // A null response clears the token so the loop ends instead of sending the
                    // same page request again.
                    request.PageToken = null;
                }
            }
            while (!string.IsNullOrEmpty(request.PageToken));

            return result;
        }
    }
}

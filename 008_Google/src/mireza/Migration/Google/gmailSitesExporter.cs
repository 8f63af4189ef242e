/*
 * Exports the Google Sites of a domain that the current user owns. ProcessSites lists every site
 * and sends each to ProcessSitePermission. That method skips sites already handled and checks the
 * site's ACL for an owner entry matching the user's export email. Only owned sites are saved
 * through a GMailSiteExporter. Errors on one site are recorded as item failures and do not stop
 * the loop. An error while listing sites is wrapped in SitesExporterException. ProcessSites must
 * run first because it stores the statistics object that every per-site step updates.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Google.Sites;
using Google.GData.AccessControl;
using Google.GData.Client;
using NLog;
using System;

namespace mireza.Migration.Google
{
    internal class GMailSitesExporter : GMailBase
    {
        protected UserConfiguration _user;
        /// <summary>
        /// Counts sites whose metadata Save returned true; it is not reset between ProcessSites
        /// calls.
        /// </summary>
        protected int _savedCount;

        /// <summary>
        /// Shared by every site in this exporter's lifetime; it is given to ContinueMigration to
        /// decide whether a site id was already handled.
        /// </summary>
        HybridSet<string> _processed;
        UserStatistics _stats;

        static Logger log = LogManager.GetLogger(Reference.CurrentLogger().ToString());

        internal GMailSitesExporter(Configuration configuration, UserConfiguration userConfig, GMailSitesService service)
            : base(configuration)
        {
            _user = userConfig;
            _userId = userConfig.ImportName;
            _service = service;

            _processed = new HybridSet<string>(true);
        }

        /// <summary>
        /// Succeeds only if listing sites for appsUser does not throw; any exception reaches the
        /// caller.
        /// </summary>
        public void TestConnection(string domain, string appsUser)
        {
            ((GMailSitesService)_service).GetSites(appsUser);
        }

        public void ProcessSites(UserStatistics stats)
        {
            _stats = stats;
            try
            {
                log.Debug("Loading Google Site list.");
                foreach (var site in ((GMailSitesService)_service).GetSites(_configuration.GoogleExportDomain))
                {
                    ProcessSitePermission(site);
                }
            }
            catch (Exception p)
            {
                log.Warn(p, "Failed to process Google Site Permissions." + p.Message);
                // Only errors raised outside the per-site handlers reach here, such as failures
                // while listing sites, and they stop the whole run.
                throw new SitesExporterException("Failed to process Google Site Permissions." + p.Message);
            }

        }

        void ProcessSitePermission(SitesEntry entry)
        {
            string url = new Uri(entry.SelfUri.Content).GetLeftPart(UriPartial.Path);
            log.Debug("Processing website: {Url} {EntryXml}", url, XmlUtils.GetEntryXml(entry));

            // The full self link, including any query, is the tracking id, while the logged url
            // has the query removed.
            var itemId = entry.SelfUri.Content;
            if (!ItemExporterBase.ContinueMigration(_configuration, itemId, _processed, MessageType.Site, _stats, _userId))
            {
                log.Debug("Site already processed:" + entry.Title.Text + ", skipping.");
                return;
            }

            var itemResult = ItemExporterBase.GetItemResultExport(_configuration, itemId, _userId, MessageType.Site);

            itemResult.Details = $"Export site: {(entry.Title == null ? "Unknown" : entry.Title.Text)}";

            var userEmail = GoogleAddressUtil.GetEmail(_user, _configuration, Direction.Export);

            // Before processing Site - verify that current user
            // has site management access to the site
            // (if the user is the Site creator this verification will
            // succeed by default)
            var managerAccess = false;
            try
            {
                // The ACL is read here only to check ownership; ProcessSite fetches it again.
                var feed = GetAclFeed(entry.AccessControlList);

                if (feed != null)
                {
                    log.Debug("Getting list of permissions from Site: " + entry.Title.Text);

                    foreach (AclEntry e in feed.Entries)
                    {
                        // Find owner permission assigned to current user
                        if (e.Role.Value.Equals("owner")
                            && e.Scope.Type == "user"
                            && e.Scope.Value.Equals(userEmail,
                                StringComparison.InvariantCultureIgnoreCase))
                        {
                            managerAccess = true;
                            log.Debug("Found owner access for user: " + e.Scope.Value);
                            break;
                        }
                    }
                }
            }
            catch (Exception p) { SaveSiteError(itemId, itemResult, p, true); }

            try
            {
                if (managerAccess)
                {
                    log.Debug("Processing site: " + entry.Title.Text);
                    bool success = true;
                    //add site metadata to item inventory report
                    var metadata = new GMailSiteExporter(_configuration, _user, itemId);
                    try
                    {
                        // A site already processed is marked with code 201 and still counts as a
                        // success.
                        if (!metadata.ItemHasBeenProcessed(_userId))
                        {
                            if (metadata.ProcessSite(entry, GetAclFeed(entry.AccessControlList)))
                            {
                                if (metadata.Save(_stats, true))
                                {
                                    _savedCount++;
                                }
                                else
                                {
                                    // When Save returns false, the item result is not saved and
                                    // the success counter is not incremented.
                                    success = false;
                                }
                            }
                        }
                        else
                        {
                            itemResult.Code = 201;
                            itemResult.Reason = "Already processed";
                        }

                        if (success)
                        {
                            itemResult.Save(true);
                            _stats.OtherExportSuccess++;
                        }
                    }
                    finally
                    {
                        metadata.Dispose();
                    }
                }
                else
                {
                    log.Debug("Skipping site:" + entry.Title.Text + ". User " +
                        userEmail + " is not site owner.");
                }
            }
            catch (Exception p) { SaveSiteError(itemId, itemResult, p, false); }
        }

        /// <summary>
        /// Defaults to code 500 with the exception message. Only an exception whose exact type is
        /// GDataRequestException and that has an inner exception gets its code and reason from
        /// ProcessExceptionMessage. When ignoreForbbiden is true, a parsed 403 returns before
        /// anything is counted or saved.
        /// </summary>
        void SaveSiteError(string itemId, ItemResultExport itemResult, Exception e, bool ignoreForbbiden)
        {
            int code = 500;
            var message = e.Message;
            if (e.GetType() == typeof(GDataRequestException) &&
                e.InnerException != null)
            {
                var batchResult = GMailBase.ProcessExceptionMessage(e.InnerException.Message,
                    ((GDataRequestException)e).ResponseString);
                if (batchResult != null)
                {
                    code = batchResult.Code;
                    message = batchResult.Reason;
                    if (ignoreForbbiden && code == 403) return;
                }
            }
            _stats.OtherExportFailure++;
            ItemExporterBase.SaveItemError(itemResult, _userId, itemId, MessageType.Site, code, message, e);
        }

        public void ShareSite(string userId, string emailAddress, string role)
        {
            // Grants the role to emailAddress with a "user" scope through the base class
            // ShareItem.
            ShareItem(userId, emailAddress, "user", role, true);
        }

    }
}

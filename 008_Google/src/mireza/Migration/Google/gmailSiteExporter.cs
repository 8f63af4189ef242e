/*
 * Builds the migration record of one Google Site: its title, summary, path-only URI, ACL link,
 * permission list and category terms. It is keyed by the URL string given at construction.
 * GMailSitesExporter creates one per owned site, calls ProcessSite to fill the InternalSite, and
 * then calls Save from the base class to store it.
 */
using mireza.Migration.Core;
using mireza.Migration.Google.Sites;
using Google.GData.AccessControl;
using NLog;
using System;

namespace mireza.Migration.Google
{
    internal class GMailSiteExporter : ItemExporterBase, IDisposable
    {
        static NLog.Logger log = LogManager.GetLogger(Reference.CurrentLogger().ToString());

        public GMailSiteExporter(Configuration configuration, UserConfiguration user, string url)
            : base(configuration)
        {
            // The given string becomes both the item's message id and the InternalSite Id, so it
            // must match the id used for progress tracking.
            _messageId = url;
            _messageType = MessageType.Site;
            _user = user;
            _userId = _user.ImportName;
        }
        public void Dispose()
        {
        }

        /// <summary>
        /// Each call replaces any InternalSite built by an earlier call. The method returns true
        /// whenever it completes. An exception while reading the permission list is logged, and the
        /// permissions added before it are kept.
        /// </summary>
        public bool ProcessSite(SitesEntry entry, AclFeed aclFeed)
        {
            _site = new InternalSite(_configuration, _userId)
            {
                Id = _messageId
            };

            log.Debug("Processing site permission: " + entry.Title.Text);


            _site.Title = entry.Title.Text;
            _site.Summary = entry.Summary.Text != null ? entry.Summary.Text : string.Empty;
            // GetLeftPart(UriPartial.Path) drops the query and fragment of the entry's self link,
            // so two links that differ only after the path give the same Uri.
            _site.Uri = new Uri(entry.SelfUri.Content).GetLeftPart(UriPartial.Path);
            _site.AclUri = entry.AccessControlList;

            log.Debug("Uploading site permission list, count:" + entry.Title.Text);


            try
            {
                foreach (AclEntry e in aclFeed.Entries)
                {
                    var scope = e.Scope.Value;
                    var info = $"Scope: {scope} Type: {e.Scope.Type} Role: {e.Role.Value}";
                    log.Debug("Permission item: " + info);

                    _site.AclList.Add(new AclItem()
                    {
                        User = scope,
                        Scope = e.Scope.Type,
                        Role = e.Role.Value
                    });
                }

            }
            catch (Exception p) { log.Warn(p, "WARNING: Error processing Site permissions: " + p.Message); }

            // Category terms are appended in feed order, and no duplicate check is made.
            if (entry.Categories != null && entry.Categories.Count > 0)
            {
                foreach (var item in entry.Categories)
                {
                    _site.Categories.Add(item.Term);
                }

            }

            return true;
        }

    }
}

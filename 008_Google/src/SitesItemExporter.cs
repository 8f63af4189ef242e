/*
 * Builds an InternalSite from one Sites feed entry and its access-control feed. The constructor
 * fixes the site id, the message type and the owning user's import name. ExportSite then copies
 * the title, summary, path-only URI and ACL link. It adds one AclItem per ACL entry and one
 * category per category term. A failure while walking the ACL feed is logged as a warning, so the
 * site keeps whatever ACL items were added before the failure.
 */
#region

using System;
using mireza.Migration.Core;
using Google.GData.AccessControl;

#endregion

internal sealed class SitesItemExporter : ItemExporterBase, IDisposable
{
    public SitesItemExporter(
    Configuration configuration,
    UserConfiguration userConfiguration,
    string userMessageId)
    : base(configuration)
    {
        _messageId = userMessageId;
        _messageType = MessageType.Site;
        _user = userConfiguration;
        _userId = _user.ImportName;
    }

    private static NLog.Logger _logger = NLog.LogManager.GetLogger(StringResolver.GetString(1459994225));

    public void Dispose() { }

    /// <summary>
    ///     Maps a Site entry to the internal format.
    /// </summary>
    /// <param name="atomEntry"><see cref="mireza.Migration.Google.Sites.SitesEntry" /></param>
    /// <param name="atomFeed"><see cref="Google.GData.AccessControl.AclFeed" /></param>
    public bool ExportSite(mireza.Migration.Google.Sites.SitesEntry atomEntry, Google.GData.AccessControl.AclFeed atomFeed)
    {
        // Each call creates a new InternalSite, replacing the previous one, and gives it the
        // message id passed to the constructor.
        _site = new InternalSite(_configuration, _userId) { Id = _messageId };

        _logger.Debug(StringResolver.GetString(1459994137) + atomEntry.Title.Text);

        _site.Title = atomEntry.Title.Text;
        // A null summary text is stored as an empty string.
        _site.Summary = atomEntry.Summary.Text ?? string.Empty;
        _site.Uri = new Uri(atomEntry.SelfUri.Content).GetLeftPart(UriPartial.Path);
        _site.AclUri = atomEntry.AccessControlList;

        _logger.Debug(StringResolver.GetString(1459994113) + atomEntry.Title.Text);
        // An exception here stops the remaining ACL entries but does not fail the export; items
        // added before the exception stay in AclList.
        try
        {
            foreach (AclEntry entry in atomFeed.Entries)
            {
                var aclInfo = entry.Scope.Value;

                var value = string.Format(StringResolver.GetString(1459994144), aclInfo, entry.Scope.Type, entry.Role.Value);

                _logger.Debug(StringResolver.GetString(1459994066) + value);

                _site.AclList.Add(
                    new AclItem
                    {
                        User = aclInfo,
                        Scope = entry.Scope.Type,
                        Role = entry.Role.Value
                    });
            }
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, StringResolver.GetString(1459994099) + ex.Message);
        }

        // Entries without categories are skipped, leaving Categories as the site created it.
        if (atomEntry.Categories != null && atomEntry.Categories.Count > 0)
        {
            foreach (var entry in atomEntry.Categories)
            {
                _site.Categories.Add(entry.Term);
            }
        }

        // Returns true whenever execution reaches here; exceptions outside the ACL loop propagate
        // to the caller.
        return true;
    }
}

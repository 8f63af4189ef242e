using System.Linq;
using System.Text;
using mireza.Common;
using mireza.Migration.Box.Models;

namespace mireza.Migration.Box
{
    /// <summary>
    /// Fingerprints a Box item for the migration history: equal fingerprints are read as an
    /// unchanged item, so a later run skips it.
    /// </summary>
    internal static class BoxItemHasher
    {
        /// <summary>
        /// SHA-1 of the item's id, name, content hash (or etag), size, modification time and
        /// path, followed by its collaborations (who and with which role, sorted), so a change of
        /// content, place or sharing changes the fingerprint.
        /// </summary>
        public static string ComputeHash(BoxItem item, BoxCollection<BoxCollaboration> collaboration)
        {
            var sb = new StringBuilder();
            sb.Append(item.Id).Append('|');
            sb.Append(item.Name).Append('|');
            sb.Append(string.IsNullOrEmpty(item.Sha1) ? item.ETag : item.Sha1).Append('|');
            sb.Append(item.Size).Append('|');
            sb.Append(item.ContentModifiedAt ?? item.ModifiedAt).Append('|');
            sb.Append(item.BuiltPath).Append('|');

            var collaborators = collaboration?.Entries?
                .Where(c => c != null)
                .Select(c => (c.AccessibleBy?.Id ?? c.InviteEmail ?? string.Empty) + ":" + (c.Role ?? string.Empty))
                .OrderBy(c => c, System.StringComparer.Ordinal);
            if (collaborators != null)
            {
                sb.Append(string.Join(";", collaborators));
            }

            return StringUtil.SHA1(sb.ToString());
        }
    }
}

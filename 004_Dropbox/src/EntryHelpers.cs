/*
 * Extension helpers for listing entries, path strings and ACL lists. GetEntryHash builds a change
 * fingerprint by joining the entry's name, server-modified value, parent path and an ACL string
 * from GetAcls, then hashing that text with StringUtil.SHA1. NormalizePath gives paths one agreed
 * prefix and no trailing slash. RemoveRoleAcls edits the caller's list in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using mireza.Migration.Core;
using static mireza.Migration.Dropbox.Models.V2.DropboxListFolder;
using mireza.Common;

internal static class EntryHelpers
{
    public static string GetEntryHash(this ListFolderEntry entry)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(entry.Name);
        sb.Append(entry.ServerModified);
        // A null parent path and an empty one add the same empty text, so both give the same hash.
        sb.Append((string.IsNullOrEmpty(entry.ParentPath) ? string.Empty : entry.ParentPath));
        sb.Append(GetAcls(entry));
        return StringUtil.SHA1(sb.ToString());
    }

    private static string GetAcls(ListFolderEntry entry)
    {
        StringBuilder sb = new StringBuilder();
        if (entry != null)
        {
            // Users are sorted by TeamMemberId.
            if (entry.Users != null)
            {
                // A null or empty TeamMemberId sorts as an empty string, so such users come first.
                // The sorting keeps the hash the same when the API returns users in a different
                // order.
                foreach (var user in entry.Users.OrderBy(u => !string.IsNullOrEmpty(u.User.TeamMemberId) ? u.User.TeamMemberId : string.Empty))
                {
                    sb.Append((string.IsNullOrEmpty(user.User.TeamMemberId) ? string.Empty : user.User.TeamMemberId));
                    // When AccessType is null, only the id is added for this user.
                    if (user.AccessType != null)
                        sb.Append((string.IsNullOrEmpty(user.AccessType.Tag) ? string.Empty : user.AccessType.Tag));
                }
            }

            // Groups are sorted by GroupId.
            if (entry.Groups != null)
            {
                foreach (var grp in entry.Groups.OrderBy(u => !string.IsNullOrEmpty(u.Group.GroupId) ? u.Group.GroupId : string.Empty))
                {
                    sb.Append((string.IsNullOrEmpty(grp.Group.GroupId) ? string.Empty : grp.Group.GroupId));
                    if (grp.AccessType != null)
                        sb.Append((string.IsNullOrEmpty(grp.AccessType.Tag) ? string.Empty : grp.AccessType.Tag));
                }
            }

            if (entry.Invitees != null)
            {
                // Invitees are not sorted, so they are added in the order the entry lists them.
                foreach (var invtee in entry.Invitees)
                {
                    sb.Append((string.IsNullOrEmpty(invtee.Invitee.Email) ? string.Empty : invtee.Invitee.Email));
                    if (invtee.AccessType != null)
                        sb.Append((string.IsNullOrEmpty(invtee.AccessType.Tag) ? string.Empty : invtee.AccessType.Tag));
                }
            }
        }
        return sb.ToString();
    }

    public static string NormalizePath(this string filePath)
    {
        if (filePath == null)
            throw new ArgumentNullException(nameof(filePath));

        // Example: "a/b/" has no prefix, so the result is the prefix plus "a/b". A path that
        // already has the prefix only loses its trailing slashes.
        if(!filePath.StartsWith(StringTable.jh(-1059226033)))
            return StringTable.jh(-1059226033) + filePath.TrimEnd('/');

        return filePath.TrimEnd('/');
    }

    public static List<AclItem> RemoveRoleAcls(this List<AclItem> acls)
    {
        // RemoveAll changes the list passed in and returns that same instance; a null list comes
        // back as null.
        acls?.RemoveAll(x => StringTable.jh(-1059225996).Equals(x.Role));
        return acls;
    }
}

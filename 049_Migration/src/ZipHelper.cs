using mireza.Common;

using ICSharpCode.SharpZipLib.Zip;

using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Helpers for SharpZip Classes
/// </summary>
internal static class ZipHelper
{
    /// <summary>
    /// Determines whether this instance any mail entry.
    /// </summary>
    /// <param name="zip">The zip.</param>
    /// <returns><c>true</c> if the specified zip has any mail entry; otherwise, <c>false</c>.</returns>
    /// <exception cref="System.ArgumentNullException">zip</exception>
    public static bool ContainsSpecialEntry(ZipFile zip)
    {
        ThrowIf.Argument.IsNull(zip, nameof(zip));

        var hasMail = false;
        // Stops at the first matching entry, so an archive with many mails is not fully scanned.
        foreach (ZipEntry item in zip)
        {
            if (IsSpecialEntry(item))
            {
                hasMail = true;
                break;
            }
        }

        return hasMail;
    }

    /// <summary>
    /// Determines whether this instance is mail entry.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <returns><c>true</c> if the specified entry is a mail entry; otherwise, <c>false</c>.</returns>
    /// <exception cref="System.ArgumentNullException">entry</exception>
    public static bool IsSpecialEntry(ZipEntry entry)
    {
        ThrowIf.Argument.IsNull(entry, nameof(entry));

        // Both checks ignore case, so "takeout/mail/x.MBOX" counts as a mail entry.
        return entry.Name.StartsWith("Takeout/Mail/", StringComparison.OrdinalIgnoreCase) && entry.Name.EndsWith(".mbox", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Determines whether this instance any employee picture entry.
    /// </summary>
    /// <param name="zip">The zip.</param>
    /// <returns><c>true</c> if the specified zip any employee picture entry; otherwise, <c>false</c>.</returns>
    /// <exception cref="System.ArgumentNullException">zip.</exception>
    public static bool ContainsFolderEntry(ZipFile zip)
    {
        ThrowIf.Argument.IsNull(zip, nameof(zip));

        var hasMail = false;

        foreach (ZipEntry item in zip)
        {
            if (IsFolderEntry(item))
            {
                hasMail = true;
                break;
            }
        }

        return hasMail;
    }

    /// <summary>
    /// Determines whether this instance is employee entry.
    /// </summary>
    /// <param name="entry">The zip edntry.</param>
    /// <returns><c>true</c> if the specified entry is an employee picture; otherwise, <c>false</c>.</returns>
    /// <exception cref="System.ArgumentNullException">entry</exception>
    public static bool IsFolderEntry(ZipEntry entry)
    {
        ThrowIf.Argument.IsNull(entry, nameof(entry));

        return entry.Name.StartsWith("Takeout/Employee Pictures/", StringComparison.OrdinalIgnoreCase);
    }

    public static string StripEntryPrefix(string name)
    {
        ThrowIf.Argument.IsNull(name, nameof(name));

        // This check is case-sensitive, unlike IsSpecialEntry, so a name accepted there with other
        // casing is returned unchanged here.
        if (false == name.StartsWith("Takeout/Mail/"))
        {
            return name;
        }

        // Replace removes every occurrence, not only the leading one:
        // "Takeout/Mail/a/Takeout/Mail/b.mbox" becomes "a/b.mbox".
        var result = name.Replace("Takeout/Mail/", string.Empty);

        return result;
    }

    /// <summary>
    /// Gets ALL Directories / Paths from the ZipFile in order to process them sequentially
    /// </summary>
    /// <param name="zip">The zip.</param>
    /// <returns>HashSet to store all directories only once.</returns>
    /// <exception cref="System.ArgumentNullException">zip</exception>
    public static HashSet<string> GetFolderPaths(ZipFile zip)
    {
        ThrowIf.Argument.IsNull(zip, nameof(zip));

        var result = new HashSet<string>();

        foreach (ZipEntry item in zip)
        {
            if (!IsFolderEntry(item))
            {
                continue;
            }

            // IsFolderEntry ignores case but this test does not, so an entry passing the filter
            // with other casing adds no paths.
            if (item.Name.StartsWith("Takeout/Employee Pictures/"))
            {
                var path = item.Name.Replace("Takeout/Employee Pictures/", string.Empty);

                ExtracPaths(path, result);
            }
        }

        return result;
    }

    /// <summary>
    /// Extracs the paths.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="result">The result.</param>
    private static void ExtracPaths(string path, HashSet<string> result)
    {
        // Splits a relative entry path into all of its ancestor folders and adds each one once to
        // the set.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        StringBuilder temp;

        var lastSlashChar = path.LastIndexOf('/');

        // A path with no slash is a file at the root and contributes no folder.
        if (lastSlashChar == -1)
        {
            return;
        }

        // The last segment is dropped as the file name; a trailing slash on a directory entry
        // drops only an empty segment.
        var pathOnly = path.Substring(0, lastSlashChar);

        if (string.IsNullOrEmpty(pathOnly))
        {
            return;
        }

        var parts = pathOnly.Split(new[] { '/' });

        if (parts.Length == 0)
        {
            return;
        }

        temp = new StringBuilder();

        // Builds each prefix cumulatively: "a/b/c.jpg" adds "a" and then "a/b".
        foreach (var item in parts)
        {
            if (temp.Length <= 0)
            {
                temp.Append(item);
            }
            else
            {
                temp.Append("/" + item);
            }

            // The HashSet ignores prefixes already added by earlier entries.
            result.Add(temp.ToString());
        }
    }
}

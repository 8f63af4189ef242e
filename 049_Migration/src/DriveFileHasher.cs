/*
 * Builds a repeatable fingerprint of a Drive v2 file by joining its title, description, UTC
 * modification ticks and parent IDs into one string and hashing it with StringUtil.SHA1.
 */
using Google.Apis.Drive.v2.Data;
using File = Google.Apis.Drive.v2.Data.File;
using System.Linq;
using System.Text;

internal static class DriveFileHasher
{
    public static string ComputeFileHash(this File file)
    {
        var uniqueFileId = new StringBuilder();

        uniqueFileId.Append(file.Title);
        uniqueFileId.Append(file.Description);

        uniqueFileId.Append(file.ModifiedDateDateTimeOffset?.UtcDateTime.Ticks ?? 0L);

        // Parents are sorted, so their listed order never changes the hash; a root parent counts
        // as "ROOT", and parents without an Id are dropped.
        uniqueFileId.Append(file.Parents == null ? string.Empty : string.Concat(file.Parents.Where(p => p.Id != null).Select(p => p.IsRoot.HasValue && p.IsRoot.Value ? "ROOT" : p.Id).OrderBy(p => p)));

        return mireza.Common.StringUtil.SHA1(uniqueFileId.ToString());
    }
}

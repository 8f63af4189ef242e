using System.Linq;
using Google.Apis.Drive.v2.Data;
using File = Google.Apis.Drive.v2.Data.File;
using mireza.Common;

/// <summary>
/// Extension that reduces drive file metadata to a hash so copies of the same file can be
/// recognised without comparing contents.
/// </summary>
internal static class FileHashExtensions
{
	/// <summary>
	///   Computes a signature from the metadata of a drive file.
	/// </summary>
	/// <param name="e"> The file's metadata. </param>
	/// <returns> A signature that identifies the contents of this drive file. </returns>
	/// <remarks>
	///   Two files get the same signature if they have the same title, description,
	///   date of last modification and the same list of parents sorted alphanumerically.
	/// </remarks>
	public static string ComputeFingerprint(this File e)
	{
		var s = new System.Text.StringBuilder();
		s.Append(e.Title);
		s.Append(e.Description);
		// A missing modification date contributes 0, so files lacking a date compare equal on this
		// part.
		s.Append(e.ModifiedDate?.Ticks ?? 0);
		// Parents without an id are dropped and the rest are sorted, so parent order returned by
		// the service does not change the hash.
		s.Append(e.Parents == null
			? string.Empty
			: string.Concat(e.Parents
				.Where(e0 => e0.Id != null)
				.Select(e0 => e0.IsRoot != null && e0.IsRoot.Value ? StringResolver.GetString(1460005081).ToUpper() : e0.Id)
				.OrderBy(e0 => e0)));
		return StringUtil.SHA1(s.ToString());
	}
}

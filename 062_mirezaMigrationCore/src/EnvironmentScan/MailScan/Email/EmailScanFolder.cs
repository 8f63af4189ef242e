using System;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Email
{
	/// <summary>
	/// A folder or label that a scanned message is filed in. Two entries with the same Key are one
	/// folder, so a message filed twice under the same folder counts it once.
	/// </summary>
	public class EmailScanFolder : IEquatable<EmailScanFolder>
	{
		public string Key { get; set; }

		public string Name { get; set; }

		public bool IsSubFolderOfInbox { get; set; }

		public bool IsReserved { get; set; }

		public bool IsShared { get; set; }

		public bool Equals(EmailScanFolder other)
		{
			return other != null && string.Equals(Key, other.Key, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as EmailScanFolder);
		}

		public override int GetHashCode()
		{
			return Key == null ? 0 : StringComparer.Ordinal.GetHashCode(Key);
		}
	}
}

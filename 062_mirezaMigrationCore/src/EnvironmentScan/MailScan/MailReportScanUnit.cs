/*
 * A flat row of the mail report describing one mailbox. Counts are stored as longs, and dates and
 * sizes as strings, so whoever fills the row chooses the text format. The row does no checking or
 * derivation of its own: AverageSize and the folder counts are stored exactly as given. A new
 * instance holds null strings, zero counts and false.
 */
namespace mireza.Migration.Core.EnvironmentScan.MailScan
{
	public class MailReportScanUnit
	{
		private string _user;
		private long _totalEmails;
		private long _totalArchived;
		private long _totalEncrypted;
		/// <summary>
		/// The dates and sizes are kept as text, so this row does no date or size arithmetic.
		/// </summary>
		private string _oldestItem;
		private string _newestItem;
		private string _totalSize;
		private string _totalAttSize;
		private string _averageSize;
		/// <summary>
		/// A count here, whereas UserEmailStatistics keeps a list of folders under the same name.
		/// </summary>
		private long _labelsOrFolders;
		private long _reserved;
		private long _shared;
		private long _multipleFolders;
		private long _folderundeInbox;
		private string _mType;
		private bool _hasArchive;

		public MailReportScanUnit()
		{
		}

		/// <summary>
		/// The report's name column, stored in _user.
		/// </summary>
		public string Name
		{
			get
			{
				return this._user;
			}
			set
			{
				this._user = value;
			}
		}

		public long TotalEmails
		{
			get
			{
				return this._totalEmails;
			}
			set
			{
				this._totalEmails = value;
			}
		}

		public long TotalArchived
		{
			get
			{
				return this._totalArchived;
			}
			set
			{
				this._totalArchived = value;
			}
		}

		public long TotalEncrypted
		{
			get
			{
				return this._totalEncrypted;
			}
			set
			{
				this._totalEncrypted = value;
			}
		}

		public string OldestItem
		{
			get
			{
				return this._oldestItem;
			}
			set
			{
				this._oldestItem = value;
			}
		}

		public string NewestItem
		{
			get
			{
				return this._newestItem;
			}
			set
			{
				this._newestItem = value;
			}
		}

		public string TotalSize
		{
			get
			{
				return this._totalSize;
			}
			set
			{
				this._totalSize = value;
			}
		}

		public string TotalAttachmentSize
		{
			get
			{
				return this._totalAttSize;
			}
			set
			{
				this._totalAttSize = value;
			}
		}

		/// <summary>
		/// Stored as given and never computed from TotalSize and TotalEmails, so it can disagree
		/// with them.
		/// </summary>
		public string AverageSize
		{
			get
			{
				return this._averageSize;
			}
			set
			{
				this._averageSize = value;
			}
		}

		public long LabelsOrFolders
		{
			get
			{
				return this._labelsOrFolders;
			}
			set
			{
				this._labelsOrFolders = value;
			}
		}

		public long ReservedLabelsOrFolders
		{
			get
			{
				return this._reserved;
			}
			set
			{
				this._reserved = value;
			}
		}

		public long SharedLabelsOrFolders
		{
			get
			{
				return this._shared;
			}
			set
			{
				this._shared = value;
			}
		}

		/// <summary>
		/// On UserEmailStatistics the total of this name counts items filed under more than one
		/// folder or label.
		/// </summary>
		public long MultipleLabelsOrFolders
		{
			get
			{
				return this._multipleFolders;
			}
			set
			{
				this._multipleFolders = value;
			}
		}

		public long FoldersUnderInbox
		{
			get
			{
				return this._folderundeInbox;
			}
			set
			{
				this._folderundeInbox = value;
			}
		}

		/// <summary>
		/// Stored as text. Nothing here checks the value.
		/// </summary>
		public string MailboxType
		{
			get
			{
				return this._mType;
			}
			set
			{
				this._mType = value;
			}
		}

		public bool HasArchiveMailbox
		{
			get
			{
				return this._hasArchive;
			}
			set
			{
				this._hasArchive = value;
			}
		}
	}
}

/*
 * Holds one user's mail totals as a settable snapshot, filled either field by field or from an
 * EmailScanStatisticsEntity. OldestItem and NewestItem are readonly and are set only by the entity
 * constructor, so the parameterless constructor leaves them null. AverageSize, the three folder
 * counts and ScanStatus are worked out again on every read from the stored fields, LabelsOrFolders
 * and Errors. The entity constructor fills neither list, so the folder counts read 0 and the
 * status depends only on TotalEmails until a caller supplies them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core.EnvironmentScan.MailScan.Stats;
using mireza.Migration.Core.EnvironmentScan.Statistics.Mail;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Email
{
	public class UserEmailStatistics
	{
		private string itemKey;

		private string user;

		private long totalEmails;

		private long archived;

		private long encrypted;

		private readonly DateTime? oldestItem;

		private readonly DateTime? newestItem;

		private long totalSize;

		private long totalAttachmentSize;

		private IList<EmailScanFolder> labelsOrFolders = new List<EmailScanFolder>();

		private long multipleFolders;

		/// <summary>
		/// A public field that neither constructor sets, so it stays 0 unless a caller assigns it.
		/// </summary>
		public int UserLevelErrors;

		private List<string> errors = new List<string>();

		private string mailboxType;
		private bool hasArchiveMailbox;

		public UserEmailStatistics()
		{

		}
		/// <summary>
		/// ItemKey comes from the entity's Id and User from its UserId. AttachmentsSize goes into
		/// TotalAttachmentSize.
		/// </summary>
		public UserEmailStatistics(EmailScanStatisticsEntity entity)
		{
			this.ItemKey = entity.Id;
			this.User = entity.UserId;
			this.TotalEmails = entity.TotalEmails;
			this.Archived = entity.Archived;
			this.Encrypted = entity.Encrypted;
			this.oldestItem = entity.OldestItem;
			this.newestItem = entity.NewestItem;
			this.TotalSize = entity.TotalSize;
			this.MultipleLabelsOrFolders = entity.MultipleLabelsOrFolders;
			this.MailboxType = entity.MailboxType;
			this.HasArchiveMailbox = entity.HasArchiveMailbox;
			this.TotalAttachmentSize = entity.AttachmentsSize;
		}

		public string ItemKey
		{
			get
			{
				return this.itemKey;
			}
			set
			{
				this.itemKey = value;
			}
		}

		public string User
		{
			get
			{
				return this.user;
			}
			set
			{
				this.user = value;
			}
		}

		public long TotalEmails
		{
			get
			{
				return this.totalEmails;
			}
			set
			{
				this.totalEmails = value;
			}
		}

		public long Archived
		{
			get
			{
				return this.archived;
			}
			set
			{
				this.archived = value;
			}
		}

		public long Encrypted
		{
			get
			{
				return this.encrypted;
			}
			set
			{
				this.encrypted = value;
			}
		}

		public DateTime? OldestItem
		{
			get { return this.oldestItem; }
		}

		public DateTime? NewestItem
		{
			get { return this.newestItem; }
		}

		public long TotalSize
		{
			get
			{
				return this.totalSize;
			}
			set
			{
				this.totalSize = value;
			}
		}

		public long TotalAttachmentSize
		{
			get { return this.totalAttachmentSize; }
			set { this.totalAttachmentSize = value; }
		}

		/// <summary>
		/// The multiply by 1.00 makes this double division: TotalSize 10 with TotalEmails 4 gives
		/// 2.5, not 2. Zero emails gives 0 instead of dividing by zero.
		/// </summary>
		public double AverageSize
		{
			get
			{
				if (this.TotalEmails == 0)
				{
					return 0;
				}

				return this.TotalSize * 1.00 / this.TotalEmails;
			}
		}

		public IList<EmailScanFolder> LabelsOrFolders
		{
			get
			{
				return this.labelsOrFolders;
			}
			// Assigning null here makes the three folder counts below throw when they are read.
			set
			{
				this.labelsOrFolders = value;
			}
		}

		public long MultipleLabelsOrFolders
		{
			get { return this.multipleFolders; }
			set { this.multipleFolders = value; }
		}

		/// <summary>
		/// Each flag is counted separately, so a folder that is both reserved and shared adds to
		/// both counts.
		/// </summary>
		public long FoldersUnderInbox
		{
			get { return this.LabelsOrFolders.LongCount(o => o.IsSubFolderOfInbox); }
		}

		public long ReservedLabelsOrFolders
		{
			get { return this.LabelsOrFolders.LongCount(o => o.IsReserved); }
		}

		public long SharedLabelsOrFolders
		{
			get { return this.LabelsOrFolders.LongCount(o => o.IsShared); }
		}

		/// <summary>
		/// ScanStatus reads Errors.Count, so replacing this with null makes ScanStatus throw.
		/// </summary>
		public List<string> Errors
		{
			get { return this.errors; }
			set { this.errors = value; }
		}

		/// <summary>
		/// Four outcomes: errors with items gives "SUCCESS with errors", errors without items gives
		/// "FAILED", items without errors gives "SUCCESS", and neither gives "NO ITEMS".
		/// </summary>
		public string ScanStatus
		{
			get
			{
				if (this.Errors.Count > 0)
				{
					if (this.TotalEmails > 0)
					{
						return "SUCCESS with errors";
					}
					return "FAILED";
				}

				if (this.TotalEmails > 0)
				{
					return "SUCCESS";
				}

				return "NO ITEMS";
			}
		}

		public string MailboxType
		{
			get
			{
				return this.mailboxType;
			}
			set
			{
				this.mailboxType = value;
			}
		}

		public bool HasArchiveMailbox
		{
			get
			{
				return this.hasArchiveMailbox;
			}
			set
			{
				this.hasArchiveMailbox = value;
			}
		}
	}

}

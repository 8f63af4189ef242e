/*
 * Keeps one user's running mail totals while a scan is in progress, keyed by the ItemToScan it was
 * built from. Every counter is a LongStat or DateTimeStat created once and exposed through a
 * get-only property, so callers update those objects in place and never swap them out. Folders and
 * user-level errors are held in concurrent collections, which several threads may add to.
 * AverageSize and the folder counts are worked out on each read from whatever those holders
 * contain at that moment.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Concurrent;
using System.Linq;
using mireza.Migration.Core.EnvironmentScan.MailScan.Stats;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Email
{
	public class UserEmailStats : IUserStats
	{
		private readonly Guid itemKey;
		private readonly string user;

		private readonly LongStat totalEmails = new LongStat();

		private readonly LongStat archived = new LongStat();

		private readonly LongStat encrypted = new LongStat();

		private readonly DateTimeStat oldestItem = new DateTimeStat();

		private readonly DateTimeStat newestItem = new DateTimeStat();

		private readonly LongStat totalSize = new LongStat();

		/// <summary>
		/// Each distinct key counts once in the folder totals below, so the equality of
		/// EmailScanFolder decides what counts as a duplicate.
		/// </summary>
		private readonly ConcurrentDictionary<EmailScanFolder, LongStat> labelsOrFolders = new ConcurrentDictionary<EmailScanFolder, LongStat>();

		private readonly LongStat multipleFolders = new LongStat();

		private readonly ConcurrentBag<string> userLevelErrors = new ConcurrentBag<string>();

		public UserEmailStats(ItemToScan item)
		{
			this.itemKey = item.ItemKey;
			this.user = item.ExportUserName;
		}

		public Guid ItemKey
		{
			get { return this.itemKey; }
		}

		public string User
		{
			get { return this.user; }
		}

		public LongStat TotalEmails
		{
			get { return this.totalEmails; }
		}

		public LongStat Archived
		{
			get { return this.archived; }
		}

		public LongStat Encrypted
		{
			get { return this.encrypted; }
		}

		public DateTimeStat OldestItem
		{
			get { return this.oldestItem; }
		}

		public DateTimeStat NewestItem
		{
			get { return this.newestItem; }
		}

		public LongStat TotalSize
		{
			get { return this.totalSize; }
		}


		public double AverageSize
		{
			get
			{
				// Count and size are read one after the other, so under concurrent updates the
				// average may mix values taken at different moments.
				var count = this.TotalEmails.Value;
				var size = this.TotalSize.Value;

				if (count == 0)
				{
					return 0;
				}

				return size * 1.00 / count;
			}
		}

		public ConcurrentDictionary<EmailScanFolder, LongStat> LabelsOrFolders
		{
			get
			{
				return this.labelsOrFolders;
			}
		}

		public LongStat MultipleLabelsOrFolders
		{
			get { return this.multipleFolders; }
		}

		/// <summary>
		/// Enumerating a ConcurrentDictionary while other threads write to it does not throw, but
		/// it can count a state the dictionary never held as a whole.
		/// </summary>
		public long FoldersUnderInbox
		{
			get { return this.LabelsOrFolders.LongCount(o => o.Key.IsSubFolderOfInbox); }
		}

		public long ReservedLabelsOrFolders
		{
			get { return this.LabelsOrFolders.LongCount(o => o.Key.IsReserved); }
		}

		public long SharedLabelsOrFolders
		{
			get { return this.LabelsOrFolders.LongCount(o => o.Key.IsShared); }
		}

		public ConcurrentBag<string> Errors
		{
			get { return this.userLevelErrors; }
		}
	}
}

/*
 * Holds one user's running email totals during a scan: counters for emails, archived, encrypted
 * and size, the oldest and newest dates, a counter per folder or label, and error messages. The
 * aggregator writes to these stats, and the derived properties recompute their values on every
 * read.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core.EnvironmentScan.MailScan.Stats;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Email
{
    public class UserEmailStats
        : IUserStats
    {
        private readonly Guid _itemKey;
        private readonly string _user;
        private readonly LongStat _totalEmails = new LongStat();
        private readonly LongStat _archived = new LongStat();
        private readonly LongStat _encrypted = new LongStat();
        private readonly DateTimeStat _oldest = new DateTimeStat();
        private readonly DateTimeStat _newest = new DateTimeStat();
        private readonly LongStat _totalSize = new LongStat();
        /// <summary>
        /// One counter per distinct folder key, counting the emails filed under it. The number of
        /// keys is the user's folder total in the overall summary.
        /// </summary>
        private readonly ConcurrentDictionary<EmailScanFolder, LongStat> _labelsOrFolders = new ConcurrentDictionary<EmailScanFolder, LongStat>();
        private readonly LongStat _multipleLabelsOrFolders = new LongStat();
        private readonly ConcurrentBag<string> _errors = new ConcurrentBag<string>();

        public UserEmailStats(ItemToScan item)
        {
            _itemKey = item.ItemKey;
            _user = item.ExportUserName;
        }

        public Guid ItemKey => _itemKey;

        public string User => _user;

        public LongStat TotalEmails => _totalEmails;

        public LongStat Archived => _archived;

        public LongStat Encrypted => _encrypted;

        public DateTimeStat OldestItem => _oldest;

        public DateTimeStat NewestItem => _newest;

        public LongStat TotalSize => _totalSize;

        public double AverageSize
        {
            get
            {
                // Divides total bytes by the email count, reading the two one after the other. For
                // example, 3 emails totalling 300 bytes give 100. With no emails it returns 0
                // instead of dividing by zero.
                long emailCount = TotalEmails.Value;
                long size = TotalSize.Value;

                return emailCount == 0 ? 0 : ((double)size / emailCount);
            }
        }

        public ConcurrentDictionary<EmailScanFolder, LongStat> LabelsOrFolders => _labelsOrFolders;

        public LongStat MultipleLabelsOrFolders => _multipleLabelsOrFolders;

        /// <summary>
        /// Counts folder keys, not emails, whose folder is flagged as under the inbox. The two
        /// properties below count reserved and shared folders the same way.
        /// </summary>
        public long FoldersUnderInbox => LabelsOrFolders.LongCount(i => i.Key.IsSubFolderOfInbox);

        public long ReservedLabelsOrFolders => LabelsOrFolders.LongCount(i => i.Key.IsReserved);

        public long SharedLabelsOrFolders => LabelsOrFolders.LongCount(i => i.Key.IsShared);

        public ConcurrentBag<string> Errors => _errors;
    }
}

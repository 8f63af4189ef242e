/*
 * Per-user task counters, tied to the scanned item's key and export user name as copied at
 * construction. The counter and bag references never change, and their contents are updated
 * through LongStat and ConcurrentBag so that many threads can add at once.
 */
using System;
using System.Collections.Concurrent;
using mireza.Migration.Core.EnvironmentScan.MailScan.Stats;
using MelveVia.Grpc.Common.Models;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Tasks
{
    public class UserTaskStats : IUserStats
    {
        private readonly Guid itemKey;
        private readonly string user;
        private readonly LongStat totalTasks = new LongStat();
        private readonly LongStat complete = new LongStat();
        private readonly LongStat recurring = new LongStat();
        private readonly LongStat withAttachments = new LongStat();
        /// <summary>
        /// The bag has no order and can hold the same message more than once, and its Count feeds
        /// the aggregator's TotalErrors.
        /// </summary>
        private readonly ConcurrentBag<string> errors = new ConcurrentBag<string>();

        public UserTaskStats(ItemToScan item)
        {
            itemKey = item.ItemKey;
            user = item.ExportUserName;
        }

        public Guid ItemKey => itemKey;

        public string User => user;

        public LongStat TotalTasks => totalTasks;

        public LongStat Complete => complete;

        public LongStat Recurring => recurring;

        public LongStat WithAttachments => withAttachments;

        public ConcurrentBag<string> Errors => errors;
    }
}

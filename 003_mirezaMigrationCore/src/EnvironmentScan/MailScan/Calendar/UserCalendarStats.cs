/*
 * Running calendar totals for one scanned user: item count, historic count, earliest and latest
 * start time, and error messages. The key and user name are copied from ItemToScan at
 * construction. Counters are stat objects that the aggregator mutates in place; the getters always
 * return the same instances.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Concurrent;
using mireza.Migration.Core.EnvironmentScan.MailScan.Stats;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Calendar
{
    public class UserCalendarStats : IUserStats
    {
        private readonly Guid _itemKey;
        private readonly string _user;

        private readonly LongStat _totalItems = new LongStat();
        private readonly LongStat _historical = new LongStat();
        private readonly DateTimeStat _oldestItem = new DateTimeStat();
        private readonly DateTimeStat _newestItem = new DateTimeStat();
        private readonly ConcurrentBag<string> _errors = new ConcurrentBag<string>();

        public UserCalendarStats(ItemToScan item)
        {
            _itemKey = item.ItemKey;
            // Copied once, so later changes to the item's ExportUserName are not reflected in
            // User.
            _user = item.ExportUserName;            
        }

        public Guid ItemKey => _itemKey;

        public string User => _user;

        public LongStat TotalItems => _totalItems;

        public LongStat Historical => _historical;

        public DateTimeStat OldestItem => _oldestItem;

        public DateTimeStat NewestItem => _newestItem;

        /// <summary>
        /// The number of messages here adds to TotalErrors in the aggregator's overall stats.
        /// </summary>
        public ConcurrentBag<string> Errors => _errors;
    }
}

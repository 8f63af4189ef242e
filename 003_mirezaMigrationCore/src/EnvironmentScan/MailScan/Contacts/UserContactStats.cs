/*
 * Running contact totals for one scanned user: the contact count, how many have pictures or
 * attachments, and error messages. The key and export user name are copied from ItemToScan when
 * the object is built. The aggregator changes counters through the returned stat objects, whose
 * references never change.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Concurrent;
using mireza.Migration.Core.EnvironmentScan.MailScan.Stats;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Contacts
{
    public class UserContactStats : IUserStats
    {
        private readonly Guid _itemKey;
        private readonly string _user;

        private readonly LongStat _totalContacts = new LongStat();
        private readonly LongStat _withPicture = new LongStat();
        private readonly LongStat _withAttachments = new LongStat();

        private readonly ConcurrentBag<string> _errors = new ConcurrentBag<string>();

        public UserContactStats(ItemToScan item)
        {
            _itemKey = item.ItemKey;
            // A snapshot of ExportUserName, which may be null.
            _user = item.ExportUserName;            
        }

        public Guid ItemKey => _itemKey;

        public string User => _user;

        public LongStat TotalContacts => _totalContacts;

        public LongStat WithPicture => _withPicture;

        public LongStat WithAttachments => _withAttachments;

        /// <summary>
        /// The error count comes from the number of messages here.
        /// </summary>
        public ConcurrentBag<string> Errors => _errors;
    }
}

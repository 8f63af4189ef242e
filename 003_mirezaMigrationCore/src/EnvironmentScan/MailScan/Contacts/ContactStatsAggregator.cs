/*
 * Collects contact scan results per user and folds them into totals. Append and the user-specific
 * TrackError find or create a UserContactStats under the item's key in a concurrent dictionary and
 * update it. The TrackError overload without a user only bumps a shared counter. OverallStats
 * recalculates all sums each time it is read.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Concurrent;
using System.Linq;
using mireza.Migration.Core.EnvironmentScan.MailScan.Stats;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Contacts
{
    public class ContactStatsAggregator:IContactStatsAggregator
    {

        /// <summary>
        /// Errors not tied to a user. It counts them and does not keep the text.
        /// </summary>
        private readonly LongStat _errors = new LongStat();

        private readonly ConcurrentDictionary<Guid, UserContactStats> _userStats =
            new ConcurrentDictionary<Guid, UserContactStats>();
        
        public ContactStatsAggregator()
        {
        }

        public void Append(ItemToScan user, System.Collections.Generic.IEnumerable<ContactScanItem> items)
        {
            // A null batch leaves no user entry. An empty batch creates one with zeros.
            if (items == null) return;

            // If the key exists, the existing entry is kept and the freshly built one is
            // discarded, so later batches for the same user add to the earlier counts.
            var userStats = UserStats.GetOrAdd(user.ItemKey, new UserContactStats(user));

            foreach (var item in items)
            {


                userStats.TotalContacts.Increment();
                // A contact with both a picture and attachments is counted in both tallies, so the
                // two totals can overlap.
                userStats.WithPicture.IncrementIf(() => item.HasPicture);
                userStats.WithAttachments.IncrementIf(() => item.HasAttachments);

            }
        }

        public void TrackError(string errorMessage)
        {
            _errors.Increment();
        }

        public void TrackError(ItemToScan user, string errorMessage)
        {
            UserStats.GetOrAdd(user.ItemKey, new UserContactStats(user)).Errors.Add(errorMessage);
        }
        /// <summary>
        /// For example, user A has 8 contacts, 3 with pictures, 1 with attachments and 2 error
        /// messages, user B has 4 contacts, 1 with a picture, and there is 1 error without a user.
        /// The result is 12 contacts, 4 with pictures, 1 with attachments and 3 errors.
        /// </summary>
        public ContactStats OverallStats
        {
            get
            {

                var overallStats = new ContactStats
                {
                    TotalContacts = UserStats.Values.Sum(i => i.TotalContacts.Value),
                    TotalWithPicture = UserStats.Values.Sum(i => i.WithPicture.Value),
                    TotalWithAttachment = UserStats.Values.Sum(i => i.WithAttachments.Value),
                    TotalErrors = _errors.Value + UserStats.Values.Sum(i => i.Errors.Count)
                };

                return overallStats;
            }
        }

        /// <summary>
        /// Returns the live dictionary, so callers can read entries while scanning continues and
        /// can also change them.
        /// </summary>
        public ConcurrentDictionary<Guid, UserContactStats> UserStats => _userStats;
        
    }
}

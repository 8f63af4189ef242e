/*
 * Collects per-user email statistics during a scan and rolls them up into one summary. Each user
 * gets a UserEmailStats record keyed by ItemKey, created on the first Append or the first
 * user-level error. Append updates that record for every item, and TrackError records failures.
 * OverallStats sums over all records at the moment it is read. Errors not tied to a user go to a
 * separate counter, which is added into the error total.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core.EnvironmentScan.MailScan.Stats;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Email
{
    public class EmailStatsAggregator
        : IEmailStatsAggregator
    {
        private readonly Configuration _configuration;
        private readonly LongStat _nonUserErrors = new LongStat();
        /// <summary>
        /// Keyed by the user's ItemKey. This same dictionary instance is handed out through
        /// UserStats.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, UserEmailStats> _userStats = new ConcurrentDictionary<Guid, UserEmailStats>();


        public EmailStatsAggregator(Configuration configuration)
        {
            _configuration = configuration;
        }


        public void Append(ItemToScan user, System.Collections.Generic.IEnumerable<EmailScanItem> items)
        {
            // A null item list leaves no record for the user, while an empty list still creates
            // one with zero counts.
            if (items == null) return;

            // The new record is built on every call but only stored when the key is absent, so the
            // first record created for a user is the one that stays.
            UserEmailStats userRecord = UserStats.GetOrAdd(user.ItemKey, new UserEmailStats(user));
            foreach (var item in items)
            {
                userRecord.TotalEmails.Increment();
                userRecord.Archived.IncrementIf(() => item.IsArchived);
                userRecord.Encrypted.IncrementIf(() => item.IsEncrypted);

                userRecord.OldestItem.ReplaceIfEarlier(item.Date);
                userRecord.NewestItem.ReplaceIfLater(item.Date);
                userRecord.TotalSize.Add(item.Size);

                // An email filed in three folders adds one here and one to each of the three
                // folder counters below.
                userRecord.MultipleLabelsOrFolders.IncrementIf(() => item.FoldersOrLabels.Count > 1);
                foreach (var label in item.FoldersOrLabels)
                {
                    userRecord.LabelsOrFolders.GetOrAdd(label, i => new LongStat()).Increment();
                }
            }
        }

        public EmailStats OverallStats
        {
            get
            {
                // TotalFolders adds up each user's count of distinct folder keys, so a folder seen
                // under two users counts twice. From and To come from the configuration, not from
                // the scanned item dates.
                return new EmailStats
                {
                    From = _configuration.EmailFromDate,
                    To = _configuration.EmailToDate,
                    TotalEmails = UserStats.Values.Sum(i => i.TotalEmails.Value),
                    TotalFolders = UserStats.Values.Sum(i => i.LabelsOrFolders.Count),
                    TotalSizeBytes = UserStats.Values.Sum(i => i.TotalSize.Value),
                    TotalErrors = _nonUserErrors.Value + UserStats.Values.Sum(i => i.Errors.Count)
                };
            }
        }


        public ConcurrentDictionary<Guid, UserEmailStats> UserStats
        {
            get
            {
                return _userStats;
            }
        }


        public void TrackError(string errorMessage)
        {
            _nonUserErrors.Increment();
        }

        /// <summary>
        /// Uses the same get-or-create step as Append, so a user whose scan failed before any items
        /// were appended still gets a record holding the message.
        /// </summary>
        public void TrackError(ItemToScan user, string errorMessage)
        {
            UserStats.GetOrAdd(user.ItemKey, new UserEmailStats(user)).Errors.Add(errorMessage);
        }
    }
}

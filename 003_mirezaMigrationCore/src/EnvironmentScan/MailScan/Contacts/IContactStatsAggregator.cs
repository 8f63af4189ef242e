using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models; // for ItemToScan

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Contacts
{
    /// <summary>
    /// Collects the contact statistics of the scanned users (the members ContactStatsAggregator has).
    /// </summary>
    public interface IContactStatsAggregator
    {
        void Append(ItemToScan user, IEnumerable<ContactScanItem> items);

        void TrackError(string errorMessage);

        void TrackError(ItemToScan user, string errorMessage);

        ContactStats OverallStats { get; }

        ConcurrentDictionary<Guid, UserContactStats> UserStats { get; }
    }
}

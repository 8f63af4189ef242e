/*
 * Mutable record of migration figures for one domain: throughput averages, total and per-platform
 * counts, success and completion percentages, creation and last-migration times, and lists of
 * source and destination types. Every property only reads or writes its backing field, with no
 * checks.
 */
using System.Collections.Generic;

namespace PoweredBy.Web.Models.DomainStatistics
{
    public class DomainInfo
    {
        private double _averageItemsSec;
        private double _averageKbSec;
        private int _count;
        /// <summary>
        /// The per-platform counts are separate fields, and nothing here ties their sum to Count.
        /// </summary>
        private int _countGoogle;
        private int _countGoogleVault;
        private int _countOffice365;
        private int _countExchangeOnlineArchive;
        private string _country;
        /// <summary>
        /// Created and LastMigration are long values rather than DateTime, so the caller that fills
        /// them decides their unit.
        /// </summary>
        private long _created;
        /// <summary>
        /// No constructor creates the type lists, so they are null until a caller assigns them.
        /// </summary>
        private List<string> _destinationTypes;
        private string _friendlyName;
        /// <summary>
        /// The percentages are plain doubles with no range check, so values outside 0 to 100 are
        /// not rejected.
        /// </summary>
        private double _itemSuccessPercentage;
        private long _lastMigration;
        private int _maxCount;
        private double _percentageCompletion;
        private List<string> _sourceTypes;
        private string _name;

        public double AverageItemsSec { get => _averageItemsSec; set => _averageItemsSec = value; }
        public double AverageKbSec { get => _averageKbSec; set => _averageKbSec = value; }
        public int Count { get => _count; set => _count = value; }
        public int CountGoogle { get => _countGoogle; set => _countGoogle = value; }
        public int CountGoogleVault { get => _countGoogleVault; set => _countGoogleVault = value; }
        public int CountOffice365 { get => _countOffice365; set => _countOffice365 = value; }
        public int CountExchangeOnlineArchive { get => _countExchangeOnlineArchive; set => _countExchangeOnlineArchive = value; }
        public string Country { get => _country; set => _country = value; }
        public long Created { get => _created; set => _created = value; }
        public List<string> DestinationTypes { get => _destinationTypes; set => _destinationTypes = value; }
        public string FriendlyName { get => _friendlyName; set => _friendlyName = value; }
        public double ItemSuccessPercentage { get => _itemSuccessPercentage; set => _itemSuccessPercentage = value; }
        public long LastMigration { get => _lastMigration; set => _lastMigration = value; }
        public int MaxCount { get => _maxCount; set => _maxCount = value; }
        public double PercentageCompletion { get => _percentageCompletion; set => _percentageCompletion = value; }
        public List<string> SourceTypes { get => _sourceTypes; set => _sourceTypes = value; }
        public string Name { get => _name; set => _name = value; }
    }
}

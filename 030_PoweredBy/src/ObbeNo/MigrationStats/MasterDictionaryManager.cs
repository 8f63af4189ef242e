/*
 * Keeps an in-memory index from item keys to their size and the file offset of that size, split
 * across 1000 inner dictionaries chosen by key modulo 1000. Initialise must run before the other
 * members: it reads the MasterMigrationDictionaryDisabled app setting and builds the buckets. When
 * disabled, ContainsKey, Add, UpdateSize and Count return false, do nothing or return zero.
 * FileCorrupt is only a flag stored for callers such as the file writer.
 */
using System;
using System.Collections.Generic;
using PoweredBy.MigrationStats.Interfaces;
using NLog;
using System.Configuration;

namespace PoweredBy.MigrationStats
{
    public class MasterDictionaryManager: IMasterDictionaryManager
    {
        private Dictionary<long, Dictionary<long, MigratedItemInfo>> _masterDictionary;

        private static readonly NLog.Logger _logger = LogManager.GetLogger("MasterDictionaryManager");

        /// <summary>
        /// Added to the caller's per-bucket hint to give each inner dictionary its initial
        /// capacity.
        /// </summary>
        private static readonly int _maxExpectedItemsPerDomain = 10000;
        private static readonly int _buckets = 1000;

        public bool FileCorrupt { get; set; }
        public bool Disabled { get; set; }

        public MasterDictionaryManager()
        {
        }

        public void Initialise(int itemsPerBucket = 0)
        {
            SetDisableFlag();
            // The outer dictionary is recreated on every call, so re-initialising drops all keys
            // added before; when disabled it stays empty.
            _masterDictionary = new Dictionary<long, Dictionary<long, MigratedItemInfo>>();

            if (Disabled)
            {
                return;
            }

            // Example: itemsPerBucket 5 gives each of the 1000 buckets an initial capacity of
            // 10005.
            var defaultSize = itemsPerBucket + _maxExpectedItemsPerDomain;
            _logger.Debug("Initialising reading buckets {buckets} with count {count}", _buckets, defaultSize);

            for (int i = 0; i < _buckets; i++)
            {
                _masterDictionary.Add(i, new Dictionary<long, MigratedItemInfo>(defaultSize));
            }
        }
        
        public bool ContainsKey(long key)
        {
            if (Disabled)
            {
                return false;
            }

            var index = CalculateKey(key);
            return _masterDictionary[index].ContainsKey(key);
        }

        public void Add(long key, long size, long sizePosition)
        {
            if (Disabled)
            {
                return;
            }

            var index = CalculateKey(key);
            // Dictionary.Add throws on a duplicate key; the file writer catches that and removes
            // the record it just appended.
            _masterDictionary[index].Add(key, new MigratedItemInfo { Size = size, SizePosition = sizePosition });
        }

        public void UpdateSize(long key, long size)
        {
            if (Disabled)
            {
                return;
            }

            var index = CalculateKey(key);
            // The indexer throws KeyNotFoundException for a key that was never added.
            _masterDictionary[index][key].Size = size;
        }

        public int Count()
        {
            if (Disabled)
            {
                return 0;
            }

            int count = 0;
            for (int i = 0; i < _buckets; i++)
            {
                // Loops over all _buckets indexes, so every bucket must exist, which Initialise
                // ensures when not disabled.
                count += _masterDictionary[i].Count;
            }
            return count;
        }

        public MigratedItemInfo Get(long key)
        {
            var index = CalculateKey(key);
            return _masterDictionary[index][key];
        }

        /// <summary>
        /// Converts big number to fit into our bucket
        /// </summary>
        private long CalculateKey(long key)
        {
            // Math.Abs keeps negative keys in range: -1234 % 1000 is -234, giving bucket 234, the
            // same bucket as 1234.
            return Math.Abs(key % _buckets);
        }
        
        private void SetDisableFlag()
        {
            Disabled = false;
            try
            {
                // A missing or empty setting leaves Disabled false; a value bool.Parse rejects
                // lands in the catch, which also sets it false.
                var disabledValue = ConfigurationManager.AppSettings["MasterMigrationDictionaryDisabled"];
                if (!string.IsNullOrEmpty(disabledValue)) {
                    Disabled = bool.Parse(disabledValue);
                }

                if (Disabled)
                {
                    _logger.Warn("MasterDictionaryManager is disabled and no data will be written to file");
                }
                
            } catch (Exception ex) 
            {
                Disabled = false;
                _logger.Error(ex, "Can not read configuration value {key}, reverting to default of false.", "MasterMigrationDictionaryDisabled");
            }
        }
    }
}

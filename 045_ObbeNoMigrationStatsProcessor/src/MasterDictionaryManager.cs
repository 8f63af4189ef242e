/*
 * Keeps migrated items keyed by id in 1000 inner dictionaries, chosen by the id's remainder. Each
 * entry holds the item's size and the file offset of that size. Initialise must run before any
 * other member, because it creates the buckets, and calling it again discards all entries.
 */
using System;
using System.Collections.Generic;

using NLog;

using PoweredBy.MigrationStats.Processor.Interfaces;

namespace PoweredBy.MigrationStats.Processor
{
    public class MasterDictionaryManager : IMasterDictionaryManager
    {
        private const int BUCKET_COUNT = 1000;

        private static readonly Logger _logger = LogManager.GetLogger("MasterDictionaryManager");

        private Dictionary<long, Dictionary<long, MigratedItemInfo>> _master;

        public bool FileCorrupt { get; set; }

        public MasterDictionaryManager()
        {
        }

        /// <summary>
        /// itemsPerBucket is the expected load per bucket, as computed by the reader. For 2500
        /// items it is 3, which gives each bucket a capacity of 10003.
        /// </summary>
        public void Initialise(int itemsPerBucket = 0)
        {
            _master = new Dictionary<long, Dictionary<long, MigratedItemInfo>>();

            //a little overkill since we don't expect much variance in the distrubtion but keep our bases covered
            var bucketCapacity = itemsPerBucket + 10000;
            _logger.Debug("Initialising Master Dictionary for {0} Buckets. Initial Bucket Capacity: {1}", BUCKET_COUNT, bucketCapacity);

            for (int i = 0; i < BUCKET_COUNT; i++)
            {
                _master.Add(i, new Dictionary<long, MigratedItemInfo>(bucketCapacity));
            }
        }

        public bool ContainsKey(long key)
        {
            long bucket = GetBucket(key);
            return _master[bucket].ContainsKey(key);
        }

        /// <summary>
        /// Throws if the key already exists. The readers catch this to skip duplicate ids.
        /// </summary>
        public void Add(long key, long size, long sizePosition)
        {
            long bucket = GetBucket(key);
            _master[bucket].Add(key, new MigratedItemInfo { Size = size, SizePosition = sizePosition });
        }

        /// <summary>
        /// Both UpdateSize and Get throw KeyNotFoundException for an id that was never added.
        /// </summary>
        public void UpdateSize(long key, long size)
        {
            long bucket = GetBucket(key);
            _master[bucket][key].Size = size;
        }

        public int Count()
        {
            int count = 0;

            for (int i = 0; i < BUCKET_COUNT; i++)
            {
                count += _master[i].Count;
            }

            return count;
        }

        public MigratedItemInfo Get(long key)
        {
            long bucket = GetBucket(key);
            return _master[bucket][key];
        }

        /// <summary>
        /// Math.Abs keeps negative ids in range: -1234 % 1000 is -234, so the bucket is 234.
        /// Results always lie between 0 and 999.
        /// </summary>
        private long GetBucket(long key)
        {
            return Math.Abs(key % BUCKET_COUNT);
        }
    }
}

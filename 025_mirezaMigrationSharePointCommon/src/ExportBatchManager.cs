/*
 * Groups exported documents into batches bounded by a maximum total size and a maximum item count.
 * Each call to ProcessAllFileVersions either adds a document's size and count to an open batch or
 * opens a new batch under a fresh Guid key. Running totals live in memory, while each batch's
 * document ids go to a SQLite-backed dictionary under the same key. CompletedBatches hands out and
 * forgets batches that reached a limit, PartialBatches lists the rest without removing them, and
 * ClearBatches empties both stores.
 */
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;


namespace mireza.Migration.SharePoint.Common
{
    public class ExportBatchManager : IExportBatchManager
    {

        private static readonly Logger Log = LogManager.GetLogger("ExportBatchManager");
        public const string MIGRATION_API_IMPORT_BATCH = "MigrationApiImportBatch";

        /// <summary>
        /// Keys are batch Guid strings; values carry the running Size and Count that AddToBatch
        /// compares with the limits.
        /// </summary>
        private readonly Dictionary<string, Batch> _batches = new Dictionary<string, Batch>();

        private readonly SqliteBackedDictionary<List<string>> _cacheBatchDocuments;


        private readonly int _maxPackageItems;
        private readonly long _maxPackageSize;

        public ExportBatchManager(Configuration configuration, string userId, long maxPackageSize, int maxPackageItems)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsNegativeOrZero(maxPackageSize, nameof(maxPackageSize));
            ThrowIf.Argument.IsNegativeOrZero(maxPackageItems, nameof(maxPackageItems));

            _maxPackageSize = maxPackageSize;
            _maxPackageItems = maxPackageItems;

            //we should not cache this since we update it a lot and evict big objects from the cache.
            _cacheBatchDocuments = new SqliteBackedDictionary<List<string>>(configuration, userId, MIGRATION_API_IMPORT_BATCH, true) { CacheSize = 0 };
        }

        public void ProcessAllFileVersions(string id, long fileVersionsTotalSize, int fileVersionsTotalCount)
        {
            AddToBatch(fileVersionsTotalSize, fileVersionsTotalCount, id);
        }

        public void ClearBatches()
        {
            _batches.Clear();
            _cacheBatchDocuments.Clear();
        }

        public List<string> PartialBatches()
        {
            Log.Trace("Partial Batches: {0}", string.Join(Environment.NewLine, _batches.Select(k => string.Format("'{0}' - '{1}'", k.Key, k.Value))));

            if (_batches.Any() == false)
            {
                return new List<string>(0);
            }

            return _batches.Keys.ToList();
        }

        public List<string> CompletedBatches()
        {
            // The matches are copied to a list first, because removing entries from a Dictionary
            // while enumerating it throws.
            var keyValuePairs = _batches.Where(IsBatchCompleted).ToList();

            foreach (var keyValuePair in keyValuePairs)
            {
                Log.Trace("Removing completed batch: {0}, {1}", keyValuePair.Key, keyValuePair.Value);
                _batches.Remove(keyValuePair.Key);
            }

            return keyValuePairs.Select(k => k.Key).ToList();
        }

        private void InsertDocumentOrFolderIntoDb(string documentId, KeyValuePair<string, Batch> keyValuePair)
        {

            if (_cacheBatchDocuments.ContainsKey(keyValuePair.Key) == false)
            {
                Log.Trace("Adding to cache batch docs {0} ({1})", keyValuePair.Key, keyValuePair.Value);
                _cacheBatchDocuments.Add(keyValuePair.Key, new List<string> { documentId });
            }
            else
            {
                //a rountrip to the db
                var existingDocumentIds = _cacheBatchDocuments[keyValuePair.Key];
                existingDocumentIds.Add(documentId);
                _cacheBatchDocuments[keyValuePair.Key] = existingDocumentIds;
                Log.Trace("Updating cache batch docs {0} ({1})", keyValuePair.Key, string.Join("; ", existingDocumentIds.Select(x => x)));
            }
        }

        private void AddToBatch(long contentStreamLength, int totalDocumentCount, string documentId)
        {
            var addedToBatch = false;
            KeyValuePair<string, Batch> keyValuePair = new KeyValuePair<string, Batch>();

            // Every batch is checked. The flag is reassigned on each pass, so the value left after
            // the loop comes from the last batch enumerated, and keyValuePair holds the last batch
            // that fit.
            foreach (var item in _batches)
            {
                var size = item.Value.Size + contentStreamLength;
                var count = item.Value.Count + totalDocumentCount;

                // Example: limits of 100 bytes and 10 items, with an open batch at 60 bytes and 3
                // items; a document of 30 bytes and 2 items gives 90 and 5, so it fits. A
                // following 20-byte document gives 110 and opens a new batch.
                addedToBatch = size <= _maxPackageSize && count <= _maxPackageItems;

                if (addedToBatch)
                {
                    keyValuePair = item;
                }
            }

            if (addedToBatch)
            {
                keyValuePair.Value.Count += totalDocumentCount;
                keyValuePair.Value.Size += contentStreamLength;
                _batches[keyValuePair.Key] = keyValuePair.Value;

                InsertDocumentOrFolderIntoDb(documentId, new KeyValuePair<string, Batch>(keyValuePair.Key, keyValuePair.Value));
            }
            else
            {
                // A document larger than the size limit still gets its own batch, which
                // IsBatchCompleted reports as complete at once.
                var id = Guid.NewGuid().ToString();
                KeyValuePair<string, Batch> newBatch = new KeyValuePair<string, Batch>(id, new Batch(contentStreamLength, totalDocumentCount));
                _batches.Add(id, newBatch.Value);

                InsertDocumentOrFolderIntoDb(documentId, newBatch);
            }
        }

        private bool IsBatchCompleted(KeyValuePair<string, Batch> i)
        {
            // Reaching a limit exactly counts as complete, so a batch at 100 of 100 bytes is
            // returned by CompletedBatches.
            return i.Value.Size >= _maxPackageSize || i.Value.Count >= _maxPackageItems;
        }

    }
}

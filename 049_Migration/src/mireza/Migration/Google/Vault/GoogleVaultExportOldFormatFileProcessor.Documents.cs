using mireza.Migration.Core;
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Google.Vault
{
    public partial class GoogleVaultExportOldFormatFileProcessor
    {
        /// <summary>
        /// Keeps the Gmail labels of each message of an old-format export result list in the object
        /// cache, keyed by the message's file name in the archive, so that the mail archive export
        /// can label the messages (HasItemMetaData). Documents without a file or labels are skipped.
        /// </summary>
        private void ProcessDocumentsIDs(IEnumerable<Document> documents)
        {
            var cacheEntries = new List<InternalObjectCache>();
            foreach (Document document in documents ?? Enumerable.Empty<Document>())
            {
                string fileName = document?.Files?.FirstOrDefault(f => f?.ExternalFile != null)?.ExternalFile.FileName;
                Tag[] tags = document?.Tags?.Where(t => t?.TagName != null).ToArray();
                if (string.IsNullOrEmpty(fileName) || tags == null || tags.Length == 0)
                {
                    continue;
                }

                string labels = ExtractDocumentTagValue(tags, GoogleVaultConstants.TAG_LABELS, true);
                if (string.IsNullOrEmpty(labels))
                {
                    continue;
                }

                cacheEntries.Add(exportFileProcessorCommon.CreateObjectCache(fileName + CacheConstants.PostProcessMetaData, labels));
                if (cacheEntries.Count == GoogleVaultConstants.BULK_CACHE_INSERT_BATCH_SIZE)
                {
                    exportFileProcessorCommon.BulkInsertCachedObjects(cacheEntries);
                    cacheEntries.Clear();
                }
            }

            if (cacheEntries.Count > 0)
            {
                exportFileProcessorCommon.BulkInsertCachedObjects(cacheEntries);
            }
        }
    }

    /// <summary>
    /// Keys of the object cache entries that the Vault export writes.
    /// </summary>
    public static class CacheConstants
    {
        /// <summary>Appended to a message's key for the labels kept for post-processing.</summary>
        public const string PostProcessMetaData = "_postprocess";
    }
}

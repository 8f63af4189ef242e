using MelveVia.Grpc.Common.Models;
using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// ItemResult class for imports.
    /// </summary>
    public class ItemResultImport : ItemResult
    {
        /// <summary>
        /// Backing field for FailedItem. It is not persisted with the row, so the retry data
        /// travels with the result only in memory.
        /// </summary>
        private FailedItemRetry failedItemExport;

        public ItemResultImport() : base()
        {
        }

        public ItemResultImport(Configuration configuration) : base(configuration)
        {
        }

        public ItemResultImport(Configuration configuration, string userId) : base(configuration, userId, OperationType.Import)
        {
        }

        /// <summary>
        /// Excluded from persistence. The failed item is saved separately through the failed items
        /// provider, not as part of the item result record.
        /// </summary>
        [NotPersistable]
        public override FailedItemRetry FailedItem { 
            get => failedItemExport;
            set => failedItemExport = value; 
        }
    }

    /// <summary>
    /// ItemResult class for import failures. Contains same data as <see cref="ItemResultImport"/>
    /// but ignores key constraint so multiple import failures can be recorded for same message.
    /// </summary>
    public class ItemResultImportFailure : ItemResult
    {
        /// <summary>
        /// Same shape as ItemResultImport, but as its own type it maps to separate storage that
        /// allows several failures per message id.
        /// </summary>
        public ItemResultImportFailure(Configuration configuration) : base(configuration)
        {
        }

        public ItemResultImportFailure(Configuration configuration, string userId) : base(configuration, userId, OperationType.Import)
        {
        }

        public ItemResultImportFailure() : base()
        {
        }
    }
}

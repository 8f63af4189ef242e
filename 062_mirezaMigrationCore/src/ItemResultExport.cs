using MelveVia.Grpc.Common.Models;
using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// ItemResult class for exports.
    /// </summary>
    public class ItemResultExport : ItemResult
    {
        /// <summary>
        /// Backing field for FailedItem. It is not persisted with the row, so the retry data
        /// travels with the result only in memory.
        /// </summary>
        private FailedItemRetry failedItemExport;

        public ItemResultExport() : base()
        {
        }

        public ItemResultExport(Configuration configuration) : base(configuration)
        {
        }

        public ItemResultExport(Configuration configuration, string userId) : base(configuration, userId, OperationType.Export)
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
    /// ItemResult class for export failures. Contains same data as ItemResultExport
    /// but ignores key constraint so multiple export failures can be recorded for same message.
    /// </summary>
    public class ItemResultExportFailure : ItemResult
    {
        /// <summary>
        /// Same shape as ItemResultExport, but as its own type it maps to separate storage that
        /// allows several failures per message id.
        /// </summary>
        public ItemResultExportFailure(Configuration configuration) : base(configuration)
        {
        }

        public ItemResultExportFailure(Configuration configuration, string userId) : base(configuration, userId, OperationType.Export)
        {
        }

        public ItemResultExportFailure() : base()
        {
        }
    }
}

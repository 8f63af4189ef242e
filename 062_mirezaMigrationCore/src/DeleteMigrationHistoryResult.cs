/*
 * Collects the per-item delete results and derives three things from them: an overall success
 * flag, the failing items, and an audit message that carries the failed and total counts.
 */
using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core
{
    public class DeleteMigrationHistoryResult
    {
        private System.Collections.Generic.List<mireza.Migration.Core.DeleteMigrationHistoryItemResult> deletedHistoryItemsField;

        public DeleteMigrationHistoryResult()
        {
            // Starts empty, so a result with no items reports CompletedSuccessFully as true and
            // has no failed items.
            this.DeletedHistoryItems = new System.Collections.Generic.List<mireza.Migration.Core.DeleteMigrationHistoryItemResult>();
        }

        public bool CompletedSuccessFully
        {
            get
            {
                // Null entries are skipped. If the list property is set to null, Enumerable.Any
                // throws ArgumentNullException.
                return !System.Linq.Enumerable.Any<mireza.Migration.Core.DeleteMigrationHistoryItemResult>(this.DeletedHistoryItems, o => o != null && !o.Success);
            }
        }

        public System.Collections.Generic.IEnumerable<mireza.Migration.Core.DeleteMigrationHistoryItemResult> FailedItems
        {
            get
            {
                // Lazy query: it runs over the list again on each enumeration, so items added
                // later are included.
                return System.Linq.Enumerable.Where<mireza.Migration.Core.DeleteMigrationHistoryItemResult>(this.DeletedHistoryItems, o => o != null && !o.Success);
            }
        }

        public string AuditErrorMessage
        {
            get
            {
                // The format arguments are the failed count, then the total count. For 5 items
                // where 2 have Success false, they are 2 and 5. Null entries count only in the
                // total.
                return string.Format(fd.blk(-1583559812), System.Linq.Enumerable.Count<mireza.Migration.Core.DeleteMigrationHistoryItemResult>(this.FailedItems), System.Linq.Enumerable.Count<mireza.Migration.Core.DeleteMigrationHistoryItemResult>(this.DeletedHistoryItems));
            }
        }

        public System.Collections.Generic.List<mireza.Migration.Core.DeleteMigrationHistoryItemResult> DeletedHistoryItems
        {
            get
            {
                return this.deletedHistoryItemsField;
            }
            set
            {
                this.deletedHistoryItemsField = value;
            }
        }
    }
}

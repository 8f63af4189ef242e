/*
 * Records the outcome of deleting one migration history item: its id, whether the delete
 * succeeded, and an exception message for when it did not.
 */
namespace mireza.Migration.Core
{
    public class DeleteMigrationHistoryItemResult
    {
        private string itemIdField;
        /// <summary>
        /// Defaults to false, so DeleteMigrationHistoryResult counts a newly created item as failed
        /// until Success is set true.
        /// </summary>
        private bool successField;
        private string exceptionMessageField;

        public DeleteMigrationHistoryItemResult()
        {
        }

        public string ItemId
        {
            get
            {
                return this.itemIdField;
            }
            set
            {
                this.itemIdField = value;
            }
        }

        public bool Success
        {
            get
            {
                return this.successField;
            }
            set
            {
                this.successField = value;
            }
        }

        public string ExceptionMessage
        {
            get
            {
                return this.exceptionMessageField;
            }
            set
            {
                this.exceptionMessageField = value;
            }
        }
    }
}

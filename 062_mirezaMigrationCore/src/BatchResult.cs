/*
 * Carries the outcome of one batch item: its id, a numeric code, a reason, optional detail and
 * hash, a fatal flag and an optional FailedItemRetry for retrying it.
 */
namespace mireza.Migration.Core
{
    public class BatchResult
    {
        /// <summary>
        /// Status of the stored mail entries whose Graph destination already matches the source.
        /// </summary>
        public const string GRAPH_DESTINATION_MATCH_SOURCE_BATCH_STATUS = "GraphDestinationMatchSource";

        private string _id;
        private int _code;
        private string _reason;
        private string _extraDetail;
        private bool _fatal;
        private FailedItemRetry _failedItem;
        /// <summary>
        /// Hash starts as an empty string here, and the full constructor also turns a null hash
        /// into an empty one. It is null only if null is assigned through the property.
        /// </summary>
        private string _hash = string.Empty;


        public BatchResult()
        {
        }

        /// <summary>
        /// Fatal is not a parameter, so it stays false. For example, new BatchResult("a", 1, "r")
        /// leaves ExtraDetail and FailedItem null and Hash empty.
        /// </summary>
        public BatchResult(string id, int code, string reason, string extraDetail = null, string hash = null, FailedItemRetry failedItem = null)
        {
            Id = id;
            Code = code;
            Reason = reason;
            ExtraDetail = extraDetail;
            Hash = hash ?? string.Empty;
            FailedItem = failedItem;
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int Code
        {
            get { return _code; }
            set { _code = value; }
        }

        public string Reason
        {
            get { return _reason; }
            set { _reason = value; }
        }

        public string ExtraDetail
        {
            get { return _extraDetail; }
            set { _extraDetail = value; }
        }

        public bool Fatal
        {
            get { return _fatal; }
            set { _fatal = value; }
        }
        public FailedItemRetry FailedItem
        {
            get { return _failedItem; }
            set { _failedItem = value; }
        }

        public string Hash
        {
            get { return _hash; }
            set { _hash = value; }
        }
    }
}

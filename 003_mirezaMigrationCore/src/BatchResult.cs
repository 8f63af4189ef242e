/*
 * Reports the outcome of one item in a batch by id, code and reason.
 */
namespace mireza.Migration.Core
{
    public class BatchResult
    {
        #region -------------------------- Construction -------------------------

        public BatchResult()
        {
        }

        /// <summary>
        /// A null hash is stored as an empty string, and Fatal stays false unless set afterwards.
        /// </summary>
        public BatchResult(string id, int code, string reason, string extraDetail = null, string hash = null)
        {
            Id = id;
            Code = code;
            Reason = reason;
            ExtraDetail = extraDetail;
            Hash = hash ?? string.Empty;
        }
        #endregion


        #region Public properties

        public string Id { get; set; }
        public int Code { get; set; }
        public string Reason { get; set; }
        public string ExtraDetail { get; set; }
        public bool Fatal { get; set; }
        public string Hash { get; set; } = string.Empty;

        #endregion
    }
}

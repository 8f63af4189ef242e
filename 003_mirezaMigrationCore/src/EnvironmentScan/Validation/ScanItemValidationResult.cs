using System.Collections.Generic;
using System.Linq;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
    /// <summary>
    /// Scan item validation result.
    /// </summary>
    public class ScanItemValidationResult
    {
        private List<LimitationData> _limitations;

        public ScanItemValidationResult()
        {
            Limitations = new List<LimitationData>();
        }

        public bool IsValid
        {
            // Valid only when there are no limitations; a null list throws here.
            get { return !Limitations.Any(); }
        }

        /// <summary>
        /// Gets or sets the limitations.
        /// </summary>
        /// <value>
        /// The limitations.
        /// </value>
        public List<LimitationData> Limitations
        {
            get { return _limitations; }
            set { _limitations = value; }
        }

        /// <summary>
        /// Builds the limitations reason.
        /// </summary>
        /// <returns></returns>
        public string BuildLimitationsReason()
        {
            // Messages are kept in insertion order, duplicates included.
            return string.Join(Const.ReportingCharToSplitMulipleLimitations.ToString(),
                Limitations.Select(i => i.Message));
        }

        /// <summary>
        /// Builds all limitation states.
        /// </summary>
        /// <returns></returns>
        public string BuildLimitations()
        {
            // Empty yields "None" so the column is never blank.
            if (Limitations.Count == 0)
                return LimitationState.None.ToString();
            // States are de-duplicated and ordered from the highest enum value down.
            return string.Join(Const.ReportingCharToSplitMulipleLimitations.ToString(),
                Limitations.Select(i => (int)i.State).Distinct().OrderByDescending(i => i).Select(i => ((LimitationState)i).ToString()));
        }
    }
}

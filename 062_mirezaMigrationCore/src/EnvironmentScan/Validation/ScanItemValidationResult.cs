/*
 * Collects limitations from validators in a thread-safe bag and turns them into report text: the
 * joined messages, or the distinct categories in descending enum order.
 */
using System.Collections.Concurrent;
using System.Linq;

namespace mireza.Migration.Core.EnvironmentScan.Validation
{
    public class ScanItemValidationResult
    {
        public ScanItemValidationResult()
        {
            this.Limitations = new ConcurrentBag<LimitationData>();
        }

        /// <summary>
        /// Valid exactly when no limitation has been added.
        /// </summary>
        public bool IsValid { get { return !this.Limitations.Any(); } }
        public ConcurrentBag<LimitationData> Limitations { get; set; }

        public string BuildLimitationsReason()
        {
            // ConcurrentBag has no fixed enumeration order, so the messages need not appear in the
            // order they were added.
            var joinResult = string.Join(", ", this.Limitations.Select(o => o.Message));
            return joinResult;
        }

        public string BuildLimitations()
        {
            if (this.Limitations.Any())
            {
                // A state that appears several times is listed once, and the highest enum value
                // comes first.
                var distinctLimits = this.Limitations.Select(o => (int)o.State).Distinct().OrderByDescending(o => o);
                var joinResult = string.Join(", ", distinctLimits.Select(o => ((LimitationState)o).ToString()));
                return joinResult;
            }

            return LimitationState.None.ToString();
        }
    }
}

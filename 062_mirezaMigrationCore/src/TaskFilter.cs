using System;
using NLog;
using mireza.Common;

namespace mireza.Migration.Core
{
    /// <summary>
    /// A task passes when its due date is the epoch value, taken as no date, or lies within the
    /// appointment date range.
    /// </summary>
    public static class TaskFilter
    {
        private static readonly Logger _logger = LogManager.GetLogger("TaskFilter");

        /// <summary>
        /// Checks the task date is in the defined range
        /// </summary>
        /// <param name="configuration">Migration configuration</param>
        /// <param name="endDate">Task due date</param>
        /// <param name="taskId">Task Id (for logging)</param>
        public static bool CheckTaskDateIsInRange(Configuration configuration, DateTime endDate, string taskId)
        {
            // Check if internal task DueData == 00000000000000
            if (!endDate.Equals(DateTimeUtility.EpochTime))
            {
                // Check if mail item date is range! 
                if (endDate < configuration.AppointmentsFromDate || endDate > configuration.AppointmentsToDate)
                {
                    // Both range ends are inclusive.
                    _logger.Warn("Item skipped: Task date is not in the selected time frame ('{0}').", taskId);
                    return false;
                }
            }

            if (endDate.Equals(DateTimeUtility.EpochTime))
                _logger.Trace("Item Date for task '{0}': '{1}'", taskId, endDate);
            else
                _logger.Trace("Item Date for task '{0}': '{1}'; From:'{2}'; To:'{3}'", taskId, endDate, configuration.AppointmentsFromDate, configuration.AppointmentsToDate);

            return true;
        }

        /// <summary>
        /// Checks the task date is in the defined range
        /// </summary>
        /// <param name="configuration">Migration configuration</param>
        /// <param name="task">Task</param>
        public static bool CheckTaskDateIsInRange(Configuration configuration, InternalRepeatingItem task)
        {
            // Uses the item's EndDate as the task due date.
            return CheckTaskDateIsInRange(configuration, task.EndDate, task.Id);
        }
    }
}

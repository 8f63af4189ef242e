/*
 * Decides whether a task is kept by comparing its end date with the configured appointment window
 * and logging the outcome. An end date equal to the epoch value always passes; any other end date
 * must lie within the inclusive window.
 */
using System;
using mireza.Common;
using NLog;

namespace mireza.Migration.Core
{
    public static class TaskFilter
    {
        private static readonly Logger LoggerShared = LogManager.GetLogger("SHARED");

        public static bool CheckTaskDateIsInRange(Configuration configuration, DateTime endDate, String taskId)
        {
             if (!endDate.Equals(DateTimeUtility.EpochTime))
            {
                // Both bounds are inclusive: an end date exactly on AppointmentsFromDate or
                // AppointmentsToDate is kept.
                if (endDate < configuration.AppointmentsFromDate || endDate > configuration.AppointmentsToDate)
                {
                    LoggerShared.Warn("Skipping Task: " + taskId + " since it's marked as non repeating.");
                    return false;
                }
            }

            if (endDate.Equals(DateTimeUtility.EpochTime))
            {
                LoggerShared.Trace(string.Format("Task: {0} has end date {1}", taskId, endDate));
            }
            else
            {
                LoggerShared.Trace(String.Format("Not filtering Task: {0}. Task End Date: {1:o} | Allowed Start: {2:o} Allowed End: {3:o}", taskId, endDate, configuration.AppointmentsFromDate, configuration.AppointmentsToDate));
            }

            return true;
        }

        public static bool CheckTaskDateIsInRange(Configuration configuration, InternalRepeatingItem task)
        {
           // Delegates with the task's own end date and id.
           return CheckTaskDateIsInRange(configuration, task.EndDate, task.Id);
        }
    }
}

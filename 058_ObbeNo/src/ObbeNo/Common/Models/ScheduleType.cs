using System;

namespace PoweredBy.Common.Models
{
    public enum ScheduleType
    {
        /// <summary>
        /// DateTime is the zero value, so an unset schedule type means DateTime.
        /// </summary>
        DateTime,
        WhenSpecificMigrationCompleted,
        WhenSpecificMigrationPercentCompleted
    }
}

using System;

namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum ScheduleType
    {
        /// <summary>
        /// DateTime is the zero value, so an unset schedule type means DateTime.
        /// </summary>
        DateTime,
        WhenSpecificMigrationCompleted,
        WhenSpecificMigrationPercentCompleted,
        ByConfigurationCompletePercent,
        ByConfigurationCompleted,
        ByDateTime,
        Custom,
        OnMigrationComplete,
        OnMigrationProgress,
        ScheduleByConfigurationComplete,
        ScheduleByConfigurationCompletePercent,
        ScheduleByDateTime,
        ScheduleTypesConfigurationComplete,
        ScheduleTypesConfigurationCompletePercent,
        ScheduleTypesDateTime
    }
}

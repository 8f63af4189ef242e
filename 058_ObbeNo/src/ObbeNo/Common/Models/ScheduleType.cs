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

        // Other names callers give the three kinds above: the portal stores ByDateTime,
        // ByConfigurationCompleted and ByConfigurationCompletePercent, reads them back as
        // ScheduleBy* / ScheduleTypes*, and the primary's scheduler runs them as Custom,
        // OnMigrationComplete and OnMigrationProgress.
        ByConfigurationCompletePercent = WhenSpecificMigrationPercentCompleted,
        ByConfigurationCompleted = WhenSpecificMigrationCompleted,
        ByDateTime = DateTime,
        Custom = DateTime,
        OnMigrationComplete = WhenSpecificMigrationCompleted,
        OnMigrationProgress = WhenSpecificMigrationPercentCompleted,
        ScheduleByConfigurationComplete = WhenSpecificMigrationCompleted,
        ScheduleByConfigurationCompletePercent = WhenSpecificMigrationPercentCompleted,
        ScheduleByDateTime = DateTime,
        ScheduleTypesConfigurationComplete = WhenSpecificMigrationCompleted,
        ScheduleTypesConfigurationCompletePercent = WhenSpecificMigrationPercentCompleted,
        ScheduleTypesDateTime = DateTime
    }
}

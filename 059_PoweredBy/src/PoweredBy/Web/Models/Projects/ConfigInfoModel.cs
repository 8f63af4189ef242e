/*
 * Summarizes one configuration: its source and destination platforms, the names and ids of the
 * configuration and its project, its running and scheduling state, its configuration type and its
 * volume cap.
 */
using PoweredBy.Common.Models;
using PoweredBy.Common.Models.VolumeCap;
using PoweredBy.Domain.Platforms;
using System;

namespace PoweredBy.Web.Models.Projects
{
    public class ConfigInfoModel
    {
        public ConfigInfoModel()
        {
        }

        public SourcePlatform Source { get; set; }

        public DestinationPlatform Destination { get; set; }

        public string ConfigurationName { get; set; }

        public Guid ConfigurationId { get; set; }

        public string ProjectName { get; set; }

        public Guid ProjectId { get; set; }

        public bool InProgress { get; set; }

        public bool IsScheduled { get; set; }

        public string ScheduleInfo { get; set; }

        /// <summary>
        /// Nullable, so it can stay empty when no time applies.
        /// </summary>
        public DateTime? ScheduleOn { get; set; }

        public ConfigurationType ConfigurationType { get; set; }

        public VolumeCapModel VolumeCap { get; set; }
    }
}

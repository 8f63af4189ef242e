/*
 * Holds one schedule's settings: its type, an optional time and repeat kind, and optional
 * completion references. Only the configuration Guid and the schedule type are non-nullable.
 */
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models;
using System;
using System.Web;

namespace PoweredBy.Web.Models.Projects
{
    public class ScheduleMigrationParameters
    {
        public ScheduleMigrationParameters() { }

        /// <summary>
        /// ConfigurationId is the only property with a binding attribute, which gives it the Key
        /// column role.
        /// </summary>
        [ConfigBinding(ColumnRole.Key)]
        public Guid ConfigurationId { get; set; }
        public ScheduleType ScheduleType { get; set; }
        public DateTime? ScheduleOn { get; set; }
        public Guid? CompletedConfigurationId { get; set; }
        public int? CompletedPercent { get; set; }
        public ScheduleRepeatType? RepeatType { get; set; }
    }
}

namespace PoweredBy.MigrationInterface.NServiceBus.Events
{
    using System;
    using global::NServiceBus;
    using PoweredBy.Common.Models;

    /// <summary>
    /// GeneratedOn is nullable, so receivers must handle a missing generation time.
    /// </summary>
    public class GenerateReportCompletedEvent : IEvent
    {
        public GenerateReportCompletedEvent()
        {
        }

        public Guid ConfigurationId { get; set; }
        public string MigrationItemId { get; set; }
        public GenerateReportState State { get; set; }
        public DateTime? GeneratedOn { get; set; }
    }
}

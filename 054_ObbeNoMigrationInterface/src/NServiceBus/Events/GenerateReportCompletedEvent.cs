/*
 * Report-completion message with plain properties and no bus marker interface. It is published
 * as-is by EventsPublisher.PublishGenerateReportCompleted, and GeneratedOn may be null.
 */
using MelveVia.Grpc.Common.Models.Enums;
namespace MelveVia.Grpc.Common.Models.Events
{
    using System;
    using PoweredBy.Common.Models;

    public class GenerateReportCompletedEvent
    {
        public GenerateReportCompletedEvent()
        {
        }

        public Guid ConfigurationId { get; set; }
        public string MigrationItemId { get; set; }
        public GenerateReportState State { get; set; }
        public DateTime? GeneratedOn { get; set; }
        public bool IsFailureItemsReport { get; set; }
    }
}

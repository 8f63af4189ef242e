using System;

namespace ObbeNo.Domain.ConfigurationModels
{
    /// <summary>
    /// Each kind of content has its own From and To pair. An unset DateTime is DateTime.MinValue,
    /// not null.
    /// </summary>
    public class GeneralMigration
    {
        /// <summary>
        /// The attribute sits directly above the property it maps, so each key pairs with the next
        /// line.
        /// </summary>
        [ObbeNo.Domain.Attributes.ConfigurationMap("EmailFromDate")]
        public DateTime EmailFrom { get; set; }
        [ObbeNo.Domain.Attributes.ConfigurationMap("EmailToDate")]
        public DateTime EmailTo { get; set; }
        [ObbeNo.Domain.Attributes.ConfigurationMap("AppointmentsFromDate")]
        public DateTime AppointmentsFrom { get; set; }
        [ObbeNo.Domain.Attributes.ConfigurationMap("AppointmentsToDate")]
        public DateTime AppointmentsTo { get; set; }
        [ObbeNo.Domain.Attributes.ConfigurationMap("DocumentsFromDate")]
        public DateTime DocumentsFromDate { get; set; }
        [ObbeNo.Domain.Attributes.ConfigurationMap("DocumentsToDate")]
        public DateTime DocumentsToDate { get; set; }
        [ObbeNo.Domain.Attributes.ConfigurationMap("ChatMessagesFromDate")]
        public DateTime ChatMessagesFromDate { get; set; }
        [ObbeNo.Domain.Attributes.ConfigurationMap("ChatMessagesToDate")]
        public DateTime ChatMessagesToDate { get; set; }
    }
}

/*
 * Holds from and to date bounds for four kinds of migrated data: email, appointments, documents
 * and chat messages.
 */
using System;

namespace PoweredBy.Domain.ConfigurationModels
{
    public class GeneralMigration
    {
        /// <summary>
        /// Each kind has a From and To pair that the class stores separately and never compares,
        /// and an unset bound holds DateTime.MinValue; property names mix forms such as EmailFrom
        /// and DocumentsFromDate, while every key ends in Date.
        /// </summary>
        [PoweredBy.Domain.Attributes.ConfigurationMap("EmailFromDate")]
        public DateTime EmailFrom { get; set; }
        [PoweredBy.Domain.Attributes.ConfigurationMap("EmailToDate")]
        public DateTime EmailTo { get; set; }
        [PoweredBy.Domain.Attributes.ConfigurationMap("AppointmentsFromDate")]
        public DateTime AppointmentsFrom { get; set; }
        [PoweredBy.Domain.Attributes.ConfigurationMap("AppointmentsToDate")]
        public DateTime AppointmentsTo { get; set; }
        [PoweredBy.Domain.Attributes.ConfigurationMap("DocumentsFromDate")]
        public DateTime DocumentsFromDate { get; set; }
        [PoweredBy.Domain.Attributes.ConfigurationMap("DocumentsToDate")]
        public DateTime DocumentsToDate { get; set; }
        [PoweredBy.Domain.Attributes.ConfigurationMap("ChatMessagesFromDate")]
        public DateTime ChatMessagesFromDate { get; set; }
        [PoweredBy.Domain.Attributes.ConfigurationMap("ChatMessagesToDate")]
        public DateTime ChatMessagesToDate { get; set; }
    }
}

/*
 * Client-facing shape of a single notification. It holds display text, icon and CSS hints,
 * optional user, configuration and project links, metadata, and pin and dismiss flags.
 */
using PoweredBy.Common.Notification;
using PoweredBy.Domain.Json;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.Localization.Attributes;
using Newtonsoft.Json;
using System;

namespace PoweredBy.Web.Models.Notifications
{
    public class NotificationModel
    {
        public long Id { get; set; }
        public Guid? UserId { get; set; }
        public string User { get; set; }
        public string Date { get; set; }
        public string Title { get; set; }
        public NotificationType Type { get; set; }
        /// <summary>
        /// The custom converter runs when Json.NET serializes or deserializes Message, so the text
        /// passes through SanitizeJsonConvertor instead of being written as is.
        /// </summary>
        [JsonConverter(typeof(SanitizeJsonConvertor))]
        public string Message { get; set; }
        public string Icon { get; set; }
        public string Css { get; set; }
        public Guid? ConfigurationId { get; set; }
        public Guid? ProjectId { get; set; }
        public NotificationMetaData MetaData { get; set; }
        public MetaType MetaType { get; set; }
        public bool IsPinned { get; set; }
        public bool IsDismissible { get; set; }
    }
}

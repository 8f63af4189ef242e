namespace PoweredBy.Common.Notification
{
    /// <summary>
    /// Which notifications to read: one user's, optionally of one project and configuration, of
    /// the given meta types (none given: all), within a date range, newer than an id, and a page of
    /// them (StartIndex, MaxCount).
    /// </summary>
    public class NotificationFilter
    {
        public Guid UserId { get; set; }

        public Guid? ProjectId { get; set; }

        public Guid? ConfigurationId { get; set; }

        public MetaType[] MetaTypes { get; set; }

        public DateTime? DateFrom { get; set; }

        public DateTime? DateTo { get; set; }

        public long? MinNotificationIdExclusive { get; set; }

        public int StartIndex { get; set; }

        public int? MaxCount { get; set; }
    }
}

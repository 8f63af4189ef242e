using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Notification;

namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A stored user notification. Title and Message hold the serialized localizable messages; Level,
/// Type and MetaType are stored as smallint.
/// </summary>
public class NotificationEntry
{
    public long Id { get; set; }
    public Guid? CustomerId { get; set; }
    public Guid? UserId { get; set; }
    public string UserName { get; set; }
    public NotificationLevel Level { get; set; }
    public NotificationType Type { get; set; }
    public MetaType MetaType { get; set; }
    public string Title { get; set; }
    public string Message { get; set; }
    public DateTime Date { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public Guid? ConfigurationId { get; set; }
    public Guid? ProjectId { get; set; }
    public long Count { get; set; }
    public string Data { get; set; }
}

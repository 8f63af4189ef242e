/*
 * Builds a notification entry from any INotification by copying its fields into a new
 * NotificationEntry and turning Title and Message into strings.
 */
using mireza.Common.Mappers;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Models.Notification;
using System.Diagnostics.CodeAnalysis;

namespace PoweredBy.Domain.Mappers;

public class INotificationToNotificationEntryMapper : IMappingService<INotification, NotificationEntry>
{
    public NotificationEntry Map([NotNull] INotification source)
    {
        // Title and Message go through ToString with a null fallback, so a null value yields an
        // empty string rather than null. Every other property, including ExpirationDate and Count,
        // is copied unchanged.
        var destination = new NotificationEntry
        {
            Id = source.Id,
            CustomerId = source.CustomerId,
            UserId = source.UserId,
            UserName = source.UserName,
            Level = source.Level,
            Type = source.Type,
            Title = source.Title?.ToString() ?? string.Empty,
            Message = source.Message?.ToString() ?? string.Empty,
            Date = source.Date,
            ExpirationDate = source.ExpirationDate,
            ConfigurationId = source.ConfigurationId,
            ProjectId = source.ProjectId,
            Count = source.Count,
            MetaType = source.MetaType
        };
        return destination;
    }
}

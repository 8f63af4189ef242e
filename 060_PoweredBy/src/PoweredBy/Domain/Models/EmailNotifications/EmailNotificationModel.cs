/*
 * Maps stored email notification entries to models and back. Converting from an entry switches on
 * its Type: the listed types go through their subtype's conversion, which parses the entry's JSON
 * Data, and any other type becomes a plain base model. Converting to an entry copies the shared
 * fields and fills Data from the virtual SerializeData. SerializeData returns the runtime
 * subtype's JSON, or an empty string for the base model. A round trip therefore keeps Data only
 * for models whose type overrides SerializeData.
 */
using System.Text.Json;
using PoweredBy.Common.Models;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.Models;
using EmailNotificationType = PoweredBy.DataAccess.Models.EmailNotificationType;

namespace PoweredBy.Domain.Models.EmailNotifications;

public class EmailNotificationModel
{
    public EmailNotificationModel()
    {
        Address = string.Empty;
        Subject = string.Empty;
        Body = string.Empty;
    }

    /// <summary>
    /// The entry's Data is not copied here; subtypes parse it in their own conversion operators.
    /// </summary>
    public EmailNotificationModel(EmailNotificationEntry entry)
    {
        Id = entry.Id;
        ProjectId = entry.ProjectId;
        Enable = entry.Enable;
        Type = entry.Type;
        Subject = entry.Subject;
        Address = entry.Address;
        Body = entry.Body;
        LocalTimeZone = entry.LocalTimeZone;
    }

    public int Id { get; set; }
    public Guid ProjectId { get; set; }
    public bool Enable { get; set; }
    public EmailNotificationType Type { get; set; }
    public string Address { get; set; }
    public string Subject { get; set; }
    public string Body { get; set; }
    public int? LocalTimeZone { get; set; }

    /// <summary>
    /// A null or empty string yields a fresh T, and so does JSON that deserializes to null.
    /// Malformed JSON makes JsonSerializer throw rather than fall back.
    /// </summary>
    protected static T DeserializeData<T>(string data) where T : new()
    {
        if (string.IsNullOrEmpty(data))
        {
            return new T();
        }

        return JsonSerializer.Deserialize<T>(data, SystemTextJsonOptions.CamelCase) ?? new T();
    }

    /// <summary>
    /// Each case cast calls the target subtype's own implicit operator, so the returned object is
    /// that subtype and carries its parsed Data.
    /// </summary>
    public static implicit operator EmailNotificationModel(EmailNotificationEntry entry)
    {
        switch (entry.Type)
        {
            case EmailNotificationType.ScheduledEmailNotification:
                return (ScheduledEmailNotificationModel)entry;
            case EmailNotificationType.UserCompleted:
                return (MigrationItemCompletedEmailNotificationModel)entry;
            case EmailNotificationType.Summary:
                return (MigrationSummaryEmailNotificationModel)entry;
            case EmailNotificationType.MigrationItemFailed:
                return (MigrationItemFailedNotificationModel)entry;
            default:
                return new EmailNotificationModel(entry);
        }
    }

    public static implicit operator EmailNotificationEntry(EmailNotificationModel model)
    {
        return ToEntry(model);
    }

    protected virtual string SerializeData()
    {
        return string.Empty;
    }

    /// <summary>
    /// Calling the virtual SerializeData on the model makes Data depend on its runtime type, even
    /// when the model is typed as the base.
    /// </summary>
    protected static EmailNotificationEntry ToEntry(EmailNotificationModel model)
    {
        return new EmailNotificationEntry
        {
            Id = model.Id,
            Address = model.Address,
            Body = model.Body,
            Enable = model.Enable,
            ProjectId = model.ProjectId,
            Subject = model.Subject,
            Type = model.Type,
            Data = model.SerializeData(),
            LocalTimeZone = model.LocalTimeZone
        };
    }
}

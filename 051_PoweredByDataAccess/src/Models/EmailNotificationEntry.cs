namespace PoweredBy.DataAccess.Models;

/// <summary>
/// A project's e-mail notification setting: kind, recipients, subject and body template, the
/// kind-specific settings as JSON (Data) and the time zone offset the schedule is read in.
/// </summary>
public class EmailNotificationEntry
{
    public int Id { get; set; }
    public Guid ProjectId { get; set; }
    public bool Enable { get; set; }
    public EmailNotificationType Type { get; set; }
    public string Subject { get; set; }
    public string Address { get; set; }
    public string Body { get; set; }
    public string Data { get; set; }
    public int? LocalTimeZone { get; set; }
}

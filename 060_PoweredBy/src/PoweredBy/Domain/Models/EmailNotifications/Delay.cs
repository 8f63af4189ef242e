namespace PoweredBy.Domain.Models.EmailNotifications;

/// <summary>
/// When a per-item notification is sent: the hour of the day it is sent from (key 0-23 with its
/// display name) and the minutes collected items wait before they are sent together.
/// </summary>
public class Delay
{
    public KeyValuePair<int, string> Hour { get; set; }

    public int TimeMin { get; set; }
}

using mireza.Migration.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PoweredBy.Common.User;

namespace PoweredBy.Domain.Flamingo;

/// <summary>
/// One user activity reported to the Flamingo callback: what happened, when (UTC text), on which
/// source platform, by which user and in which session.
/// </summary>
public class FlamingoActivityItem
{
    public FlamingoActivityItem()
    {
        ActivityTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <summary>
    /// User is the user's name (empty when unknown; callers may fill it from the login), the
    /// session is the user's current session.
    /// </summary>
    public FlamingoActivityItem(ActivityType activityType, UserInfo user)
        : this()
    {
        ActivityType = activityType;
        User = user?.UserName ?? string.Empty;
        SessionToken = user?.UserContext?.SessionId.ToString() ?? string.Empty;
    }

    public FlamingoActivityItem(ActivityType activityType, string userName, Guid sessionId)
        : this()
    {
        ActivityType = activityType;
        User = userName ?? string.Empty;
        SessionToken = sessionId.ToString();
    }

    /// <summary>
    /// The enum is written by name rather than by number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public ActivityType ActivityType { get; set; }

    public string ActivityTime { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public MigrationPlatformExport Platform { get; set; }

    public string Message { get; set; } = string.Empty;

    public string User { get; set; } = string.Empty;

    public string SessionToken { get; set; } = string.Empty;
}

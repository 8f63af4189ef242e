namespace PoweredBy.Common.Notification;

public class NotificationConfiguration
{
	#region Properties

	/// <summary>
	/// Seconds before system notifications expired
	/// </summary>
	public int SystemTimeout { get; set; } = 180;

	/// <summary>
	/// Seconds before customer scope notifications expired
	/// </summary>
	public int CustomerTimeout { get; set; } = 180;

	/// <summary>
	/// Seconds before user scope notifications expired
	/// </summary>
	public int UserTimeout { get; set; } = 180;

	/// <summary>
	/// Seconds waiting before notification full retrieve process repeats again
	/// </summary>
	public int NotificationsIntervalPeriod { get; set; } = 60;

	/// <summary>
	/// Minutes before perform a "sweep" of redis notifications: remove all expired entries by limit
	/// </summary>
	public int NotificationCleanupInterval { get; set; } = 720;
	#endregion
}

/*
 * Stores one service setting record: its setting type, an optional machine name, the settings
 * text, and creation and update times.
 */
namespace PoweredBy.Common.Models.ServiceSettings;

using PoweredBy.Common.Enums;

public class ServiceSettingsEntry
{
	#region Properties

	public int Id { get; set; }

	public ServiceSettingType ServiceSettingType { get; set; }

	public string? MachineName { get; set; }

	public string? Settings { get; set; }

	public DateTime CreatedAt { get; set; }

	public DateTime UpdatedAt { get; set; }

	#endregion
}

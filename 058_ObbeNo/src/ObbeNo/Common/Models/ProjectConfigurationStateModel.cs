namespace PoweredBy.Common.Models;

using MelveVia.Grpc.Common.Models.Enums;

/// <summary>
/// Provide state properties for project configuration
/// </summary>
public class ProjectConfigurationStateModel
{
	/// <summary>
	/// Stores migration state this configuration currently have
	/// </summary>
	public MigrationProcessState State { get; set; }

	/// <summary>
	/// Stores scheduling status for this configuration
	/// </summary>
	public bool IsScheduling { get; set; } = false;

	/// <summary>
	/// Stores schedule datetime that project configuration stores for scheduling priority
	/// </summary>
	public DateTime? SchedulingDateTime { get; set; }

	/// <summary>
	/// The item counters are plain ints with no check that completed stays at or below total.
	/// </summary>
	public int TotalMigrationItems { get; set; }

	/// <summary>
	/// If total is 0, any percentage computed from these two must handle division by zero.
	/// </summary>
	public int CompletedMigrationItems { get; set; }
}

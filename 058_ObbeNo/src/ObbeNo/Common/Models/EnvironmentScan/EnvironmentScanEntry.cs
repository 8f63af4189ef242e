/*
 * Holds one environment scan record: the configuration it belongs to, its report type and status,
 * serialized options, file and mail reports, progress state, start and end times, and import
 * completion data.
 */
using MelveVia.Grpc.Common.Models;
namespace PoweredBy.Common.Models.EnvironmentScan;

using MelveVia.Grpc.Common.Models.Enums;

public class EnvironmentScanEntry
{
	#region Properties

	public int Id { get; set; }

	public Guid ConfigurationId { get; set; }

	public EnvironmentScanReportType ScanReportType { get; set; }

	public EnvironmentScannerStatus Status { get; set; }

	public string? Options { get; set; }

	public string? FileReport { get; set; }

	public string? MailReport { get; set; }

	public string? ProgressState { get; set; }

	public DateTime? Start { get; set; }

	public DateTime? End { get; set; }

	public DateTime? ImportItemsCompletedOn { get; set; }

	public int? ImportedItemsCount { get; set; }

	#endregion
}

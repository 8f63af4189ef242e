/*
 * Holds one record: an id, its AppMetadataType, a string payload that starts empty, and a creation
 * time.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace PoweredBy.DataAccess.Models.AppMetadata;

public class AppMetadataEntry
{
	public int Id { get; set; }
	public AppMetadataType Type { get; set; }
	public string Data { get; set; } = string.Empty;
	public DateTime CreatedAt { get; set; }
}

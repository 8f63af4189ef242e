/*
 * Raw bytes for a migration start, sent as a file by default.
 */
namespace PoweredBy.Common.Models;

public class MigrationStartFileData
{
	public byte[] Data { get; set; } = null!;

	public bool AsFile { get; set; } = true;
}

/*
 * Holds a file name plus an account email and private key, mapped from the JSON fields
 * client_email and private_key.
 */
namespace PoweredBy.Common.Models;

using Newtonsoft.Json;

public class ParsedJsonFileParams
{
	public string FileName { get; set; } = null!;

	[JsonProperty("client_email")]
	public string ServiceAccountEmail { get; set; } = null!;

	[JsonProperty("private_key")]
	public string PrivateKey { get; set; } = null!;
}

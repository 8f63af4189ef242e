/*
 * Holds long counters for scanned, mapped, replaced, already-replaced and no-link items, plus
 * replaced counts keyed by MIME type string; the dictionary starts empty.
 */
namespace PoweredBy.DataAccess.Models.DomainStatistics;

public sealed class LinkParserDomainStatistics
{
	public long Scanned { get; set; }
	public long Mapped { get; set; }
	public long Replaced { get; set; }
	public long AlreadyReplaced { get; set; }
	public long NoLinksUsers { get; set; }

	public Dictionary<string, long> ReplacedByMimeType { get; set; } = [];
}

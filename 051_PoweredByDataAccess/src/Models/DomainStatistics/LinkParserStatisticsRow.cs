/*
 * Flat row of long counters: the same five totals as LinkParserDomainStatistics, plus replaced
 * counts split into docs, sheets, slides, folders and other.
 */
namespace PoweredBy.DataAccess.Models.DomainStatistics;

public class LinkParserStatisticsRow
{
	public long Scanned { get; set; }
	public long Mapped { get; set; }
	public long Replaced { get; set; }
	public long AlreadyReplaced { get; set; }
	public long NoLinksUsers { get; set; }
	public long ReplacedDocs { get; set; }
	public long ReplacedSheets { get; set; }
	public long ReplacedSlides { get; set; }
	public long ReplacedFolders { get; set; }
	public long ReplacedOther { get; set; }
}

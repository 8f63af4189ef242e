/*
 * Holds one user's link-parsing counts within a configuration: aggregate totals, replaced counts
 * by entity type, and whether the user had no links. Npgsql maps each property to the PostgreSQL
 * field named in its PgName attribute.
 */
using NpgsqlTypes;

namespace PoweredBy.DataAccess.Models.DomainStatistics;

public class UserLinkParserStatisticsEntry
{
	/// <summary>
	/// Each PgName matches its property name exactly, so renaming a property keeps the database
	/// field name unless the attribute changes too. UserId's null! only silences the compiler and
	/// does not supply a value.
	/// </summary>
	[PgName("UserId")]
	public string UserId { get; set; } = null!;
	[PgName("ConfigurationId")]
	public Guid ConfigurationId { get; set; }

	// Aggregate
	[PgName("Scanned")]
	public long Scanned { get; set; }
	[PgName("Mapped")]
	public long Mapped { get; set; }
	[PgName("Replaced")]
	public long Replaced { get; set; }
	[PgName("AlreadyReplaced")]
	public long AlreadyReplaced { get; set; }

	// By EntityType
	[PgName("ReplacedDocs")]
	public long ReplacedDocs { get; set; }
	[PgName("ReplacedSheets")]
	public long ReplacedSheets { get; set; }
	[PgName("ReplacedSlides")]
	public long ReplacedSlides { get; set; }
	[PgName("ReplacedFolders")]
	public long ReplacedFolders { get; set; }
	[PgName("ReplacedOther")]
	public long ReplacedOther { get; set; }

	// No-links users
	[PgName("HadNoLinks")]
	public bool HadNoLinks { get; set; }
}

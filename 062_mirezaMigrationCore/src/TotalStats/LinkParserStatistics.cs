namespace mireza.Migration.Core.TotalStats
{
    /// <summary>
    /// What the link parser did in the documents of a migration (or of one user): links scanned,
    /// mapped to their migrated copies, replaced, already replaced, and the replacements by kind
    /// of document. Kept as one JSON value ("LinkParserStats") in the statistics tables.
    /// </summary>
    public class LinkParserStatistics
    {
        public long Scanned { get; set; }
        public long Mapped { get; set; }
        public long Replaced { get; set; }
        public long AlreadyReplaced { get; set; }
        public long GoogleDriveLinksFound { get; set; }
        public long ReplacedDocs { get; set; }
        public long ReplacedSheets { get; set; }
        public long ReplacedSlides { get; set; }
        public long ReplacedFolders { get; set; }
        public long ReplacedOther { get; set; }

        /// <summary>Users whose documents held no link at all.</summary>
        public long NoLinksUsers { get; set; }

        /// <summary>Adds one user's figures to these.</summary>
        public void Add(LinkParserUserStatistics user)
        {
            if (user == null)
            {
                return;
            }

            Scanned += user.Scanned;
            Mapped += user.Mapped;
            Replaced += user.Replaced;
            AlreadyReplaced += user.AlreadyReplaced;
            GoogleDriveLinksFound += user.GoogleDriveLinksFound;
            ReplacedDocs += user.ReplacedDocs;
            ReplacedSheets += user.ReplacedSheets;
            ReplacedSlides += user.ReplacedSlides;
            ReplacedFolders += user.ReplacedFolders;
            ReplacedOther += user.ReplacedOther;
            if (user.HadNoLinks)
            {
                NoLinksUsers++;
            }
        }
    }

    /// <summary>
    /// The link parser figures of one user, as stored in the user's statistics row.
    /// LinkParserRan is null in rows written before the parser recorded whether it ran.
    /// </summary>
    public class LinkParserUserStatistics
    {
        public bool? LinkParserRan { get; set; }
        public long Scanned { get; set; }
        public long Mapped { get; set; }
        public long Replaced { get; set; }
        public long AlreadyReplaced { get; set; }
        public long GoogleDriveLinksFound { get; set; }
        public long ReplacedDocs { get; set; }
        public long ReplacedSheets { get; set; }
        public long ReplacedSlides { get; set; }
        public long ReplacedFolders { get; set; }
        public long ReplacedOther { get; set; }
        public bool HadNoLinks { get; set; }
    }

    /// <summary>One user's link parser figures, with the user they belong to.</summary>
    public class LinkParserUserRow
    {
        public string UserId { get; set; }
        public LinkParserUserStatistics Stats { get; set; }
    }
}

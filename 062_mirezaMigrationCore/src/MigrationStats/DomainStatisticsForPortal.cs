namespace mireza.Migration.Core.MigrationStats
{
    /// <summary>
    /// Totals of a domain for the portal: counts and sizes per item type, folders and the results of
    /// the link parser. FullDomainStats tells whether the totals cover the whole domain or only what
    /// changed since the last send.
    /// </summary>
    public class DomainStatisticsForPortal : StatisticsForPortalBase
    {
        public bool FullDomainStats { get; set; }

        public long TotalSize { get; set; }

        public long TotalCount { get; set; }

        public long CountMail { get; set; }

        public long SizeMail { get; set; }

        public long CountAppointments { get; set; }

        public long SizeAppointments { get; set; }

        public long CountContacts { get; set; }

        public long SizeContacts { get; set; }

        public long CountGroups { get; set; }

        public long SizeGroups { get; set; }

        public long CountOther { get; set; }

        public long SizeOther { get; set; }

        public long CountTasks { get; set; }

        public long SizeTasks { get; set; }

        public long CountDocuments { get; set; }

        public long SizeDocuments { get; set; }

        public long CountNotes { get; set; }

        public long SizeNotes { get; set; }

        public long CountFolders { get; set; }

        public long SizeFolders { get; set; }

        public long CountDocumentFolders { get; set; }

        public long LinkParserScanned { get; set; }

        public long LinkParserMapped { get; set; }

        public long LinkParserReplaced { get; set; }

        public long LinkParserAlreadyReplaced { get; set; }

        public long LinkParserNoLinksUsers { get; set; }

        public long LinkParserReplacedDocs { get; set; }

        public long LinkParserReplacedSheets { get; set; }

        public long LinkParserReplacedSlides { get; set; }

        public long LinkParserReplacedFolders { get; set; }

        public long LinkParserReplacedOther { get; set; }
    }
}

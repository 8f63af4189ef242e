namespace mireza.Migration.Report
{
    /// <summary>
    /// The rest of Cover (written for the build): the cover's titles and measures.
    /// </summary>
    public partial class Cover
    {
        private const string DEFAULT_COVER_TITLE = "Migration Report";
        private const string FORMAT_COVER_TITLE = "{0}: {1}";
        private const string FORMAT_USER_COVER_TITLE = "{0}: {1} - {2}";
        private const string COVER_DATE_LABEL = "Date: ";
        private const string COVER_SPACING = "2cm";
        private const string COVER_IMAGE_WIDTH = "16cm";
        private const string TITLE_SPACE_BEFORE = "1cm";
        private const string TITLE_SPACE_AFTER = "1cm";
    }
}

namespace mireza.Migration.Report
{
    /// <summary>Formats of the values written into the scan reports.</summary>
    public static class ReportConstants
    {
        /// <summary>Dates and times in the reports: sortable, to the second.</summary>
        public const string dateFormat = "yyyy-MM-dd HH:mm:ss";
    }
}

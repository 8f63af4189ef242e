namespace mireza.Migration.Google.DriveReadiness
{
    /// <summary>
    /// One issue the Drive readiness scan found: the item (user, group, file...), what is wrong and how
    /// serious it is; the scanner writes the list to a CSV report.
    /// </summary>
    public class DriveReadinessEntry
    {
        public string Id { get; set; }

        public string GroupId { get; set; }

        public DriveReadinessIssueType IssueType { get; set; }

        public DriveReadinessItemType ItemType { get; set; }

        public DriveReadinessSeverity Severity { get; set; }

        public string Description { get; set; }
    }
}

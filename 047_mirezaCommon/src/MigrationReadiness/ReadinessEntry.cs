/*
 * Describes one readiness finding as a plain mutable record: identifiers, the kind of item and
 * issue, a description and a severity. The parameterless constructor sets nothing, so the strings
 * start null and the enum properties hold their default values until assigned.
 */
namespace mireza.Common.MigrationReadiness
{
    public class ReadinessEntry
    {
        private string _Id;
        /// <summary>
        /// Stored as given; nothing here checks it against Id or any other entry.
        /// </summary>
        private string _GroupId;
        private ReadinessItemType _ItemType;
        private ReadinessIssueType _IssueType;
        private string _Description;
        private ReadinessSeverity _Severity;

        public ReadinessEntry()
        { }

        public string Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        public string GroupId
        {
            get { return _GroupId; }
            set { _GroupId = value; }
        }

        public ReadinessItemType ItemType
        {
            get { return _ItemType; }
            set { _ItemType = value; }
        }

        public ReadinessIssueType IssueType
        {
            get { return _IssueType; }
            set { _IssueType = value; }
        }

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        public ReadinessSeverity Severity
        {
            get { return _Severity; }
            set { _Severity = value; }
        }
    }
}

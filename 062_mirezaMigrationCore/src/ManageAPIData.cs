/*
 * Holds one user's migration status record that ManageHelper serializes with camelCase names and
 * posts to the manage API. MigrationStatus starts as an empty string, and the other fields start
 * at null or zero until they are set.
 */
namespace mireza.Migration.Core
{
    public class ManageAPIData
    {
        private string _userStableId;
        private string _userEmail;
        private string _configurationId;
        private string _configurationName;
        private int _sourcePlatform;
        private long _runDate;
        private int _migrationState;
        private string _migrationStatus = string.Empty;
        private int _migrationPhase;

        public string UserStableId { get => _userStableId; set => _userStableId = value; }
        public string UserEmail { get => _userEmail; set => _userEmail = value; }
        public string ConfigurationId { get => _configurationId; set => _configurationId = value; }
        public string ConfigurationName { get => _configurationName; set => _configurationName = value; }
        public int SourcePlatform { get => _sourcePlatform; set => _sourcePlatform = value; }
        /// <summary>
        /// Unix time in seconds, as set by ManageHelper from the configuration's last migration
        /// start time.
        /// </summary>
        public long RunDate { get => _runDate; set => _runDate = value; }
        public int MigrationState { get => _migrationState; set => _migrationState = value; }

        public string MigrationStatus { get => _migrationStatus; set => _migrationStatus = value; }
        public int MigrationPhase { get => _migrationPhase; set => _migrationPhase = value; }
    }
}

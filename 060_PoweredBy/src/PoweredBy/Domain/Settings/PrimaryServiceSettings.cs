namespace PoweredBy.Domain.Settings
{
    /// <summary>
    /// Settings for the primary service, adding multi-service coordination options to the secondary
    /// settings it inherits.
    /// </summary>
    public class PrimaryServiceSettings : SecondaryServiceSettings
    {
        public PrimaryServiceSettings()
        {

        }

        /// <summary>
        /// Gets or sets whether or not a secondary service should be run on startup of the primary service based on azure secrets set
        /// </summary>
        private bool _runSecondaryService = false;
        public bool RunSecondaryService { get => _runSecondaryService; set => _runSecondaryService = value; }

        /// <summary>
        /// max batches grpc will allow to run concurrently. 0 for unlimited
        /// </summary>
        private uint _maxConcurrentBatches = 0; 
        /// <summary>
        /// Zero means no limit, so unset configuration leaves batch concurrency unbounded.
        /// </summary>
        public uint MaxConcurrentBatches { get => _maxConcurrentBatches; set => _maxConcurrentBatches = value; }

        /// <summary>
        /// redis instance location for multi primary communication
        /// </summary>
        private string _redisLocation = string.Empty; 
        public string RedisLocation { get => _redisLocation; set => _redisLocation = value; }

        /// <summary>
        /// should the primary allocate batches from the most busy first or each service gets 1 and then rotate through
        /// includes client max batches per second restriction
        /// </summary>
        private bool _allocateMigrationItemsBusyFirst = false;
        /// <summary>
        /// When false, batches are handed out one per service in rotation; when true, the busiest
        /// are served first.
        /// </summary>
        public bool AllocateMigrationItemsBusyFirst { get => _allocateMigrationItemsBusyFirst; set => _allocateMigrationItemsBusyFirst = value; }

        /// <summary>
        /// Gets or sets whether or not outdated secondary services should be upgraded automatically
        /// </summary>
        private bool _autoUpgradeOutdatedSecondaryServices = false;
        public bool AutoUpgradeOutdatedSecondaryServices { get => _autoUpgradeOutdatedSecondaryServices; set => _autoUpgradeOutdatedSecondaryServices = value; }
    }
}

/*
 * Exposes a custom application configuration section named ServiceBusConfiguration. It is read
 * once through ConfigurationManager into a static instance, and GetConfiguration hands that
 * instance out. Each property maps to an attribute of the same name and reads back through the
 * section's indexer, so an absent optional attribute yields its declared DefaultValue. Most values
 * are durations, counts or switches, with the unit in the name where one is given, such as Mins,
 * Seconds or Milliseconds. Only MasterPersistStateIntervalMinutes adds logic of its own, replacing
 * out-of-range values with 15. Setters change the loaded object in memory only and write nothing
 * back to the file.
 */
using System.Configuration;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    /// <summary>
    /// Deriving from ConfigurationSection lets the .NET configuration system create and fill this
    /// type when the configuration file declares the section with it. The ConfigurationProperty
    /// attributes below drive the mapping from attributes to properties.
    /// </summary>
    public class ServiceBusConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Initialized once, when the type is first used. The as cast yields null when no section
        /// with this name exists or it is of another type, so every caller gets the same instance
        /// or the same null. Errors while reading the section surface at that first use.
        /// </summary>
        private static readonly ServiceBusConfiguration Current = ConfigurationManager.GetSection("ServiceBusConfiguration") as ServiceBusConfiguration;

        /// <summary>
        /// The only required attribute, so loading the section fails with a configuration error
        /// when it is missing.
        /// </summary>
        [ConfigurationProperty("Endpoint", IsRequired = true)]
        public string Endpoint
        {
            // The indexer returns an object, and ToString turns it into the string the caller
            // sees.
            get { return this["Endpoint"].ToString(); }
            set { this["Endpoint"] = value; }
        }

        [ConfigurationProperty("RunMaster", IsRequired = false, DefaultValue = false)]
        public bool RunMaster
        {
            // The cast works because the configuration system converts the attribute text into the
            // declared property type when it loads the section. The same holds for every bool and
            // int getter below.
            get { return (bool)this["RunMaster"]; }
            set { this["RunMaster"] = value; }
        }

        /// <summary>
        /// RunMaster and RunSlave are independent switches, both false by default, so one process
        /// can enable either, both or neither.
        /// </summary>
        [ConfigurationProperty("RunSlave", IsRequired = false, DefaultValue = false)]
        public bool RunSlave
        {
            get { return (bool)this["RunSlave"]; }
            set { this["RunSlave"] = value; }
        }

        [ConfigurationProperty("MigrationQueueScanInterval", IsRequired = false, DefaultValue = 5000)]
        public int MigrationQueueScanInterval
        {
            get { return (int)this["MigrationQueueScanInterval"]; }
            set { this["MigrationQueueScanInterval"] = value; }
        }

        [ConfigurationProperty("ValidateSslCerts", IsRequired = false, DefaultValue = true)]
        public bool ValidateSslCerts
        {
            get { return (bool)this["ValidateSslCerts"]; }
            set { this["ValidateSslCerts"] = value; }
        }

        [ConfigurationProperty("Heartbeat", IsRequired = false, DefaultValue = 60000)]
        public int Heartbeat
        {
            get { return (int)this["Heartbeat"]; }
            set { this["Heartbeat"] = value; }
        }

        [ConfigurationProperty("SlaveDeadTimeoutMins", IsRequired = false, DefaultValue = 10)]
        public int SlaveDeadTimeoutMins
        {
            get { return (int)this["SlaveDeadTimeoutMins"]; }
            set { this["SlaveDeadTimeoutMins"] = value; }
        }

        [ConfigurationProperty("IgnoreFailedSlaveTimeMins", IsRequired = false, DefaultValue = 20)]
        public int IgnoreFailedSlaveTimeMins
        {
            get { return (int)this["IgnoreFailedSlaveTimeMins"]; }
            set { this["IgnoreFailedSlaveTimeMins"] = value; }
        }

        [ConfigurationProperty("MaxCompleteMigrations", IsRequired = false, DefaultValue = 2)]
        public int MaxCompleteMigrations
        {
            get { return (int)this["MaxCompleteMigrations"]; }
            set { this["MaxCompleteMigrations"] = value; }
        }

        [ConfigurationProperty("MaxUsersPerNode", IsRequired = false, DefaultValue = 5)]
        public int MaxUsersPerNode
        {
            get { return (int)this["MaxUsersPerNode"]; }
            set { this["MaxUsersPerNode"] = value; }
        }

        [ConfigurationProperty("LimitSlaveErrors", IsRequired = false, DefaultValue = 5)]
        public int LimitSlaveErrors
        {
            get { return (int)this["LimitSlaveErrors"]; }
            set { this["LimitSlaveErrors"] = value; }
        }

        [ConfigurationProperty("ReRunFailedMigrationItemAttempt", IsRequired = false, DefaultValue = 5)]
        public int ReRunFailedMigrationItemAttempt
        {
            get { return (int)this["ReRunFailedMigrationItemAttempt"]; }
            set { this["ReRunFailedMigrationItemAttempt"] = value; }
        }

        [ConfigurationProperty("TimeLimitToProcessItemMins", IsRequired = false, DefaultValue = 5)]
        public int TimeLimitToProcessItemMins
        {
            get { return (int)this["TimeLimitToProcessItemMins"]; }
            set { this["TimeLimitToProcessItemMins"] = value; }
        }

        [ConfigurationProperty("TimeLimitToWaitAvailableSlaveMins", IsRequired = false, DefaultValue = 10)]
        public int TimeLimitToWaitAvailableSlaveMins
        {
            get { return (int)this["TimeLimitToWaitAvailableSlaveMins"]; }
            set { this["TimeLimitToWaitAvailableSlaveMins"] = value; }
        }

        [ConfigurationProperty("MessageTimeToLiveSeconds", IsRequired = false, DefaultValue = 300)]
        public int MessageTimeToLiveSeconds
        {
            get { return (int)this["MessageTimeToLiveSeconds"]; }
            set { this["MessageTimeToLiveSeconds"] = value; }
        }

        [ConfigurationProperty("MasterSlaveTimeoutMins", IsRequired = false, DefaultValue = 10)]
        public int MasterSlaveTimeoutMins
        {
            get { return (int)this["MasterSlaveTimeoutMins"]; }
            set { this["MasterSlaveTimeoutMins"] = value; }
        }

        [ConfigurationProperty("NServiceBusMonitorIntervalMins", IsRequired = false, DefaultValue = 3)]
        public int NServiceBusMonitorIntervalMins
        {
            get { return (int)this["NServiceBusMonitorIntervalMins"]; }
            set { this["NServiceBusMonitorIntervalMins"] = value; }
        }

        [ConfigurationProperty("MasterHeartbeatIntervalMilliseconds", IsRequired = false, DefaultValue = 30000)]
        public int MasterHeartbeatIntervalMilliseconds
        {
            get { return (int)this["MasterHeartbeatIntervalMilliseconds"]; }
            set { this["MasterHeartbeatIntervalMilliseconds"] = value; }
        }

        /// <summary>
        /// 180000 milliseconds is 3 minutes, six times the default 30000 master heartbeat interval
        /// above. Nearby timeouts such as MasterSlaveTimeoutMins count minutes instead, so mind the
        /// unit when comparing them.
        /// </summary>
        [ConfigurationProperty("MasterDeadTimeoutMilliseconds", IsRequired = false, DefaultValue = 180000)]
        public int MasterDeadTimeoutMilliseconds
        {
            get { return (int)this["MasterDeadTimeoutMilliseconds"]; }
            set { this["MasterDeadTimeoutMilliseconds"] = value; }
        }

        [ConfigurationProperty("MaxStartAttempts", IsRequired = false, DefaultValue = 100)]
        public int MaxStartAttempts
        {
            get { return (int)this["MaxStartAttempts"]; }
            set { this["MaxStartAttempts"] = value; }
        }

        [ConfigurationProperty("DelayBetweenStartAttemptsMilliseconds", IsRequired = false, DefaultValue = 5000)]
        public int DelayBetweenStartAttemptsMilliseconds
        {
            get { return (int)this["DelayBetweenStartAttemptsMilliseconds"]; }
            set { this["DelayBetweenStartAttemptsMilliseconds"] = value; }
        }

        [ConfigurationProperty("AllocateMigrationItemsBasedOnParentConfiguration", IsRequired = false, DefaultValue = false)]
        public bool AllocateMigrationItemsBasedOnParentConfiguration
        {
            get { return (bool)this["AllocateMigrationItemsBasedOnParentConfiguration"]; }
            set { this["AllocateMigrationItemsBasedOnParentConfiguration"] = value; }
        }

        [ConfigurationProperty("RedisLocation", IsRequired = false, DefaultValue = "")]
        public string RedisLocation
        {
            get { return this["RedisLocation"].ToString(); }
            set { this["RedisLocation"] = value; }
        }

        [ConfigurationProperty("MinimumAvailableMemoryInMBytes", IsRequired = false, DefaultValue = 50)]
        public int MinimumAvailableMemoryInMBytes
        {
            get { return (int)this["MinimumAvailableMemoryInMBytes"]; }
            set { this["MinimumAvailableMemoryInMBytes"] = value; }
        }

        [ConfigurationProperty("ControlMigrationDependOnAvailableMemory", IsRequired = false, DefaultValue = true)]
        public bool ControlMigrationDependOnAvailableMemory
        {
            get { return (bool)this["ControlMigrationDependOnAvailableMemory"];}
            set { this["ControlMigrationDependOnAvailableMemory"] = value;}
        }

        /// <summary>
        /// An unconfigured value returns the default of 1 unchanged. The getter's fallback of 15
        /// applies only to values outside the accepted range or to text that does not parse.
        /// </summary>
        [ConfigurationProperty("MasterPersistStateIntervalMinutes", IsRequired = false, DefaultValue = 1)]
        public int MasterPersistStateIntervalMinutes
        {
            get
            {
                int minutes;
                // Parsing the text form instead of casting means a non-integer value gives the
                // fallback rather than an exception.
                if (int.TryParse(this["MasterPersistStateIntervalMinutes"].ToString(), out minutes))
                {
                    // The accepted range is 0 to 1000 inclusive. For example, 0 and 1000 pass
                    // through unchanged, while -1 or 1001 become 15.
                    if (minutes < 0 || minutes > 1000) minutes = 15;
                }
                else
                {
                    // Text that is not an integer also becomes 15.
                    minutes = 15;
                }
                return minutes;
            }
            set { this["MasterPersistStateIntervalMinutes"] = value; }
        }

        [ConfigurationProperty("AllocateMigrationItemsBusyFirst", IsRequired = false, DefaultValue = false)]
        public bool AllocateMigrationItemsBusyFirst
        {
            get { return (bool)this["AllocateMigrationItemsBusyFirst"]; }
            set { this["AllocateMigrationItemsBusyFirst"] = value; }
        }

        /// <summary>
        /// Returns the instance cached at type initialization rather than reading the file again,
        /// so later edits to the file are not seen. It is null when the section is absent.
        /// </summary>
        public static ServiceBusConfiguration GetConfiguration()
        {
            return Current;
        }
    }
}

namespace PoweredBy.MigrationInterface.Grpc;

/// <summary>
/// Defaults for coordinating the primary and secondary services. The units differ from setting to
/// setting (milliseconds, seconds or minutes), as each name or summary states. Related timeouts
/// must stay longer than their intervals. With the defaults, a 60000 ms heartbeat against a
/// 3-minute dead timeout allows three missed heartbeats. A 30000 ms primary heartbeat against a
/// 180000 ms primary dead timeout allows six. Lowering a timeout below its interval would mark
/// healthy services dead. MaxStartAttempts 100 with a 5000 ms delay gives roughly 500 seconds,
/// about 8.3 minutes, of connection retries. MinimumAvailableMemoryInMBytes applies only while
/// ControlMigrationDependOnAvailableMemory is true. With both defaults, a service with less than 50
/// MB free picks no new item.
/// </summary>
public class ServiceConfig : System.Configuration.ConfigurationSection
{
    /// <summary>
    /// The "ServiceConfig" section of the service's .config file; the defaults below when the
    /// file has no such section.
    /// </summary>
    public static ServiceConfig GetConfiguration() =>
        System.Configuration.ConfigurationManager.GetSection("ServiceConfig") as ServiceConfig ?? new ServiceConfig();

    /// <summary>
    /// Each attribute of the section sets the property of the same name (case ignored), converted
    /// to the property's type with the invariant culture; an unknown name is a configuration error.
    /// </summary>
    protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
    {
        var property = GetType().GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.DeclaredOnly);
        if (property == null || !property.CanWrite)
        {
            return false;
        }

        property.SetValue(this, Convert.ChangeType(value, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
        return true;
    }

    /// <summary>
    /// Determines whether primary service need to be run by current service or not.
    /// This property provides whether the service will process migration items or not. 
    /// </summary>
    public bool RunPrimaryService { get; set; } = false;
    
    /// <summary>
    /// Determines whether secondary service need to be run by current service or not.
    /// This property provides whether the service will process migration items or not.
    /// </summary>
    public bool RunSecondaryService { get; set; } = false;

    /// <summary>
    /// Get the interval of time (in milliseconds) for which primary service will scan database for any updated data.
    /// </summary>
    public int MigrationQueueScanInterval { get; set; } = 5000;
    
    /// <summary>
    /// Gets whether ssl certificate validation needs to be performed or not.
    /// </summary>
    public bool ValidateSslCerts { get; set; } = true;           
    
    /// <summary>
    /// Time interval (in milliseconds) to send heartbeat from secondary to primary and vise-versa.
    /// </summary>
    public int Heartbeat { get; set; } = 60000;   
    
    /// <summary>
    /// Declare Migration Service Secondary as 'Dead' after this time without heartbeat (in minutes).
    /// </summary>
    public int SecondaryServiceDeadTimeoutMins { get; set; } = 3;   
    
    /// <summary>
    /// Gets time of attempt to process items will be ignored by migration service secondary if last attempt was not
    /// successful for the last specified time. 
    /// </summary>
    public int IgnoreFailedSecondaryServiceTimeMins { get; set; } = 20;  
    
    /// <summary>
    /// Gets how many items can be processed in parallel by a single service.
    /// </summary>
    public int MaxCompleteMigrations { get; set; } = 2;
                
    /// <summary>
    /// max. number of users allowed to be migrated by a node
    /// </summary>
    public int MaxUsersPerNode { get; set; } = 5;  
    
    /// <summary>
    /// Gets how many times service errors are allowed to occurred until the secondary services will generate a 'Fault'.
    /// </summary>
    public int LimitSecondaryServiceErrors { get; set; } = 5;  
    
    /// <summary>
    /// Gets how many times item can be tried to allocate and re-process regardless it was processed not successfully or timeout occurred
    /// </summary>
    public int ReRunFailedMigrationItemAttempt { get; set; } = 5;
    
    /// <summary>
    /// Gets how long item can be processed until it will be marked as a 'Failed'
    /// </summary>
    public int TimeLimitToProcessItemMins { get; set; } = 5;  
    
    /// <summary>
    /// Gets how much time to wait until a secondary services will be available (Alive) to start processing a first 'Requested' migration item.
    /// </summary>
    public int TimeLimitToWaitAvailableSecondaryServicesMins { get; set; } = 10;  
    
    /// <summary>
    /// Gets for how long to persist message if that receiver is unavailable
    /// </summary>
    public int MessageTimeToLiveSeconds { get; set; } = 120;   
    
    /// <summary>
    /// Gets the timeout when we declare that secondary service and its migration node is unavailable.
    /// All migration items will deallocate (released) for this node.
    /// </summary>
    public int PrimarySecondaryTimeoutMins { get; set; } = 10;
    
    /// <summary>
    /// Gets time interval when the service will send the Heartbeat
    /// </summary>
    public int PrimaryHeartbeatIntervalMilliseconds { get; set; } = 30000;

    /// <summary>
    /// Gets delay in milliseconds to declare service as dead if no heartbeat received in a given timeout
    /// </summary>
    public int PrimaryDeadTimeoutMilliseconds { get; set; } = 180000;
    
    /// <summary>
    /// Gets how many times the service will try to connect to a primary service
    /// </summary>
    public int MaxStartAttempts { get; set; } = 100;

    /// <summary>
    /// Gets delay between attempts
    /// </summary>
    public int DelayBetweenStartAttemptsMilliseconds { get; set; } = 5000;
    
    /// <summary>
    /// Gets whether assigned nodes parent will be picked only or all non-assigned ones in case if current node dedicated for this.
    /// </summary>
    public bool AllocateMigrationItemsBasedOnParentConfiguration { get; set; } = false;
    /// <summary>
    /// This is the only interval whose name gives no unit, so check how it is read before changing
    /// the value.
    /// </summary>
    public int TrackPostgreIdleConnectionsInterval { get; set; } = 120;

    /// <summary>
    /// Gets the interval (in seconds) to log RAM metrics.
    /// </summary>
    public int RamMetricsLoggingIntervalSeconds { get; set; } = 300;
    
    /// <summary>
    /// Gets the interval (in seconds) to log Redis metrics.
    /// </summary>
    public int RedisMetricsLoggingIntervalSeconds { get; set; } = 30;
    
    /// <summary>
    /// Gets the Redis location.
    /// </summary>
    public string RedisLocation { get; set; } = string.Empty;
    
    /// <summary>
    /// Gets the minimum RAM a service expected to have. If available RAM is less, service won't pick a new item to migrate.
    /// </summary>
    public int MinimumAvailableMemoryInMBytes { get; set; } = 50;

    /// <summary>
    /// Gets whether the service will decide to process an item if available RAM is less specified. 
    /// </summary>
    public bool ControlMigrationDependOnAvailableMemory { get; set; } = true;
    
    /// <summary>
    /// Gets interval (in minutes) to persist the node state for a secondary service. 
    /// </summary>
    public int PrimaryPersistStateIntervalMinutes { get; set; } = 1;
    /// <summary>
    /// Defaults to false. This allocation mode is opt-in.
    /// </summary>
    public bool AllocateMigrationItemsBusyFirst { get; set; } = false;
}

/*
 * Edits the migration service's executable configuration file through a settings object meant for
 * a property-grid style editor. The constructor opens the config file of the service executable
 * and takes two sections from it: ServiceConfig and GrpcServicePortsConfig. Each public property
 * reads and writes one value on one of those section objects in memory, and its ComponentModel
 * attributes give the editor a category, label, help text, default and read-only flag. Nothing
 * reaches disk until Save writes the changes back to the file opened at construction, so callers
 * construct, edit the properties, then call Save.
 */
using PoweredBy.MigrationInterface.Grpc;
using MelveVia.Grpc.Common.Configs;
using System.ComponentModel;
using System.Configuration;
using System.IO;

[DefaultProperty("Endpoint")]
internal sealed class ServiceSettings
{
    /// <summary>
    /// Comes from GetSection with an `as` cast, so it is null when the section is absent or is not
    /// a ServiceConfig, and every property that reads it would then throw NullReferenceException.
    /// </summary>
    private readonly ServiceConfig _serviceConfig;
    /// <summary>
    /// Backs only the three port properties and, like the service section, is null if the
    /// GrpcServicePortsConfig section is missing or of another type.
    /// </summary>
    private readonly GrpcServicePortsConfig _grpcServicePortsConfig;
    /// <summary>
    /// Both sections are taken from this one Configuration, so a single Save persists edits made
    /// through either of them.
    /// </summary>
    private readonly Configuration _configuration;

    public ServiceSettings(bool isMigrationService)
    {
        // OpenExeConfiguration loads the file named by the executable path plus ".config". When
        // isMigrationService is false, string.Format puts the platform separator at each {0},
        // giving "..\..\Service\MelveVia.MigrationService.exe" on Windows: two directories up,
        // then into Service.
        _configuration =
            ConfigurationManager.OpenExeConfiguration(isMigrationService
                ? "MelveVia.MigrationService.exe"
                : string.Format("..{0}..{0}{1}{0}{2}", Path.DirectorySeparatorChar,
                    "Service", "MelveVia.MigrationService.exe"));

        // The section name must match the name declared in the config file; the cast yields null
        // rather than throwing on a type mismatch.
        _serviceConfig = _configuration.GetSection("ServiceConfig") as ServiceConfig;
        _grpcServicePortsConfig = _configuration.GetSection("GrpcServicePortsConfig") as GrpcServicePortsConfig;
    }

    /// <summary>
    /// PropertyGrid sorts categories alphabetically, and a tab sorts before any letter, so three
    /// leading tabs put Services above the two-tab categories such as Migration Limits and System
    /// Timeouts.
    /// </summary>
    [Category("\t\t\tServices")]
    [DisplayName("Validate SSL Certificates")]
    [DefaultValue(true)]
    [Description("Whether the service should validate SSL certifcates of services it connects to.")]
    public bool ValidateSslCerts {
        // Every property reads and writes straight through to the section object, with no
        // validation or range check, so any bool or int the editor accepts is stored as given.
        get => _serviceConfig.ValidateSslCerts;
        set => _serviceConfig.ValidateSslCerts = value;
    }

    [Category("\t\t\tServices")]
    [DisplayName("Run Primary Service")]
    [DefaultValue(true)]
    [Description("Determines whether the primary service is run. Only one primary service per migration network should be run.")]
    public bool RunPrimaryService {
        get => _serviceConfig.RunPrimaryService;
        set => _serviceConfig.RunPrimaryService = value;
    }

    [Category("\t\t\tServices")]
    [DisplayName("Run Secondary Service")]
    [DefaultValue(true)]
    [Description("Determines whether the secondary service is run. Many secondary services can be run within one migration network. Secondary and primary can run on the same server.")]
    public bool RunSecondaryService {
        get => _serviceConfig.RunSecondaryService;
        set => _serviceConfig.RunSecondaryService = value;
    }

    [Category("\t\t\tServices")]
    [DisplayName("Heartbeat")]
    [DefaultValue(60_000)]
    [Description("The interval between heartbeats, where the secondary services provide information to the primary service about their state.")]
    public int Heartbeat {
        get => _serviceConfig.Heartbeat;
        set => _serviceConfig.Heartbeat = value;
    }

    [Category("\t\t\tServices")]
    [DisplayName("Maximum Start Attempts")]
    [DefaultValue(100)]
    [Description("The number of times to attempt to start the service.")]
    public int MaxStartAttempts {
        get => _serviceConfig.MaxStartAttempts;
        set => _serviceConfig.MaxStartAttempts = value;
    }

    [Category("\t\t\tServices")]
    [DisplayName("Start Attempt Delay (ms)")]
    [DefaultValue(5_000)]
    [Description("If service startup fails, the time to wait before retrying to start the service.")]
    public int DelayBetweenStartAttemptsMilliseconds {
        get => _serviceConfig.DelayBetweenStartAttemptsMilliseconds;
        set => _serviceConfig.DelayBetweenStartAttemptsMilliseconds = value;
    }
        
    /// <summary>
    /// Two tabs rank this category after Services and, by alphabetical order, ahead of System
    /// Timeouts and Migration Balancer.
    /// </summary>
    [Category("\t\tMigration Limits")]
    [DisplayName("Maximum Complete Migrations")]
    [Description("The maximum number of concurrent overall migrations.")]
    [DefaultValue(2)]
    public int MaxCompleteMigrations {
        get => _serviceConfig.MaxCompleteMigrations;
        set => _serviceConfig.MaxCompleteMigrations = value;
    }

    [Category("\t\tMigration Limits")]
    [DisplayName("Maximum User Migrations")]
    [DefaultValue(20)]
    [Description("The maximum number of user migrations to run per secondary service.")]
    public int MaxUsersPerNode {
        get => _serviceConfig.MaxUsersPerNode;
        set => _serviceConfig.MaxUsersPerNode = value;
    }

    [Category("\t\tMigration Limits")]
    [DisplayName("Migration Queue Scan Interval")]
    [DefaultValue(5_000)]
    [Description("The interval at which the migration queue will be scanned to check whether any migrations are waiting to process.")]
    public int MigrationQueueScanInterval {
        get => _serviceConfig.MigrationQueueScanInterval;
        set => _serviceConfig.MigrationQueueScanInterval = value;
    }

    /// <summary>
    /// With no Category attribute, this property and the retry count below land in the grid's
    /// default Misc group.
    /// </summary>
    [DisplayName("Secondary Maximum Error Count")]
    [DefaultValue(5)]
    [Description("The maximum number of serious system errors that can occur on a secondary service before it will be taken out of operation.")]
    public int LimitSecondaryServiceErrors {
        get => _serviceConfig.LimitSecondaryServiceErrors;
        set => _serviceConfig.LimitSecondaryServiceErrors = value;
    }

    [DisplayName("Failed Migration Retry Count")]
    [DefaultValue(5)]
    [Description("The maximum number of times to retry a migration if it fails due to a system error.")]
    public int ReRunFailedMigrationItemAttempt {
        get => _serviceConfig.ReRunFailedMigrationItemAttempt;
        set => _serviceConfig.ReRunFailedMigrationItemAttempt = value;
    }

    /// <summary>
    /// Units differ across this category and are given only in property names and labels: minutes
    /// here, seconds for the message time to live, milliseconds for the primary heartbeat and dead
    /// timeout.
    /// </summary>
    [Category("\t\tSystem Timeouts")]
    [DisplayName("Unresponsive Secondary Timeout (mins)")]
    [DefaultValue(3)]
    [Description("The maximum time to wait for statuses from secondary services before they are marked as inactive and possibly removed from operation.")]
    public int SecondaryServiceDeadTimeoutMins {
        get => _serviceConfig.SecondaryServiceDeadTimeoutMins;
        set => _serviceConfig.SecondaryServiceDeadTimeoutMins = value;
    }

    [Category("\t\tSystem Timeouts")]
    [DisplayName("Ignore Unresponsive Secondary (mins)")]
    [DefaultValue(20)]
    [Description("The amount of time to ignore a secondary service that has previously failed.")]
    public int IgnoreFailedSecondaryServiceTimeMins {
        get => _serviceConfig.IgnoreFailedSecondaryServiceTimeMins;
        set => _serviceConfig.IgnoreFailedSecondaryServiceTimeMins = value;
    }

    [Category("\t\tSystem Timeouts")]
    [DisplayName("Migration Item Processing Timeout (mins)")]
    [Description("The amount of time to process a migration item on a secondary service.")]
    [DefaultValue(5)]
    public int TimeLimitToProcessItemMins {
        get => _serviceConfig.TimeLimitToProcessItemMins;
        set => _serviceConfig.TimeLimitToProcessItemMins = value;
    }

    [Category("\t\tSystem Timeouts")]
    [DisplayName("Available Secondary Wait Time (mins)")]
    [DefaultValue(10)]
    [Description("The time to wait from the start of a migration before failing if no secondary service is available.")]
    public int TimeLimitToWaitAvailableSecondaryServicesMins {
        get => _serviceConfig.TimeLimitToWaitAvailableSecondaryServicesMins;
        set => _serviceConfig.TimeLimitToWaitAvailableSecondaryServicesMins = value;
    }

    /// <summary>
    /// The default of 300 seconds equals five minutes.
    /// </summary>
    [Category("\t\tSystem Timeouts")]
    [DisplayName("Message time to live (seconds)")]
    [DefaultValue(300)]
    [Description("The timeout to apply to messages delivered when communicating between machines. If service gets a message older than this setting the message will be ignored.")]
    public int MessageTimeToLiveSeconds {
        get => _serviceConfig.MessageTimeToLiveSeconds;
        set => _serviceConfig.MessageTimeToLiveSeconds = value;
    }

    [Category("\t\tSystem Timeouts")]
    [DisplayName("Primary Secondary Timeout (mins)")]
    [DefaultValue(10)]
    [Description("The timeout to apply to messages processed when communicating between the primary services and secondary services. If the secondary sees a message older than this setting it will be ignored.")]
    public int PrimarySecondaryTimeoutMins {
        get => _serviceConfig.PrimarySecondaryTimeoutMins;
        set => _serviceConfig.PrimarySecondaryTimeoutMins = value;
    }

    [Category("\t\tSystem Timeouts")]
    [DisplayName("Primary Heartbeat (ms)")]
    [DefaultValue(30_000)]
    [Description("The interval between heartbeats, where the primary service updates its alive status.")]
    public int PrimaryHeartbeatIntervalMilliseconds {
        get => _serviceConfig.PrimaryHeartbeatIntervalMilliseconds;
        set => _serviceConfig.PrimaryHeartbeatIntervalMilliseconds = value;
    }

    /// <summary>
    /// The default of 180_000 ms is three minutes, six times the 30_000 ms primary heartbeat
    /// default, so at the defaults a primary can miss several updates before being treated as dead.
    /// </summary>
    [Category("\t\tSystem Timeouts")]
    [DisplayName("Unresponsive Primary Timeout (ms)")]
    [DefaultValue(180_000)]
    [Description("The maximum time until the primary service is considered as dead. Used to avoid multiple primary services running simultaneously.")]
    public int PrimaryDeadTimeoutMilliseconds {
        get => _serviceConfig.PrimaryDeadTimeoutMilliseconds;
        set => _serviceConfig.PrimaryDeadTimeoutMilliseconds = value;
    }

    /// <summary>
    /// Both balancer flags default to false and are stored separately; nothing here stops both
    /// being set to true at once.
    /// </summary>
    [Category("\t\tMigration Balancer")]
    [DisplayName("Allocate Migration Items Based On Parent")]
    [DefaultValue(false)]
    [Description("Allocate migration items based on configuration or only parent configuration.")]
    public bool AllocateMigrationItemsBasedOnParentConfiguration {
        get => _serviceConfig.AllocateMigrationItemsBasedOnParentConfiguration;
        set => _serviceConfig.AllocateMigrationItemsBasedOnParentConfiguration = value;
    }

    /// <summary>
    /// Marked with the three-tab Services category even though it appears after the balancer
    /// property, so the grid shows it in the Services group, since grouping follows the attribute,
    /// not the order in the source.
    /// </summary>
    [Category("\t\t\tServices")]
    [DisplayName("Primary Persist State Interval (min)")]
    [DefaultValue(15)]
    [Description("Interval to persist migration service state.")]
    public int PrimaryPersistStateIntervalMinutes {
        get => _serviceConfig.PrimaryPersistStateIntervalMinutes;
        set => _serviceConfig.PrimaryPersistStateIntervalMinutes = value;
    }

    [Category("\t\t\tServices")]
    [DisplayName("Redis Server Location")]
    [DefaultValue("")]
    [Description("If the Redis server is not located at the same address as the SQL Server set its address here. Credentials can also be provided e.g. 8.8.8.8 or 8.8.8.8,password=Password1")]
    public string RedisLocation {
        get => _serviceConfig.RedisLocation;
        set => _serviceConfig.RedisLocation = value;
    }

    [Category("\t\t\tServices")]
    [DisplayName("Primary Service Port")]
    [Description("gRPC Primary service port (Server/Client)")]
    [ReadOnly(true)]
    public int PrimaryServicePort {
        get => _grpcServicePortsConfig.PrimaryServicePort;
        set => _grpcServicePortsConfig.PrimaryServicePort = value;
    }

    [Category("\t\t\tServices")]
    [DisplayName("Secondary Service Port")]
    [Description("gRPC Secondary service port (Server/Client)")]
    [ReadOnly(true)]
    public int SecondaryServicePort {
        get => _grpcServicePortsConfig.SecondaryServicePort;
        set => _grpcServicePortsConfig.SecondaryServicePort = value;
    }

    [Category("\t\t\tServices")]
    [DisplayName("Results/Logs Service Port")]
    [Description("gRPC Web results/logs port (Server/Client)")]
    [ReadOnly(true)]
    public int ResultsLogsServicePort {
        get => _grpcServicePortsConfig.ResultsLogsServicePort;
        set => _grpcServicePortsConfig.ResultsLogsServicePort = value;
    }

    [Category("\t\tMigration Balancer")]
    [DisplayName("Allocate Migration Items Busy First")]
    [DefaultValue(false)]
    [Description("Allocate migration items to secondary servers based on busy first algorithm.")]
    public bool AllocateMigrationItemsBusyFirst {
        get => _serviceConfig.AllocateMigrationItemsBusyFirst;
        set => _serviceConfig.AllocateMigrationItemsBusyFirst = value;
    }

    /// <summary>
    /// Must be called after edits, or changes made through the properties stay in memory only.
    /// </summary>
    public void Save() {
        // ConfigurationSaveMode.Modified writes only properties that were changed on the loaded
        // Configuration, back to the same config file opened in the constructor.
        _configuration.Save(ConfigurationSaveMode.Modified);
    }
}

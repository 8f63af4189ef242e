/*
 * Decides whether failed migration items may be retried, either for a whole configuration or for a
 * single user. The constructor takes a snapshot: the live process state, the configuration id
 * parsed from ApplicationName, and the failed message types per user, loaded once from a domain
 * repository; later calls reuse this snapshot. CanRetryMigration runs its checks in a fixed order
 * and returns the reason for the first one that fails. CanRetryUser applies a similar chain to one
 * user during a running migration. RetryFailedItemsGuardFactory builds it with a freshly fetched
 * live state.
 */
using System.Text.Json;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common.Configs;
using mireza.Common.Extensions;
using mireza.Migration.Core;
using mireza.Migration.Core.ParallelMigration;
using mireza.Migration.Core.SqlDatabase.Interfaces;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.BatchConfigSettingsHashing;

namespace PoweredBy.Domain.RetryFailedItems;

public class RetryFailedItemsGuard : IRetryFailedItemsGuard
{
    private readonly Configuration configuration;
    /// <summary>
    /// Fixed for the guard's lifetime: CanRetryUser needs it to be Running, while the archive
    /// lookup needs it to be not active.
    /// </summary>
    private readonly MigrationProcessState migrationLiveState;
    private readonly IArchiveStatisticMigrationRepository archiveStatisticMigrationRepository;
    private readonly IRetryFailedItemsSupportService supportService;
    private readonly IFeaturesConfiguration featuresConfiguration;
    private readonly IMigrationItemRepository migrationItemRepository;
    private readonly IBatchConfigSettingsHasher batchConfigSettingsHasher;
    private readonly Guid configurationId;
    /// <summary>
    /// One key serves both as the import name when filtering items and as the user id in
    /// CanRetryUser.
    /// </summary>
    private readonly IReadOnlyDictionary<string, ISet<MessageType>> failedMessageTypesByUser;

    public RetryFailedItemsGuard(
        Configuration configuration,
        MigrationProcessState migrationLiveState,
        IArchiveStatisticMigrationRepository archiveStatisticMigrationRepository,
        IRetryFailedItemsSupportService supportService,
        IFeaturesConfiguration featuresConfiguration,
        IRepositoryFactory repositoryFactory,
        IConnectionFactory connectionFactory,
        IMigrationItemRepository migrationItemRepository,
        IBatchConfigSettingsHasher batchConfigSettingsHasher)
    {
        this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        this.migrationLiveState = migrationLiveState;
        this.archiveStatisticMigrationRepository = archiveStatisticMigrationRepository ?? throw new ArgumentNullException(nameof(archiveStatisticMigrationRepository));
        this.supportService = supportService ?? throw new ArgumentNullException(nameof(supportService));
        this.featuresConfiguration = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
        this.migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        this.batchConfigSettingsHasher = batchConfigSettingsHasher ?? throw new ArgumentNullException(nameof(batchConfigSettingsHasher));
        // ApplicationName must parse as a GUID, because that value is the configuration id passed
        // to every repository query.
        if (!Guid.TryParse(this.configuration.ApplicationName, out var guid))
        {
            throw new ArgumentException("Application name is not a valid GUID.");
        }
        configurationId = guid;

        // Loaded once here, so the guard sees failures as they stood when it was constructed.
        var repo = repositoryFactory.BuildDomainFailedItemRetryRepository(connectionFactory.ConnectionString, configuration.ImportDomain);
        failedMessageTypesByUser = repo.GetFailedItemTypesByUser(configurationId);
    }

    /// <summary>
    /// Determines whether the migration configured for this service can be retried after a previous
    /// migration finished, meaning no migration processes are currently running for it.
    /// Returns <c>true</c> when every of the following conditions hold:
    /// <list type="bullet">
    /// <item><description><see cref="IFeaturesConfiguration.FeatureFailureItemsRetryEnabled"/> is enabled.</description></item>
    /// <item><description>The latest archived migration summary has the state
    /// <see cref="MigrationProcessState.Completed"/>.</description></item>
    /// <item><description>The archived <c>BatchConfigSettingsHash</c> equals the hash computed for the
    /// current <see cref="Configuration"/>.</description></item>
    /// <item><description>The configuration's migration platform is one of the supported platforms for retry.</description></item>
    /// <item><description>At least one migrated item has a failed message type that is supported by the
    /// platform and enabled for that item.</description></item>
    /// </list>
    /// </summary>
    public bool CanRetryMigration(out MigrationRetryDenialReason denialReason)
    {
        if (!featuresConfiguration.FeatureFailureItemsRetryEnabled)
        {
            denialReason = MigrationRetryDenialReason.FeatureDisabled;
            return false;
        }

        // Null while a migration is active, so an active migration is denied as
        // MigrationNotCompleted.
        var latestArchiveSummaryData = GetLatestArchiveSummaryData(configurationId);
        if (latestArchiveSummaryData is null || latestArchiveSummaryData.State != MigrationProcessState.Completed)
        {
            denialReason = MigrationRetryDenialReason.MigrationNotCompleted;
            return false;
        }

        var archivedBatchConfigSettingsHash = latestArchiveSummaryData.BatchConfigSettingsHash;
        // Without an archived hash there is nothing to compare against, so this is also reported
        // as not completed.
        if (archivedBatchConfigSettingsHash is null)
        {
            denialReason = MigrationRetryDenialReason.MigrationNotCompleted;
            return false;
        }

        // Any change since the archive in the settings covered by the hash denies the retry.
        if (batchConfigSettingsHasher.ComputeHash(configuration) != archivedBatchConfigSettingsHash)
        {
            denialReason = MigrationRetryDenialReason.MigrationSettingsChanged;
            return false;
        }

        var supportedMessageTypes = supportService.GetSupportedMessageTypes(configuration.MigrationPlatform);
        // An empty set means the support service has no entry for this platform.
        if (supportedMessageTypes.Count == 0)
        {
            denialReason = MigrationRetryDenialReason.PlatformNotSupported;
            return false;
        }

        // Keys mapped to an empty set still count here, even though GetFailedMessageTypes later
        // treats them as having no failures.
        var importNames = failedMessageTypesByUser.Keys.ToList();
        if (importNames.Count == 0)
        {
            denialReason = MigrationRetryDenialReason.NoFailedItems;
            return false;
        }

        // Fetches only items marked Migrate whose import name has recorded failures.
        var allItems = migrationItemRepository.GetByConfigurationId(configurationId, new MigrationItemsFilter
        {
            ImportNames = importNames,
            Migrate = true,
        });

        // An item qualifies when at least one of its failed types is supported and enabled on it.
        // For example, failed Mail with Mail supported and item.Mail true qualifies, but failed
        // Document alone with item.Drive false does not.
        var hasPlatformRetryableItems = allItems.ToList().Any(item => GetFailedMessageTypes(item.ImportName)
            .Any(messageType =>
                supportedMessageTypes.Contains(messageType) &&
                IsMessageTypeEnabledForItem(item, messageType)));

        denialReason = hasPlatformRetryableItems ? MigrationRetryDenialReason.None : MigrationRetryDenialReason.NoFailedItemsEnabled;
        return hasPlatformRetryableItems;
    }

    /// <summary>
    /// Determines whether a specific user's failed items can be retried.
    /// </summary>
    public bool CanRetryUser(string userId, MigrationState userMigrationState, ParallelMigrationType parallelMigrationType = ParallelMigrationType.None)
    {
        if (!featuresConfiguration.FeatureFailureItemsRetryEnabled)
        {
            return false;
        }

        // Per-user retry is allowed only while the migration is running, the opposite of the
        // whole-migration check, which needs it to be not active.
        if (migrationLiveState != MigrationProcessState.Running)
        {
            return false;
        }

        if (userMigrationState != MigrationState.Success)
        {
            return false;
        }

        var supportedMessageTypes = supportService.GetSupportedMessageTypes(configuration.MigrationPlatform);
        if (supportedMessageTypes.Count == 0)
        {
            return false;
        }

        var failedMessageTypes = GetFailedMessageTypes(userId);
        if (failedMessageTypes.Count == 0)
        {
            return false;
        }

        // Each failed type must also pass parallelMigrationType.Supports, with None as the default
        // argument.
        return failedMessageTypes.Any(messageType =>
            supportedMessageTypes.Contains(messageType) &&
            parallelMigrationType.Supports(messageType));
    }

    /// <summary>
    /// A missing key and an empty set both give an empty set, so callers never receive null.
    /// </summary>
    private ISet<MessageType> GetFailedMessageTypes(string userId)
    {
        if (failedMessageTypesByUser.TryGetValue(userId, out var failedMessageTypes) && failedMessageTypes.Count > 0)
        {
            return failedMessageTypes;
        }

        return new HashSet<MessageType>();
    }

    private bool IsMessageTypeEnabledForItem(MigrationItem item, MessageType messageType)
    {
        // Maps a message type to the item's section flag; Document is governed by Drive, and any
        // unlisted type counts as disabled.
        return messageType switch
        {
            MessageType.Mail       => item.Mail,
            MessageType.Document      => item.Drive,
            MessageType.LinksParser => item.LinksParser,
            _ => false,
        };
    }

    private ArchiveSummaryData? GetLatestArchiveSummaryData(Guid applicationId)
    {
        ArchiveSummaryData? latestArchiveSummaryData = null;

        // The archive is read only when no migration is active.
        if (!migrationLiveState.IsMigrationActive())
        {
            var latestArchive = archiveStatisticMigrationRepository.GetLatestArchive(applicationId);
            if (latestArchive is not null && !string.IsNullOrEmpty(latestArchive.SerializedArchiveSummaryData))
            {
                // Uses the default System.Text.Json options, so the stored property names must
                // match case-sensitively.
                latestArchiveSummaryData = JsonSerializer.Deserialize<ArchiveSummaryData>(latestArchive.SerializedArchiveSummaryData);
            }
        }

        return latestArchiveSummaryData;
    }

    public enum MigrationRetryDenialReason
    {
        /// <summary>
        /// The only value returned together with true.
        /// </summary>
        None,
        FeatureDisabled,
        MigrationNotCompleted,
        MigrationSettingsChanged,
        PlatformNotSupported,
        NoFailedItems,
        /// <summary>
        /// No retryable failures match the per-item migration sections currently enabled.
        /// </summary>
        NoFailedItemsEnabled,
    }
}

/*
 * Builds a migration start request and stores it, encrypted, keyed by application name. The web
 * path loads a saved configuration and its files, picks which migration items run (items flagged
 * to migrate, users with failed statistics, or users with retryable failed items), maps them to
 * user configurations, turns off data types each object type can't handle, saves the configuration
 * back, and fills the request with caller context. The desktop path maps an in-memory
 * configuration directly. Both paths end in InsertMigrationProcessInternal, which replaces any
 * earlier request stored under the same name.
 */
using MelveVia.Grpc.Common.Models.Enums;
#nullable disable
using MelveVia.Grpc.Common;
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using mireza.Migration.Core.SqlDatabase.Interfaces;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.BatchConfigSettingsHashing;
using PoweredBy.Domain.License;
using PoweredBy.Domain.Utils;
using PoweredBy.Domain.Validation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PoweredBy.Domain.ConfigurationManagment;

public class ConfigurationPreprocessor : IConfigurationPreprocessor
{
    /// <summary>
    /// Secret suffix used in key derivation: hashed with the migration id in
    /// TransformIn/TransformDataOut and joined with the app version for license keys, so changing
    /// it changes every derived key.
    /// </summary>
    private static readonly string Key = "Hq3Z4PD3JFuWTWwlyrxS101WPz7sDE3M+zcTQ1wcN4T0VeOHcTD";
    private readonly IMigrationProcessInternalRepository _migrationProcessInternalRepository;
    private readonly IStatisticMigrationRepository _statisticMigrationRepository;
    private readonly IConfigurationFileRepository _configurationFilesRepository;
    private readonly IMigrationItemRepository _migrationItemRepository;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IUserRepository _userRepository;
    private readonly ILicenseManager _licenseManager;
    private readonly IStorageLocationManager _storageLocationManager;
    private readonly IBatchConfigSettingsHasher _batchConfigSettingsHasher;
    private readonly IRepositoryFactory _repositoryFactory;
    private readonly IConnectionFactory _connectionFactory;
    private readonly ILogger<ConfigurationPreprocessor> _logger;

    /// <summary>
    /// Every dependency is required; a null argument throws ArgumentNullException naming that
    /// parameter.
    /// </summary>
    public ConfigurationPreprocessor(
        IMigrationProcessInternalRepository migrationProcessInternalRepository,
        IStatisticMigrationRepository statisticMigrationRepository,
        IConfigurationFileRepository configurationFileRepository,
        IMigrationItemRepository migrationItemRepository,
        IConfigurationRepository configurationRepository,
        IUserRepository userRepository,
        ILicenseManager licenseManager,
        IStorageLocationManager storageLocationManager,
        IBatchConfigSettingsHasher batchConfigSettingsHasher,
        IRepositoryFactory repositoryFactory,
        IConnectionFactory connectionFactory,
        ILogger<ConfigurationPreprocessor> logger
        )
    {
        _migrationProcessInternalRepository =
            migrationProcessInternalRepository ?? throw new ArgumentNullException(nameof(migrationProcessInternalRepository));
        _statisticMigrationRepository = statisticMigrationRepository ?? throw new ArgumentNullException(nameof(statisticMigrationRepository));
        _configurationFilesRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
        _migrationItemRepository = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _userRepository = userRepository ?? throw new ArgumentNullException(nameof(userRepository));
        _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _batchConfigSettingsHasher = batchConfigSettingsHasher ?? throw new ArgumentNullException(nameof(batchConfigSettingsHasher));
        _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// If both failed-only flags are true, item selection uses failed users, yet
    /// processFailedItemsOnly still switches MigrationType to Upload and sets RetryFailedItems on
    /// the request.
    /// </summary>
    public void PrepareMigrationProcessWebVersion(
        IUserContext userContext,
        Guid configurationId,
        bool checkUsersOnly = false,
        bool processFailedUsersOnly = false,
        bool processFailedItemsOnly = false)
    {
        // Empties the temporary folder for this customer and configuration so the run starts
        // without leftover files.
        CacheCleaner.CleanupTempFileDirectory(_storageLocationManager.GetMigrationFileTemporaryFolder(
            userContext.CustomerId, configurationId.ToString()));

        var configurationFiles = _configurationFilesRepository.GetConfigurationFiles(configurationId).ToList();
        // The result is dereferenced without a null check, so an entry must exist for
        // configurationId.
        var sqlConfigurationEntry = _configurationRepository.GetById(configurationId);
        var configurationModel = ConfigurationUtils.DeserializeConfiguration(sqlConfigurationEntry.Configuration, configurationId, true);
        // Null when the user is not found; the email step below then does nothing and the request
        // gets a null UserName.
        var userName = _userRepository.GetUser(userContext.UserId)?.UserName;

        if (configurationModel.NotificationSendEmail)
        {
            var initiatingUserEmailAddress = userName?.Trim();
            // The user name doubles as an email address and is added only when it is not already
            // listed. Comparison trims and ignores case, so a list entry " Ops " matches name
            // "ops" and nothing is set; a null list counts as no match.
            if (!string.IsNullOrEmpty(initiatingUserEmailAddress) &&
                (configurationModel.NotificationEmailAddresses == null ||
                 configurationModel.NotificationEmailAddresses.All(x =>
                     !string.Equals(x.Trim(), initiatingUserEmailAddress.Trim(), StringComparison.OrdinalIgnoreCase))))
            {
                configurationModel.MigratingUserEmailAddresses = initiatingUserEmailAddress.Trim();
            }
        }

        // A failed-items retry runs as Upload; every other start runs as CreateMigration.
        if (processFailedItemsOnly)
        {
            configurationModel.MigrationType = MigrationType.Upload;
        }
        else
        {
            configurationModel.MigrationType = MigrationType.CreateMigration;
        }

        // Kept as the full set so the items left out of this run can be computed further down.
        var migrationItems = _migrationItemRepository.GetByConfigurationId(configurationId).ToList();

        // Filtering the full list here means non-mailbox items drop out of both the migrating and
        // the non-migrating lists.
        if (configurationModel.IsExchangeOnline(true) && checkUsersOnly)
        {
            migrationItems = migrationItems.Where(x => x.ImportType == UserType.Mailbox).ToList();
        }

        List<MigrationItem> migrationItemsToUse;
        // Precedence: failed users first, then failed-item retry, otherwise every item whose
        // Migrate flag is set.
        if (processFailedUsersOnly)
        {
            migrationItemsToUse = GetMigrationItemsFailedUsers(migrationItems, configurationId);
        }
        else if (processFailedItemsOnly)
        {
            migrationItemsToUse = GetMigrationItemsFilteredByFailedItemRetry(migrationItems, configurationId, configurationModel);
        }
        else
        {
            migrationItemsToUse = migrationItems.FindAll(model => model.Migrate);
        }

        // Must be assigned before AdjustConfigurationContent, which walks UserConfigurations.
        configurationModel.UserConfigurations = migrationItemsToUse
            .Select(x => UsersExport.UserManager.MapUserConfiguration(configurationModel, x))
            .ToList();

        // Only migrating users are adjusted; the non-migrating configurations below are mapped
        // afterwards and keep their flags.
        AdjustConfigurationContent(configurationModel);

        // Items whose ImportName matches any selected item are excluded, so the remainder holds
        // only users not in this run.
        configurationModel.NoneMigratingUserConfigurations = migrationItems
            .Except(migrationItemsToUse, new MyEqualityComparer<MigrationItem>((x, y) => x.ImportName == y.ImportName))
            .Select(x => UsersExport.UserManager.MapUserConfiguration(configurationModel, x)).ToList();
        var configurationFilesDict = ConfigurationUtils.GetConfigurationFiles(configurationModel, configurationFiles);

        var licenseKey = _licenseManager.GetLicenseInfo(sqlConfigurationEntry.ProjectId, false).Value.Key;

        configurationModel.LastMigrationStartTime = DateTime.UtcNow;
        // A missing batch type on the entry defaults to Directly.
        configurationModel.MigrationItemsBatchType = sqlConfigurationEntry.MigrationItemsBatchType ?? MigrationItemsBatchType.Directly;
        configurationModel.MigrationPhase = ResolveMigrationPhase(sqlConfigurationEntry.MigrationPhase, configurationModel.MigrationPhase);
        // Serialized before ConfigurationName is assigned on the next line, so the name reaches
        // the request's serialized configuration but not this saved copy.
        sqlConfigurationEntry.Configuration = ConfigurationUtils.SerializeConfiguration(configurationModel, sqlConfigurationEntry.Id);
        configurationModel.ConfigurationName = sqlConfigurationEntry.Name;
        _configurationRepository.Update(sqlConfigurationEntry, userContext.UserId);
        // With a ParentId on the entry RootId becomes that id; without one it falls back to the
        // model's ApplicationName.
        var startMigrationData = MapConfigurationModelToStartMigrationData(configurationModel, licenseKey,
            sqlConfigurationEntry.ParentId, checkUsersOnly);
        string batchConfigSettingsHash;
        // A hash failure does not stop the start: it is logged and the request carries an empty
        // hash.
        try
        {
            batchConfigSettingsHash = _batchConfigSettingsHasher.ComputeHash(configurationModel);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to compute batch configuration settings hash. Snapshot will be omitted.");
            batchConfigSettingsHash = string.Empty;
        }
        // Overwrites the desktop defaults set by MapConfigurationModelToStartMigrationData with
        // the web caller's context.
        startMigrationData.IpAddress = userContext.IpAddress;
        startMigrationData.CustomerId = userContext.CustomerId;
        startMigrationData.ConfigurationName = sqlConfigurationEntry.Name;
        startMigrationData.ProjectId = sqlConfigurationEntry.ProjectId;
        startMigrationData.UserAgent = userContext.UserAgent;
        startMigrationData.UserId = userContext.UserId;
        startMigrationData.IsRequestForDesktop = false;
        startMigrationData.RetryFailedItems = processFailedItemsOnly;
        startMigrationData.SessionId = userContext.SessionId;
        startMigrationData.UserName = userName;
        // The files dictionary was built from the model after user configurations were set, and
        // travels as JSON.
        startMigrationData.SerializedFilesData = JsonConvert.SerializeObject(configurationFilesDict);
        startMigrationData.BatchConfigSettingsHash = batchConfigSettingsHash;

        // The entry id replaces the model's ApplicationName here; it becomes the storage key and
        // the value TransformIn hashes for encryption.
        startMigrationData.ApplicationName = sqlConfigurationEntry.Id.ToString();
        InsertMigrationProcessInternal(startMigrationData);
    }

    /// <summary>
    /// Desktop start: the configuration comes from memory, not from a database entry, so the start
    /// request keeps the desktop defaults of MapConfigurationModelToStartMigrationData (no
    /// customer, project, user or parent) and is stored under the configuration's ApplicationName.
    /// </summary>
    public void PrepareMigrationProcessDesktopVersion(Configuration configuration, string licenseKey, bool checkUsersOnly)
    {
        // ApplicationName must be non-empty because it becomes the storage key and the encryption
        // input.
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsEmpty(configuration.ApplicationName, nameof(configuration.ApplicationName));

        // Mutates the caller's configuration; the start time is set before serialization so the
        // request carries it.
        configuration.LastMigrationStartTime = DateTime.UtcNow;
        var startMigrationData = MapConfigurationModelToStartMigrationData(configuration, licenseKey, null, checkUsersOnly);
        InsertMigrationProcessInternal(startMigrationData);
    }

    /// <summary>
    /// Resolves the effective migration phase for a migration start. The phase stored on the
    /// configuration entry takes precedence; otherwise the phase from the configuration is used.
    /// </summary>
    public static MigrationPhase ResolveMigrationPhase(MigrationPhase? entryPhase, MigrationPhase configuredPhase)
    {
        // Example: entry phase null and configured phase X gives X; any non-null entry phase wins.
        return entryPhase ?? configuredPhase;
    }

    public static string TransformIn(object data, string migrationId)
    {
        // The key is SHA1 of migrationId followed by Key, so reading back needs the same
        // migrationId passed to TransformOut.
        var serialized = JsonConvert.SerializeObject(data);
        return StringUtil.EncStr(serialized, StringUtil.SHA1(migrationId + Key));
    }

    public static string TransformDataOut(string data, string migrationId)
    {
        // Data starting with "{" is taken as plain JSON and returned unchanged; anything else is
        // decrypted. A null string throws on StartsWith.
        if (data.StartsWith("{"))
        {
            return data;
        }
        return StringUtil.DeStr(data, StringUtil.SHA1(migrationId + Key));
    }

    public static StartMigrationData TransformOut(string data, string migrationId)
    {
        // Inverse of TransformIn when called with the same migrationId.
        return JsonConvert.DeserializeObject<StartMigrationData>(TransformDataOut(data, migrationId));
    }

    /// <summary>
    /// Disables processing of the data types that are not available for the object type
    /// of each user configuration.
    /// </summary>
    private static void AdjustConfigurationContent(Configuration config)
    {
        // True only when the import platform is SharePoint and the SharePoint Online migration API
        // is enabled.
        var isSharePointOnlineMigrationApi = (config.MigrationPlatformImport == MigrationPlatformImport.SharePoint
            && config.SharePointOnlineMigrationApi);

        // Looked up once and reused for every user configuration.
        var allowedFields = MigrationItemPropertiesConfiguration.GetPossibleFieldsConfiguration(
            config.MigrationPlatform,
            config.MigrationPlatformImport,
            config.ExchangeWsIncludeRecoverableMailItems,
            isSharePointOnlineMigrationApi);
        foreach (var userConfiguration in config.UserConfigurations)
        {
            // Keyed by the export and import object types. A pair with no entry yields an empty
            // dictionary, which clears every flag below.
            var key = MigrationItemPropertiesConfiguration.GetPossibleFieldsConfigurationKey(
                userConfiguration.ExportObjectType
                , userConfiguration.ObjectType);
            var fields = new Dictionary<MigrationItemColumnName, bool>();
            if (allowedFields.ContainsKey(key))
            {
                fields = allowedFields[key];
            }

            // Flags are only ever cleared, never set: a data type stays on only when its column is
            // present and true. Example: Calendar mapped to false turns ProcessCalendar off even
            // if the user asked for it.
            if (!fields.ContainsKey(MigrationItemColumnName.Calendar) ||
                !fields[MigrationItemColumnName.Calendar])
            {
                userConfiguration.ProcessCalendar = false;
            }

            if (!fields.ContainsKey(MigrationItemColumnName.Contacts) ||
                !fields[MigrationItemColumnName.Contacts])
            {
                userConfiguration.ProcessContacts = false;
            }

            if (!fields.ContainsKey(MigrationItemColumnName.Drive) ||
                !fields[MigrationItemColumnName.Drive])
            {
                userConfiguration.ProcessDocuments = false;
            }

            if (!fields.ContainsKey(MigrationItemColumnName.Sites) ||
                !fields[MigrationItemColumnName.Sites])
            {
                userConfiguration.ProcessSites = false;
            }

            if (!fields.ContainsKey(MigrationItemColumnName.Mail) ||
                !fields[MigrationItemColumnName.Mail])
            {
                userConfiguration.ProcessMail = false;
            }

            if (!fields.ContainsKey(MigrationItemColumnName.Tasks) ||
                !fields[MigrationItemColumnName.Tasks])
            {
                userConfiguration.ProcessTasks = false;
            }

            if (!fields.ContainsKey(MigrationItemColumnName.Notes) ||
                !fields[MigrationItemColumnName.Notes])
            {
                userConfiguration.ProcessNotes = false;
            }

            if (!fields.ContainsKey(MigrationItemColumnName.Channels) ||
                !fields[MigrationItemColumnName.Channels])
            {
                userConfiguration.ProcessChannels = false;
            }

            // Same rule as above, using TryGetValue for a single lookup.
            if (!fields.TryGetValue(MigrationItemColumnName.LinksParser, out var linksParserEnabled) || !linksParserEnabled)
            {
                userConfiguration.ProcessLinksParser = false;
            }
        }
    }

    /// <summary>
    /// Gets migration items for failed users
    /// </summary>
    /// <param name="items"></param>
    /// <param name="configurationId"></param>
    /// <returns></returns>
    private List<MigrationItem> GetMigrationItemsFailedUsers(List<MigrationItem> items, Guid configurationId)
    {
        // Requests statistics restricted to the Failed state, passing int.MaxValue and 0 as the
        // numeric arguments.
        var failedUsers = _statisticMigrationRepository.GetMigrationItemsStatistics(configurationId.ToString(), int.MaxValue, 0,
            string.Empty, SortDirection.Ascending, null, new List<MigrationState>() { MigrationState.Failed });
        // ToDictionary throws ArgumentException if a UserId appears twice in the failed
        // statistics. Statistic UserId is matched against item ImportName.
        var reportEntries = failedUsers.Items.ToDictionary(x => x.UserId);
        return items.FindAll(x => reportEntries.ContainsKey(x.ImportName));
    }

    /// <summary>
    /// Returns migration items that have retryable failed items in the domain failed item retry table.
    /// Used when processFailedItemsOnly is true.
    /// </summary>
    private List<MigrationItem> GetMigrationItemsFilteredByFailedItemRetry(
        List<MigrationItem> migrationItems,
        Guid configurationId,
        Configuration configurationModel)
    {
        // The retry repository is built per import domain on the shared connection string.
        var repo = _repositoryFactory.BuildDomainFailedItemRetryRepository(_connectionFactory.ConnectionString, configurationModel.ImportDomain);
        // Only the keys of the per-user failed-type map are used; they are compared with item
        // ImportName.
        var importNamesWithFailedItems = repo.GetFailedItemTypesByUser(configurationId).Keys.ToHashSet();
        return migrationItems.FindAll(item => importNamesWithFailedItems.Contains(item.ImportName));
    }

    /// <summary>
    /// Fills desktop defaults (empty GUIDs and strings, IsRequestForDesktop true); the web path
    /// overwrites them afterwards.
    /// </summary>
    private StartMigrationData MapConfigurationModelToStartMigrationData(Configuration configurationModel,
        string licenseKey,
        Guid? parentId,
        bool checkUsersOnly)
    {
        // preserving the structure of this object for backwards compatibility
        var startMigrationData = new StartMigrationData()
        {
            ApplicationName = configurationModel.ApplicationName,
            RootId = parentId.HasValue ? parentId.ToString() : configurationModel.ApplicationName,
            CheckUsersOnly = checkUsersOnly,
            IsRequestForDesktop = true,
            CustomerId = Guid.Empty,
            ProjectId = Guid.Empty,
            ConfigurationName = string.Empty,
            IpAddress = string.Empty,
            Key = licenseKey,
            UserAgent = string.Empty,
            UserId = Guid.Empty,
            UserName = string.Empty,
            SerializedConfigurationData = JsonConvert.SerializeObject(configurationModel),
        };
        return startMigrationData;
    }

    /// <summary>
    /// Decrypt license key 
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string DecryptKey(string value)
    {
        // The key joins the app version and Key, so it changes with the application version
        // string.
        var encryptionKey = GenerateEncryptionKey();
        return StringUtil.DeStr(value, encryptionKey);
    }

    /// <summary>
    /// Encrypt license key 
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string EncryptKey(string value)
    {
        // Uses the same derived key as DecryptKey, so the two round-trip only under the same app
        // version.
        var encryptionKey = GenerateEncryptionKey();
        return StringUtil.EncStr(value, encryptionKey);
    }

    private static string GenerateEncryptionKey()
    {
        return $"{VersionHelper.GetAppVersion()}-{Key}";
    }

    private void InsertMigrationProcessInternal(StartMigrationData startMigrationData)
    {
        // Deleting first leaves one stored request per application name after the insert.
        _migrationProcessInternalRepository.Delete(startMigrationData.ApplicationName);
        // Encrypted with ApplicationName as the migration id, so readers must pass that same name
        // to TransformOut.
        _migrationProcessInternalRepository.Insert(startMigrationData.ApplicationName, TransformIn(startMigrationData, startMigrationData.ApplicationName));
    }
}

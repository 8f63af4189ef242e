using IMapper = AutoMapper.IMapper;
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common.Configs;
using mireza.Migration.Core.TotalStats;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Localization;

namespace PoweredBy.Domain.Dependencies
{
    /// <summary>
    /// The shared services of ICommonDependencies in one object, so a component takes one
    /// dependency instead of twenty. Every service is required: a missing one fails construction.
    /// </summary>
    public class CommonDependencies : ICommonDependencies
    {
        public CommonDependencies(IConfigurationProvider configurationProvider, ILocalizationProvider localizationProvider,
            IUserInfoProvider userInfoProvider, ILicenseManager licenseManager,
            IConfigurationFileRepository configurationFileRepository, IStorageLocationManager storageLocationManager,
            INotificationManager notificationManager, IConnectionFactory connectionFactory,
            IAuditManager auditManager, IConfigurationFilesManager configurationFilesManager,
            IMapper mapper, IUploadedFileChecker uploadedFileChecker, IPlatformConnectionRepository platformConnectionRepository,
            IPlatformConnectionFileRepository platformConnectionFileRepository, IPlatformConnectionFilesManager platformConnectionFilesManager,
            IProjectConnectionRepository projectConnectionRepository, IConnectionConfigurationHelper connectionConfigurationHelper,
            IConnectionEncryption connectionEncryption, IFeaturesConfiguration featuresConfiguration, ITotalStatisticsFactory totalStatisticsFactory)
        {
            ConfigurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
            LocalizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
            UserInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            LicenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            ConfigurationFileRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
            LocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            NotificationManager = notificationManager ?? throw new ArgumentNullException(nameof(notificationManager));
            ConnectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            AuditManager = auditManager ?? throw new ArgumentNullException(nameof(auditManager));
            ConfigurationFileManager = configurationFilesManager ?? throw new ArgumentNullException(nameof(configurationFilesManager));
            Mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            UploadedFileChecker = uploadedFileChecker ?? throw new ArgumentNullException(nameof(uploadedFileChecker));
            PlatformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
            PlatformConnectionFileRepository = platformConnectionFileRepository ?? throw new ArgumentNullException(nameof(platformConnectionFileRepository));
            PlatformConnectionFilesManager = platformConnectionFilesManager ?? throw new ArgumentNullException(nameof(platformConnectionFilesManager));
            ProjectConnectionRepository = projectConnectionRepository ?? throw new ArgumentNullException(nameof(projectConnectionRepository));
            ConnectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
            ConnectionEncryption = connectionEncryption ?? throw new ArgumentNullException(nameof(connectionEncryption));
            FeaturesConfiguration = featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
            TotalStatisticsFactory = totalStatisticsFactory ?? throw new ArgumentNullException(nameof(totalStatisticsFactory));
        }

        public IConfigurationProvider ConfigurationProvider { get; }
        public ILocalizationProvider LocalizationProvider { get; }
        public IUserInfoProvider UserInfoProvider { get; }
        public ILicenseManager LicenseManager { get; }
        public IConfigurationFileRepository ConfigurationFileRepository { get; }
        public IStorageLocationManager LocationManager { get; }

        /// <summary>
        /// Read on each access, so it is always the current user's context.
        /// </summary>
        public IUserContext UserContext => UserInfoProvider.CurrentUser.UserContext;

        public INotificationManager NotificationManager { get; }
        public IConnectionFactory ConnectionFactory { get; }
        public IAuditManager AuditManager { get; }
        public IConfigurationFilesManager ConfigurationFileManager { get; }
        public IMapper Mapper { get; }
        public IUploadedFileChecker UploadedFileChecker { get; }
        public IPlatformConnectionRepository PlatformConnectionRepository { get; }
        public IPlatformConnectionFileRepository PlatformConnectionFileRepository { get; }
        public IPlatformConnectionFilesManager PlatformConnectionFilesManager { get; }
        public IProjectConnectionRepository ProjectConnectionRepository { get; }
        public IConnectionConfigurationHelper ConnectionConfigurationHelper { get; }
        public IConnectionEncryption ConnectionEncryption { get; }
        public IFeaturesConfiguration FeaturesConfiguration { get; }
        public ITotalStatisticsFactory TotalStatisticsFactory { get; }
    }
}

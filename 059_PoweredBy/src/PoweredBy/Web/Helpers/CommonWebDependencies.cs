/*
 * Extends the shared dependency bundle with the web activity tracker. The constructor forwards
 * every argument except flamingoTracker to the base constructor, then rejects a null tracker
 * before storing it. The tracker lives in its own field behind a public read-write property, so it
 * can be swapped after construction.
 */
using System;
using IMapper = AutoMapper.IMapper;
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common.Configs;
using mireza.Migration.Core.TotalStats;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Dependencies;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Localization;

namespace PoweredBy.Web.Helpers
{
    public class CommonWebDependencies : CommonDependencies, ICommonWebDependencies
    {
        /// <summary>
        /// Backing field for FlamingoTracker; it is read and written only through that property.
        /// </summary>
        private IFlamingoWebActivityTracker _flamingoTracker;

        public CommonWebDependencies(IConfigurationProvider configurationProvider, ILocalizationProvider localizationProvider,
            IUserInfoProvider userInfoProvider, ILicenseManager licenseManager,
            IConfigurationFileRepository configurationFileRepository, IStorageLocationManager storageLocationManager,
            INotificationManager notificationManager, IConnectionFactory connectionFactory,
            IAuditManager auditManager, IConfigurationFilesManager configurationFilesManager,
            IFlamingoWebActivityTracker flamingoTracker, IMapper mapper, IUploadedFileChecker uploadedFileChecker, IPlatformConnectionRepository platformConnectionRepository,
            IPlatformConnectionFileRepository platformConnectionFileRepository, IPlatformConnectionFilesManager platformConnectionFileManager, IProjectConnectionRepository projectConnectionRepository,
            IConnectionConfigurationHelper connectionConfigurationHelper, IConnectionEncryption connectionEncryption,IFeaturesConfiguration featuresConfiguration, ITotalStatisticsFactory totalStatisticsFactory) :
            base(configurationProvider, localizationProvider, userInfoProvider, licenseManager, configurationFileRepository,
                storageLocationManager, notificationManager, connectionFactory, auditManager, configurationFilesManager, mapper, uploadedFileChecker, platformConnectionRepository,
                platformConnectionFileRepository, platformConnectionFileManager, projectConnectionRepository, connectionConfigurationHelper, connectionEncryption, featuresConfiguration,
                totalStatisticsFactory)
        {
            // This runs after the base constructor has finished. A null tracker throws an
            // ArgumentNullException before the property is assigned.
            FlamingoTracker = flamingoTracker ?? throw new ArgumentNullException(nameof(flamingoTracker));
        }

        /// <summary>
        /// The public setter lets any holder of this object replace the tracker later. Assignments
        /// made through it do not pass the constructor's null check.
        /// </summary>
        public IFlamingoWebActivityTracker FlamingoTracker
        {
            get => _flamingoTracker;

            set => _flamingoTracker = value;
        }
    }
}

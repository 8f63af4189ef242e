/*
 * Bundles the services that controllers and managers share, so a consumer receives all eleven
 * through one constructor argument. The constructor rejects any null service with an
 * ArgumentNullException that names the parameter. Every stored property is therefore non-null
 * after construction, and none can be reassigned. UserContext is not stored; it is read from the
 * current user each time it is accessed.
 */
using MelveVia.Grpc.Common.Models;
using System;
using AutoMapper;
using MelveVia.Grpc.Common.Interfaces;
using PoweredBy.Common.User;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.License;
using PoweredBy.Localization;
using PoweredBy.Web.Helpers;
using IConfigurationProvider = PoweredBy.Domain.Interfaces.IConfigurationProvider;

namespace PoweredBy.Web.Dependencies
{
    public class CommonDependencies : ICommonDependencies
    {
        public CommonDependencies(IConfigurationProvider configurationProvider, ILocalizationProvider localizationProvider, IUserInfoProvider userInfoProvider, ILicenseManager licenseManager,
            IConfigurationFileRepository configurationFileRepository, IStorageLocationManager storageLocationManager, INotificationManager notificationManager, IConnectionFactory connectionFactory,
            IAuditManager auditManager, IFlamingoWebActivityTracker flamingoTracker, IMapper mapper)
        {
            // Each assignment uses a null-coalescing throw, so construction stops at the first
            // null argument in parameter order and no partly built object is returned.
            ConfigurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
            LocalizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
            UserInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            LicenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            ConfigurationFileRepository = configurationFileRepository ?? throw new ArgumentNullException(nameof(configurationFileRepository));
            // The storageLocationManager parameter is exposed under the shorter name
            // LocationManager.
            LocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
            NotificationManager = notificationManager ?? throw new ArgumentNullException(nameof(notificationManager));
            ConnectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            AuditManager = auditManager ?? throw new ArgumentNullException(nameof(auditManager));
            FlamingoTracker = flamingoTracker ?? throw new ArgumentNullException(nameof(flamingoTracker));
            Mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public IConfigurationProvider ConfigurationProvider { get; }

        public ILocalizationProvider LocalizationProvider { get; }

        public IUserInfoProvider UserInfoProvider { get; }

        public ILicenseManager LicenseManager { get; }

        public IConfigurationFileRepository ConfigurationFileRepository { get; }

        public IStorageLocationManager LocationManager { get; }

        /// <summary>
        /// Computed on every read, so it reflects whichever user UserInfoProvider reports as
        /// current at that moment rather than the user at construction time. If CurrentUser is
        /// null, reading this property throws a NullReferenceException.
        /// </summary>
        public IUserContext UserContext => UserInfoProvider.CurrentUser.UserContext;

        public INotificationManager NotificationManager { get; }

        public IConnectionFactory ConnectionFactory { get; }

        public IAuditManager AuditManager { get; }

        public IFlamingoWebActivityTracker FlamingoTracker { get; }

        public IMapper Mapper { get; }
    }
}

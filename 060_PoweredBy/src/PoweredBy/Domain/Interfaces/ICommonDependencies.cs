/*
 * Gathers twenty services that domain code uses into one read-only set of properties, so a
 * consumer taking this single dependency reaches configuration, localization, current user,
 * licensing, storage, notifications, connections and their files, auditing, upload checks,
 * encryption, features and statistics.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common.Configs;
using mireza.Migration.Core.TotalStats;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.License;
using PoweredBy.Localization;

namespace PoweredBy.Domain.Interfaces;

public interface ICommonDependencies
{
	IConfigurationProvider ConfigurationProvider { get; }

	ILocalizationProvider LocalizationProvider { get; }

	/// <summary>
	/// UserInfoProvider can be passed straight to INotificationManager.CreateBuilder, which has an
	/// overload taking it.
	/// </summary>
	IUserInfoProvider UserInfoProvider { get; }

	ILicenseManager LicenseManager { get; }

	IConfigurationFileRepository ConfigurationFileRepository { get; }
	IStorageLocationManager LocationManager { get; }
	IUserContext UserContext { get; }
	INotificationManager NotificationManager { get; }
	IConnectionFactory ConnectionFactory { get; }
	IAuditManager AuditManager { get; }
	IConfigurationFilesManager ConfigurationFileManager { get; }
	IUploadedFileChecker UploadedFileChecker { get; }
	/// <summary>
	/// Platform connections appear three ways here: the connection repository, its file repository,
	/// and a files manager that prepares connection files for tests and migrations.
	/// </summary>
	IPlatformConnectionRepository PlatformConnectionRepository { get; }
	IPlatformConnectionFileRepository PlatformConnectionFileRepository { get; }
	IPlatformConnectionFilesManager PlatformConnectionFilesManager { get; }
	IProjectConnectionRepository ProjectConnectionRepository { get; }
	IConnectionConfigurationHelper ConnectionConfigurationHelper { get; }
	IConnectionEncryption ConnectionEncryption { get; }
	IFeaturesConfiguration FeaturesConfiguration { get; }
	ITotalStatisticsFactory TotalStatisticsFactory { get; }
}

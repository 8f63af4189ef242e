/*
 * Gathers shared web services behind one injectable interface: configuration, localization,
 * current user, licensing, stored files and locations, notifications, database connections,
 * auditing, activity tracking and object mapping.
 */
using MelveVia.Grpc.Common.Models;
namespace PoweredBy.Web.Dependencies
{
	using AutoMapper;
	using PoweredBy.Common.User;
	using PoweredBy.DataAccess;
	using PoweredBy.Domain.Interfaces;
	using PoweredBy.Domain.License;
	using PoweredBy.Web.Helpers;
	using PoweredBy.DataAccess.Repositories.Interfaces;
	using PoweredBy.Localization;
	using MelveVia.Grpc.Common.Interfaces;

	public interface ICommonDependencies
	{
		/// <summary>
		/// Fully qualified because AutoMapper, imported here as well, also defines an
		/// IConfigurationProvider, and the bare name would be ambiguous.
		/// </summary>
		PoweredBy.Domain.Interfaces.IConfigurationProvider ConfigurationProvider { get; }

		ILocalizationProvider LocalizationProvider { get; }

		IUserInfoProvider UserInfoProvider { get; }

		ILicenseManager LicenseManager { get; }

		IConfigurationFileRepository ConfigurationFileRepository { get; }

		IStorageLocationManager LocationManager { get; }

		IUserContext UserContext { get; }

		INotificationManager NotificationManager { get; }

		IConnectionFactory ConnectionFactory { get; }

		IAuditManager AuditManager { get; }

		IFlamingoWebActivityTracker FlamingoTracker { get; }

		IMapper Mapper { get; }
	}
}

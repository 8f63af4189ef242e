/*
 * Creates a GoogleAdminService for one domain and user after checking that configuration is not
 * null and that domain and userEmail are not empty; the export flag is passed through unchanged.
 */
using mireza.Common;
using mireza.Migration.Core;
using NLog;

namespace mireza.Migration.Google
{
	public static class GoogleAdminServiceFactory
	{
		private static readonly Logger logger = LogManager.GetLogger("GoogleAdminServiceFactory");

		public static GoogleAdminService GetAdminService(
			Configuration configuration, string domain, string userEmail, bool export)
		{
			// The arguments are validated before construction, so a bad argument throws here
			// rather than inside the service.
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsEmpty(domain, nameof(domain));
			ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));
			GoogleAdminService googleAdminService = new GoogleAdminService(configuration, domain, userEmail, export);

			return googleAdminService;
		}
	}
}

/*
 * Carries the identity and authentication inputs the Exchange service resolver needs for one
 * export target, and builds them from configuration. The public folder factory fixes every value
 * itself. Both user factories boil their input down to a public-folder flag, a delegation flag, an
 * export name and a user type. They then share BuildUserExportArgs, which sets delegation, derives
 * the email address and, under the logged-in-user credential method, swaps in the user's own
 * password. The properties are plain get/set with no checks, and only UseServiceUrlCache starts
 * with a non-default value.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.OAuth.Microsoft;
using System;

namespace mireza.Migration.ExchangeWS.ServiceResolver
{
    /// <summary>
    /// Exchange service resolver arguments
    /// </summary>
    public class ExchangeServiceResolverArgs
    {
        private string _userId;
        private string _userEmail;
        private string _userPassword;
        private Core.UserType? _userType;
        private string _adminEmail;
        private string _adminPassword;
        private bool _useDelegation;
        private AuthenticatedServiceConfiguration _authenticationConfiguration;
        /// <summary>
        /// Starts as true, so the resolver uses the cached autodiscover URL unless a caller turns
        /// it off.
        /// </summary>
        private bool _useServiceUrlCache = true;

        /// <summary>
        /// User identifier
        /// </summary>
        public string UserId
        {
            get => _userId;
            set => _userId = value;
        }
        /// <summary>
        /// User email address
        /// </summary>
        public string UserEmail
        {
            get => _userEmail;
            set => _userEmail = value;
        }

        /// <summary>
        /// User password
        /// </summary>
        public string UserPassword
        {
            get => _userPassword;
            set => _userPassword = value;
        }
        /// <summary>
        /// User type
        /// </summary>
        public Core.UserType? UserType
        {
            get => _userType;
            set => _userType = value;
        }
        /// <summary>
        /// Administrator username
        /// </summary>
        public string AdminEmail
        {
            get => _adminEmail;
            set => _adminEmail = value;
        }
        /// <summary>
        /// Administrator password
        /// </summary>
        public string AdminPassword
        {
            get => _adminPassword;
            set => _adminPassword = value;
        }

        /// <summary>
        /// Use delegation
        /// </summary>
        public bool UseDelegation
        {
            get => _useDelegation;
            set => _useDelegation = value;
        }

        /// <summary>
        /// Use resolved Exchange endpoint cache (only applicable to autodiscovery based)
        /// </summary>
        public bool UseServiceUrlCache
        {
            get => _useServiceUrlCache;
            set => _useServiceUrlCache = value;
        }

        /// <summary>
        /// The resolver passes this to every service it builds. It dereferences it for
        /// UseModernAuthentication when UseDelegation is true and the type is neither User nor
        /// Group, so it must be set in that case.
        /// </summary>
        public AuthenticatedServiceConfiguration AuthenticationConfiguration
        {
            get => _authenticationConfiguration;
            set => _authenticationConfiguration = value;
        }

        #region factory methods

        /// <summary>
        /// Creates a service for public folder processing
        /// </summary>
        /// <param name="configuration">Configuration</param>
        /// <returns>Service arguments</returns>
        public static ExchangeServiceResolverArgs FromConfigurationForPublicFolderExport(Core.Configuration configuration)
        {
            // Public folder access always delegates. UserEmail is the configured public folder
            // account, UserPassword reuses the admin password, and UserType stays null.
            return new ExchangeServiceResolverArgs
            {
                UserId = "PublicFolders",
                AdminEmail = configuration.ExchangeWsAdminNameExport,
                AdminPassword = configuration.ExchangeWsAdminPasswordExport,
                UserEmail = configuration.ExchangeWsPublicFolderUserNameExport,
                UserPassword = configuration.ExchangeWsAdminPasswordExport,
                UseDelegation = true,
                AuthenticationConfiguration = new AuthenticatedServiceConfiguration(configuration, true)
            };
        }

        /// <summary>
        /// UserId comes from ImportName rather than the export name. PublicFolder sets the
        /// public-folder flag, and User or Group set the delegation flag, so delegation is on for
        /// all three types.
        /// </summary>
        public static ExchangeServiceResolverArgs FromConfigurationForUserExport(Core.Configuration configuration, UserConfiguration user)
        {
            bool isPublicFolder = user.ExportObjectType.Equals(Core.UserType.PublicFolder);
            bool isDelegated = user.ExportObjectType.Equals(Core.UserType.User) || user.ExportObjectType.Equals(Core.UserType.Group);
            string exportName = user.ExportName;
            Core.UserType? userType = user.ExportObjectType;
            return BuildUserExportArgs(configuration, user.ImportName, isPublicFolder, isDelegated, exportName, userType);
        }

        /// <summary>
        /// In this string-typed variant, the flags come from exact, case-sensitive matches on
        /// PublicFolder and Delegate, and UserId is the export user name.
        /// </summary>
        public static ExchangeServiceResolverArgs FromConfigurationForUserExport(Core.Configuration configuration, ItemToScan user)
        {
            bool isPublicFolder = user.ExportType.Equals("PublicFolder");
            bool isDelegated = user.ExportType.Equals("Delegate");
            string exportName = user.ExportUserName;
            Core.UserType? userType = ParseUserType(user.ExportType);
            return BuildUserExportArgs(configuration, user.ExportUserName, isPublicFolder, isDelegated, exportName, userType);
        }

        /// <summary>
        /// Enum.TryParse here is case-sensitive and also accepts numeric strings. Empty or
        /// unrecognised text gives null, which the resolver treats as neither User nor Group.
        /// </summary>
        private static Core.UserType? ParseUserType(string exportType)
        {
            if (!string.IsNullOrEmpty(exportType) &&
                Enum.TryParse<Core.UserType>(exportType, out var parsed))
            {
                return parsed;
            }
            return null;
        }

        /// <summary>
        /// UserPassword starts as the admin password for every target and changes only in the
        /// logged-in-user branch below.
        /// </summary>
        private static ExchangeServiceResolverArgs BuildUserExportArgs(Core.Configuration configuration,string userId,bool isPublicFolder,bool isDelegated,string exportName, Core.UserType? userType)
        {
            var authConfig = new AuthenticatedServiceConfiguration(configuration, true);

            var args = new ExchangeServiceResolverArgs
            {
                UserId = userId,
                AdminEmail = configuration.ExchangeWsAdminNameExport,
                AdminPassword = configuration.ExchangeWsAdminPasswordExport,
                UserPassword = configuration.ExchangeWsAdminPasswordExport,
                UseDelegation = (isPublicFolder || isDelegated),
                AuthenticationConfiguration = authConfig,
                UserType = userType
            };

            if (isPublicFolder)
            {
                args.UserEmail = configuration.ExchangeWsPublicFolderUserNameExport;
            }
            else
            {
                // A name that is already a valid email address is kept as it is. Otherwise the
                // export name, then EmailSuffixDelimiter, then ExchangeWsDomainNameExport are
                // joined: an export name sales becomes sales, the delimiter and the export domain.
                args.UserEmail = StringUtil.IsValidEmail(exportName)
                    ? exportName
                    : exportName + configuration.EmailSuffixDelimiter + configuration.ExchangeWsDomainNameExport;
            }

            // If already using modern authentication there's no need to retrieve a yet another Exchange OAuth token for a specific user, we can use the same token and impersonate
            if (configuration.ExchangeWsCredentialMethodExport == ExchangeCredentialMethod.ImpersonateUsingLoggedInUser)
            {
                // The lookup by export name runs for public folders too. When no user matches, the
                // admin password set above stays.
                var user = configuration.LocateUserFromExportName(exportName);
                if (user != null)
                {
                    args.UserPassword = user.Password;
                }
            }

            return args;
        }

        #endregion
    }
}

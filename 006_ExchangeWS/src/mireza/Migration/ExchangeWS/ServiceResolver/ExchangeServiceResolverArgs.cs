/*
 * Builds the per-user input for ExchangeServiceResolver from configuration. The two public user
 * overloads map either a UserConfiguration or an ItemToScan onto one private builder. That builder
 * sets delegation, the mailbox email and the password used for authentication. A separate factory
 * covers the shared public folder account.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;

namespace mireza.Migration.ExchangeWS.ServiceResolver
{
    public class ExchangeServiceResolverArgs
    {
        public string UserId { get; set; }
        public string UserEmail { get; set; }
        public string UserPassword { get; set; }
        public string AdminEmail { get; set; }
        public string AdminPassword { get; set; }
        public bool UseDelegation { get; set; }
        /// <summary>
        /// None of the factories here changes this, so args built by them always go through the
        /// endpoint cache.
        /// </summary>
        public bool UseServiceUrlCache { get; set; } = true;

        /// <summary>
        ///     Returns the configuration to access Public Folders in Exchange
        /// </summary>
        public static ExchangeServiceResolverArgs FromConfigurationForPublicFolderExport(
            Configuration configuration)
        {
            // The fixed UserId serves only as the log label; authentication uses the admin name
            // and the public folder user email. Because UseDelegation is true, no impersonation is
            // set.
            return new ExchangeServiceResolverArgs
            {
                UserId = "PublicFolders",
                AdminEmail = configuration.ExchangeWsAdminNameExport,
                AdminPassword = configuration.ExchangeWsAdminPasswordExport,
                UserEmail = configuration.ExchangeWsPublicFolderUserNameExport,
                UserPassword = configuration.ExchangeWsAdminPasswordExport,
                UseDelegation = true
            };
        }

        public static ExchangeServiceResolverArgs
            FromConfigurationForUserExport(Configuration configuration, UserConfiguration user)
        {
            // UserId comes from the import name, while the email and the password lookup use the
            // export name. Both archive kinds count as archive and so switch on delegation.
            return FromConfigurationForUserExport(configuration, user.ImportName,
                user.ExportObjectType.Equals(UserType.PublicFolder),
                user.ExportObjectType.Equals(UserType.Arxiv) || user.ExportObjectType.Equals(UserType.InPlaceArchive),
                user.ExportName);
        }

        public static ExchangeServiceResolverArgs
            FromConfigurationForUserExport(Configuration configuration, ItemToScan user)
        {
            // Here one export user name serves as both the log id and the mailbox name.
            return FromConfigurationForUserExport(configuration, user.ExportUserName,
                user.ExportType.Equals(ItemType.PublicFolder), user.ExportType.Equals(ItemType.Archive),
                user.ExportUserName);
        }

        private static ExchangeServiceResolverArgs
            FromConfigurationForUserExport(Configuration configuration, string userId, bool isPublicFolder,
                bool isArchive, string userName)
        {
            // UserPassword starts as the admin password. It is replaced below only under
            // PrimaryEmailPassword, and only when a matching user is found.
            var serviceResolverArgs = new ExchangeServiceResolverArgs
            {
                UserId = userId,
                AdminEmail = configuration.ExchangeWsAdminNameExport,
                AdminPassword = configuration.ExchangeWsAdminPasswordExport,
                UserPassword = configuration.ExchangeWsAdminPasswordExport,
                UseDelegation = isPublicFolder || isArchive
            };
            if (isPublicFolder)
            {
                serviceResolverArgs.UserEmail = configuration.ExchangeWsPublicFolderUserNameExport;
            }
            else
            {
                serviceResolverArgs.UserEmail = StringUtil.IsValidEmail(userName)
                    ? userName
                    : $"{userName}@{configuration.ExchangeWsDomainNameExport}";
            }

            if (configuration.ExchangeWsCredentialMethodExport == ExchangeCredentialMethod.PrimaryEmailPassword)
            {
                // If no user is found, UserPassword keeps the admin password set above.
                var userConfiguration = configuration.LocateUserFromExportName(userName);
                if (userConfiguration != null)
                {
                    serviceResolverArgs.UserPassword = userConfiguration.Password;
                }
            }

            return serviceResolverArgs;
        }
    }
}

/*
 * Builds a ZimbraMailDiscoveryService for one user. It creates a Zimbra service for that user,
 * resolves the user on the server and loads the folders the scan should cover.
 * GetEmailDiscoveryService runs these steps in order: it creates the service, Create resolves the
 * account or resource and parses the folder tree, and GetFolders keeps only the folders that
 * FolderListBuilder says should be migrated. All server work happens eagerly here, so a missing
 * user or a failed folder load surfaces as ZimbraEnvironmentScanException before any scanning
 * begins.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Zimbra.EnvironmentScan.Email;

namespace mireza.Migration.Zimbra.EnvironmentScan
{
    public class ZimbraMailDiscoveryServiceCreator : IMailDiscoveryServiceFactory
    {
        public IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration, ItemToScan user,
            IUserErrorTracker userErrorTracker, CancellationToken cancellationToken)
        {
            var userName = user.ExportUserName;
            var service = GetZimbraService(configuration, userName);
            var folders = GetFolders(configuration, userName, user.ExportType, cancellationToken, service);
            return new ZimbraMailDiscoveryService(user, service, folders, configuration, userErrorTracker);
        }

        private static ZimbraService GetZimbraService(Configuration configuration, string userName)
        {
            // The token is built from the configuration and this user name, so each created
            // service is bound to one user.
            return new ZimbraService(new ZimbraToken(configuration, userName), configuration);
        }

        private static List<ZimbraFolder> GetFolders(Configuration configuration, string user, string userType,
            CancellationToken cancellationToken, ZimbraService service)
        {
            var get = Create(configuration, user, userType, service, cancellationToken);

            // Folders that fail ShouldMigrateFolder are dropped here and never reach the discovery
            // service.
            return get.GetMailFolders().Where(get.ShouldMigrateFolder).ToList();
        }

        private static FolderListBuilder Create(Configuration configuration, string user, string userType,
            ZimbraService service, CancellationToken cancellationToken)
        {
            // Cancellation is checked only here and before the folder fetch; calls already in
            // progress run to completion.
            cancellationToken.ThrowIfCancellationRequested();
            // Only the exact, case-sensitive types USER and ADMIN are looked up as accounts; every
            // other type, including null, is looked up as a resource.
            var users = userType == "USER" || userType == "ADMIN"
                ? service.GetAccount(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress), user)
                : service.GetResource(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress), user);

            // Zero matches and several matches both abort, because the mailbox URL must come from
            // a single user record.
            if (users.Count != 1)
            {
                throw new ZimbraEnvironmentScanException("Failed to match user " + user + " with userType " +
                                                         userType +
                                                         ". Check to see if this user still exists.");
            }

            var zimbraUser = users[0];
            // With direct mailbox connection enabled, the URL targets the server stored on the
            // user record; otherwise it uses the configured server address.
            var mailboxUrl = ZimbraRestClient.BuildRequestUrl(
                configuration.ZimbraConnectionProtocol.Equals(ConnectionProtocol.Https),
                configuration.ZimbraDirectMailboxConnection
                    ? zimbraUser.Server
                    : configuration.ZimbraServerAddress,
                configuration.ZimbraRESTPort, user);
            cancellationToken.ThrowIfCancellationRequested();
            string token;
            FolderListBuilder getFoldersAndItems;
            // Failures from the lookups above this block propagate unwrapped; only server info and
            // folder tree errors are wrapped here.
            try
            {
                // The value returned by GetServerInfo is what ParseFolderTree receives as its
                // token.
                token = service.GetServerInfo(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress));
                // create new folder search instance
                getFoldersAndItems = new FolderListBuilder(configuration, mailboxUrl);
                // load the folders
                getFoldersAndItems.ParseFolderTree(token);
            }
            catch (Exception e)
            {
                throw new ZimbraEnvironmentScanException("Error while gathering email folders / item details.", e);
            }

            return getFoldersAndItems;
        }

    }
}

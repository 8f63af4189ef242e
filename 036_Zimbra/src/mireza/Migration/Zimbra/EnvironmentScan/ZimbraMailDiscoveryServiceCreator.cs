/*
 * Builds a Zimbra mail discovery service for one scanned user by creating a service client,
 * looking up the user's account or resource, and loading the migratable mail folders before the
 * service is returned. All remote lookups run eagerly inside GetEmailDiscoveryService, so
 * connection and folder errors surface there, not during later enumeration. Lookup and
 * folder-loading failures are raised as ZimbraEnvironmentScanException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using MelveVia.Grpc.Common.Models;

using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Zimbra.EnvironmentScan.Email;

namespace mireza.Migration.Zimbra.EnvironmentScan
{
    public class ZimbraMailDiscoveryServiceCreator
        : IMailDiscoveryServiceFactory
    {
        public ZimbraMailDiscoveryServiceCreator()
        {
        }

        public IEmailDiscoveryService GetEmailDiscoveryService(Configuration configuration, ItemToScan user, IUserErrorTracker userErrorTracker, CancellationToken cancellationToken)
        {
            var email = user.ExportUserName;
            var zimbraService = GetZimbraService(configuration, email);
            var folders = GetFolders(configuration, email, user.ExportType, cancellationToken, zimbraService);

            return new ZimbraMailDiscoveryService(user, zimbraService, folders, configuration, userErrorTracker);
        }

        private static ZimbraService GetZimbraService(Configuration configuration, string email)
        {
            var token = new ZimbraToken(configuration, email);
            var service = new ZimbraService(token, configuration);

            return service;
        }

        private static List<ZimbraFolder> GetFolders(Configuration configuration, string email, string exportType, CancellationToken cancellationToken, ZimbraService zimbraService)
        {
            var folderParser = GetFolderParser(configuration, email, exportType, zimbraService, cancellationToken);

            // Only folders the parser reports as migration-allowed are kept, and ToList evaluates
            // the filter now so the service gets a fixed snapshot.
            var foldersToAccess = folderParser.GetMailFolders().Where(folderParser.IsMigrationAllowed).ToList();

            return foldersToAccess;
        }

        private static ZimbraFolderParser GetFolderParser(Configuration configuration, string email, string exportType, ZimbraService zimbraService, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Only the exact strings ZimbraAccount or zimbraAccount select the account lookup; any
            // other export type, including null, is looked up as a resource.
            var accountWithServer = (exportType == "ZimbraAccount" || exportType == "zimbraAccount")
                                        ?
                                            zimbraService.GetAccount(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress), email)
                                        :
                                            zimbraService.GetResource(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress), email);

            // Exactly one match is required; zero or several results stop the scan for this user.
            if (accountWithServer.Count != 1)
            {
                throw new ZimbraEnvironmentScanException($@"Couldnt get zimbra settings for {email}. Is it a {exportType}? Check the account in Zimbra.");
            }

            var zimbraUser = accountWithServer[0];

            // The REST URL is secure when the protocol is IMAPS, and it targets the user's own
            // mailbox server only when direct mailbox connection is enabled, otherwise the
            // configured server address.
            var url = ZimbraRestClient.BuildRequestUrl(
                        configuration.ZimbraConnectionProtocol.Equals(ConnectionProtocol.IMAPS),
                        configuration.ZimbraDirectMailboxConnection ? zimbraUser.Server : configuration.ZimbraServerAddress,
                        configuration.ZimbraRESTPort,
                        email);

            cancellationToken.ThrowIfCancellationRequested();

            ZimbraFolderParser folderParser;

            // Any failure from the domain lookup, the empty-result check or XML loading is wrapped
            // as ZimbraEnvironmentScanException, so the ZimbraExporterException thrown below
            // reaches callers only as the inner exception; errors from the account lookup above
            // are not wrapped.
            try
            {
                var domainInfo = zimbraService.GetDomainInfo(ZimbraSoap.GetSoapUrl(configuration, configuration.ZimbraServerAddress));

                if (string.IsNullOrEmpty(domainInfo))
                {
                    throw new ZimbraExporterException("Could not authenticate the user");
                }

                var parser = new ZimbraFolderParser(configuration, url);
                parser.LoadFromXml(domainInfo);
                folderParser = parser;
            }
            catch (Exception ex)
            {
                throw new ZimbraEnvironmentScanException("Couldnt get zimbra folders", ex);
            }

            return folderParser;
        }
    }
}

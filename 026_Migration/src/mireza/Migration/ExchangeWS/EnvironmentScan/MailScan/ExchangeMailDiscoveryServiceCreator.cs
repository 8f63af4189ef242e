/*
 * Creates an email discovery service for each ItemToScan. Each call builds a new service resolver,
 * resolves an authenticated service for the user and then chooses folders. For a public-folder
 * export it takes the single folder found by name in a cache that is filled once. For a mailbox it
 * takes every folder the mailbox folder discovery returns. A public folder missing from the cache
 * is tracked as an error, and the call returns null instead of a service.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Email;
using mireza.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders;
using mireza.Migration.ExchangeWS.ServiceResolver;
using MelveVia.Grpc.Common.Models;
using NLog;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace mireza.Migration.ExchangeWS.EnvironmentScan.MailScan
{
    public class ExchangeMailDiscoveryServiceCreator:IMailDiscoveryServiceFactory
    {
        private ExchangeServiceResolver resolver;

        private IDictionary<string, ExchangeScanFolder> cachedPublicFolders;
        private static readonly object lockSync = new object();
        private static readonly Logger log = LogManager.GetLogger("Discovery");

        public IEmailDiscoveryService GetEmailDiscoveryService(Core.Configuration configuration, ItemToScan user, IUserErrorTracker userErrorTracker, CancellationToken cancellationToken)
        {
            // The resolver is replaced on every call. CachePublicFoldersIfNotPresent reads this
            // field, so the field must be assigned before that call.
            this.resolver = new ExchangeServiceResolver(
                configuration,
                new ConfigurationCredentials(configuration),
                new ConnectionTester());

            if (user.ExportType == Constants.EXPORT_TYPE_PUBLIC_FOLDER)
            {
                // The cache has to be filled before the lookup below reads it.
                this.CachePublicFoldersIfNotPresent(configuration);
            }

            var service = this.resolver.ResolveService(ExchangeServiceResolverArgs.FromConfigurationForUserExport(configuration, user));
            IList<ExchangeScanFolder> folders;
            if (user.ExportType==Constants.EXPORT_TYPE_PUBLIC_FOLDER)
            {
                var publicFolderName = user.ExportUserName;
                log.Debug("ItemToScan ({0}) uses Public Folder ({1})", user.ExportUserName, publicFolderName);

                // When ExchangeWsIncludePublicFoldersListExport is false the cache is empty, so
                // every public-folder user ends up here and gets null.
                if (!cachedPublicFolders.ContainsKey(publicFolderName))
                {
                    userErrorTracker.TrackError(user, Constants.ACTIVITY_DISCOVER_MAIL_PF_NOT_EXPORTED, true);
                    log.Warn("Ignoring the export of Public Folder ({0}) due to error", user.ExportUserName);
                    return null;
                }

                // The export user name doubles as the public folder name. If that folder is not of
                // the email class, the service's constructor drops it and Find yields nothing.
                folders = new[] { cachedPublicFolders[publicFolderName] };
            }
            else
            {
                folders = this.GetFoldersForMailbox(configuration, service, user, userErrorTracker, cancellationToken);
            }

            return new ExchangeMailDiscoveryService(user, configuration, service, folders, userErrorTracker);
        }

        private void CachePublicFoldersIfNotPresent(Core.Configuration configuration)
        {
            // The lock object is static and shared by all creator instances. The null check inside
            // the lock means only the first caller for an instance runs public folder discovery.
            lock (lockSync)
            {
                if (cachedPublicFolders!=null)
                {
                    log.Trace("Public Folders already cached");
                    return;
                }

                var resolverArgs = ExchangeServiceResolverArgs.FromConfigurationForPublicFolderExport(configuration);

                var discoveryService = new Folders.PublicFolderDiscoveryService(
                    this.resolver.ResolveService(resolverArgs),
                    configuration.ExchangeWsPublicFolderUserNameExport,
                    50);

                // The dictionary is keyed by folder name. Duplicate names make ToDictionary throw,
                // which leaves the cache null, so the next call tries discovery again.
                cachedPublicFolders = configuration.ExchangeWsIncludePublicFoldersListExport
                    ? discoveryService.Find().ToDictionary(v => v.Name)
                    : new Dictionary<string, ExchangeScanFolder>();
                
            }
        }

        private IList<ExchangeScanFolder> GetFoldersForMailbox(Core.Configuration v, IAuthenticatedService service, ItemToScan user, IUserErrorTracker ut, CancellationToken canceltoken)
        {
            var discoveryService = new Folders.MailboxFolderDiscoveryService(user, v, service, ut);
            // ToList runs folder discovery right away with the cancellation token, so its errors
            // or cancellation appear while the service is being created.
            var folder = discoveryService.Find(canceltoken).ToList();
            return folder;
        }
    }
}

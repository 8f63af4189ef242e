/*
 * Checks whether an authenticated Exchange Web Services connection works for one user by fetching
 * that user's root mailbox folder. Any exception is logged as a warning and turned into a false
 * result.
 */
using System;
using Independentsoft.Exchange;
using mireza.Migration.Core;
using mireza.Migration.ExchangeWS.ServiceResolver;

namespace mireza.Migration.ExchangeWS
{
    internal sealed class ConnectionTester : IEndpointTester
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("ExchangeServiceResolver");

        public ConnectionTester()
        {

        }

        public bool TestConnection(IAuthenticatedService service, ExchangeServiceResolverArgs args)
        {
            try
            {
                var rootFolderBase = new StandardFolderId(StandardFolder.Root, new Mailbox(args.UserEmail));
                // The returned folder is not used; only whether this call throws matters.
                var rootfolder = service.GetFolder(rootFolderBase);
                return true;
            }
            catch (System.Exception e)
            {
                Logger.Warn("Unable to connect user {0} to service {1} because {2}", args.UserId, service.Url, e.Message);
                return false;
            }
        }
    }
}

/*
 * Builds a Gmail discovery service for one scanned user and gives it three retry policies with
 * exponential back-off, each sized by the configured Gmail retry count. Users of any other export
 * type get a logged warning and a null result, so callers must check for null.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan.MailScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Google.EnvironmentScan.MailScan.Email;
using mireza.Migration.Google.Policies;
using Google.Apis.Gmail.v1.Data;
using NLog;
using System.Threading;

namespace mireza.Migration.Google.EnvironmentScan.MailScan
{
    public class GoogleMailDiscoveryServiceCreator : IMailDiscoveryServiceFactory
    {
        private static Logger logger = LogManager.GetLogger(nameof(GoogleMailDiscoveryServiceCreator));

        public GoogleMailDiscoveryServiceCreator()
        {
        }

        public IEmailDiscoveryService GetEmailDiscoveryService(
            Core.Configuration configuration, 
            MelveVia.Grpc.Common.Models.ItemToScan user, 
            IUserErrorTracker userErrorTracker, 
            CancellationToken cancellationToken)
        {
            // Only GSuite users are served here, and the check reads ExportType before any use of
            // the user.
            if (user.ExportType != KnownExportTypes.GSuite)
            {
                logger.Warn("The user '{0}' doesn't match the export type {1} for this factory", user.ExportUserName, user.ExportType);
                return null;
            }

            // Each policy guards one kind of call: the untyped one wraps whole batch sends, the
            // ListMessagesResponse one wraps page listing, and the Message one wraps
            // single-message retries.
            return new GoogleMailDiscoveryService(
                 user,
                 configuration,
                GoogleApiPolicyHelper.RetryWithExponentialBackOff(configuration.GMailRetryCount),
                GoogleApiPolicyHelper.RetryWithExponentialBackOff<ListMessagesResponse>(configuration.GMailRetryCount),
                GoogleApiPolicyHelper.RetryWithExponentialBackOff<Message>(configuration.GMailRetryCount),
                userErrorTracker);
        }
    }
}

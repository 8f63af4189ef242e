/*
 * Runs the email part of an environment scan for one user. RunScan checks its argument and catches
 * failures, ScanUser times the run, and DiscoverEmails gets a discovery service from the factory,
 * lists the emails, optionally adds details, and passes them to the stats aggregator. This
 * instance holds the aggregator and configuration and reuses them for every scan it runs.
 * Discovery failures are logged and recorded as user-level errors instead of being thrown to the
 * caller.
 */
using System;
using System.Linq;
using mireza.Common;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.Statistics;
using NLog;
using System.Diagnostics;
using MelveVia.Grpc.Common.Models;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration
{
    public class MailScanOrchestrator : IMailScanOrchestrator
    {
        private readonly Configuration scanConfiguration;
        private readonly IEmailStatsAggregator emailStatsAggregator;
        private readonly IMailDiscoveryServiceFactory discoveryServiceFactory;

        public MailScanOrchestrator(
            Configuration configuration,
            IEmailStatsAggregator emailStats,
            IMailDiscoveryServiceFactory emailDiscoveryFactory
        )
        {
            // Each dependency is required, so a null argument makes construction fail at once
            // rather than at the first scan.
            scanConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            emailStatsAggregator = emailStats ?? throw new ArgumentNullException(nameof(emailStats));
            discoveryServiceFactory = emailDiscoveryFactory ?? throw new ArgumentNullException(nameof(emailDiscoveryFactory));
        }

        private static readonly Logger logger = LogManager.GetLogger("MailScanOrchestrator");

        public void RunScan(EnvironmentScanProcessOptions options)
        {
            ThrowIf.Argument.IsNull(options, nameof(options));
            // Read before the try so that the catch block can still name the user in its log.
            string userLabel = options.ItemToScan.ExportUserName;

            logger.Info("Starting email scan for platform {0}", scanConfiguration.MigrationPlatform);

            try
            {
                // An exception escaping the scan is logged below and not rethrown, so the caller
                // never sees it.
                ScanUser(options);
            }
            catch (Exception e)
            {
                logger.Error(e, "MailScanOrchestrator failed for user {0}", userLabel);
            }
        }

        private void ScanUser(EnvironmentScanProcessOptions options)
        {
            var item = options.ItemToScan;
            logger.Info("Discovering emails | User={0}", item.ExportUserName);
            var stopwatch = Stopwatch.StartNew();

            // DiscoverEmails catches its own failures, so the completion line and its duration are
            // logged even when discovery failed.
            DiscoverEmails(item, options.ShowAdditionalInformation);

            stopwatch.Stop();
            logger.Info("Completed email scan | User={0} Duration={1}", item.ExportUserName, stopwatch.Elapsed);
        }

        private void DiscoverEmails(ItemToScan item, bool showAdditionalInformation)
        {
            try
            {
                var discoveryService = discoveryServiceFactory.GetEmailDiscoveryService(scanConfiguration, item, emailStatsAggregator, System.Threading.CancellationToken.None);
                // Without a service nothing is scanned and nothing is recorded, not even an error.
                if (discoveryService == null)
                {
                    return;
                }

                // Enumerated once into a list so that the same email objects can be enriched below
                // and then appended.
                var emails = discoveryService.Find(System.Threading.CancellationToken.None).ToList();

                if (showAdditionalInformation)
                {
                    item.MailboxType = discoveryService.GetMailboxType();
                    item.HasArchiveMailbox = discoveryService.HasArchiveMailbox();

                    // This makes one extra service call per email with attachments, and emails
                    // without attachments keep their AttachmentsSize as it was.
                    foreach (var email in emails.Where(e => e.HasAttachments))
                    {
                        email.AttachmentsSize = discoveryService.GetAttachmentSize(email.ItemID);
                    }
                }

                emailStatsAggregator.Append(item, emails);
            }
            catch (Exception e)
            {
                logger.Error(e, "Email discovery failed | User={0}", item.ExportUserName);
                // The true flag marks this as a user-level error for the aggregator.
                emailStatsAggregator.TrackError(item, "Mail item discovery failed", true);
            }
        }
    }
}

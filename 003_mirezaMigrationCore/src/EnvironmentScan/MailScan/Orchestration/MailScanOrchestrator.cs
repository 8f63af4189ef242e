/*
 * Scans the mailboxes of a list of users in parallel and returns the aggregated email statistics.
 * RunScan calls ScanUserItems for each user, which starts the email scan on a task and waits for
 * it. That scan gets a discovery service from the factory, finds the items and appends them to the
 * shared aggregator. A failure for one user is logged and recorded without stopping the others,
 * while cancellation is passed upward. ItemScanCompleted is raised after each user either way, and
 * the report is built from the aggregator once the loop ends.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration
{
    /// <summary>
    ///     Provides helper functions for scanning Mail item attributes
    /// </summary>
    public class MailScanOrchestrator
        : IMailScanOrchestrator
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(MailScanOrchestrator));

        private readonly Configuration _configuration;
        private readonly IEmailStatsAggregator _emailStats;
        private readonly IMailDiscoveryServiceFactory _emailDiscoveryFactory;
        /// <summary>
        /// Starts as an empty delegate so it can be invoked without a null check even when nobody
        /// has subscribed.
        /// </summary>
        private EventHandler<ItemScanCompletedEventArgs> _itemScanCompleted = delegate
        {
            // Avoids null checks
        };

        public event EventHandler<ItemScanCompletedEventArgs> ItemScanCompleted
        {
            add
            {
                _itemScanCompleted += value;
            }

            remove
            {
                _itemScanCompleted -= value;
            }
        }

        public MailScanResults Report
        {
            get
            {
                // Built fresh on every read. The overall figures are summed at that moment, and
                // UserEmails is the aggregator's own dictionary rather than a copy.
                return new MailScanResults()
                {
                    Email = _emailStats.OverallStats,
                    UserEmails = _emailStats.UserStats
                };
            }
        }

        /// <summary>
        /// Passed to ParallelOptions, which rejects 0 and treats -1 as no limit.
        /// </summary>
        public int MaxDegreeOfParallelism { get; set; } = 20;

        public HashSet<string> ReservedFolderNames { get; set; } = new System.Collections.Generic.HashSet<string>();

        public MailScanOrchestrator(Configuration configuration, IEmailStatsAggregator emailStats, IMailDiscoveryServiceFactory emailDiscoveryFactory)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _emailStats = emailStats ?? throw new ArgumentNullException(nameof(emailStats));
            _emailDiscoveryFactory = emailDiscoveryFactory ?? throw new ArgumentNullException(nameof(emailDiscoveryFactory));
        }

        public MailScanResults RunScan(BaseScanEnvironmentOptions options)
        {
            return RunScan(options, CancellationToken.None);
        }

        public MailScanResults RunScan(BaseScanEnvironmentOptions options, CancellationToken cancellationToken)
        {
            logger.Info($"Environment type configured [{_configuration.MigrationPlatform}]");

            Parallel.ForEach(options.ItemsToScan, new ParallelOptions()
            {
                MaxDegreeOfParallelism = MaxDegreeOfParallelism,
                CancellationToken = cancellationToken
            }, user =>
            {
                try
                {
                    ScanUserItems(user, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown so it ends the loop instead of being logged as one
                    // user's failure.
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other error is only logged, so the remaining users keep being scanned.
                    logger.Error(ex, $"User {user.ExportUserName} scan failed");
                }
                finally
                {
                    // Raised for every user whose body ran, whether its scan succeeded, failed or
                    // was cancelled, so listeners can track progress.
                    _itemScanCompleted(this, new ItemScanCompletedEventArgs { ItemKey = user.ItemKey, Name = user.ExportUserName });
                }
            });

            logger.Info("Environment scan completed");

            return Report;
        }

        private void ScanUserItems(ItemToScan user, CancellationToken cancellationToken)
        {
            logger.Info("Now scanning services for user: " + user.ExportUserName + " ");
            var timer = Stopwatch.StartNew();

            // Blocks this loop thread until the email task ends. The token lets the wait end early
            // when the scan is cancelled.
            Task.WaitAll(new[] { ScanEmailAttributesAsync(user, cancellationToken) }, cancellationToken);

            timer.Stop();
            logger.Info($"User {user.ExportUserName} scan finished in {timer.Elapsed}");
        }

        private Task ScanEmailAttributesAsync(ItemToScan user, CancellationToken cancellationToken) =>
            Task.Run(() =>
            {
                try
                {
                    IEmailDiscoveryService discoveryService = _emailDiscoveryFactory.GetEmailDiscoveryService(_configuration, user, _emailStats, cancellationToken);
                    // A null service means nothing is scanned and nothing is recorded for this
                    // user.
                    if (discoveryService == null)
                    {
                        return;
                    }

                    var items = discoveryService.Find(cancellationToken);
                    // The result of Find goes straight to Append, which returns early on a null
                    // list.
                    _emailStats.Append(user, items);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    logger.Error(ex, $"Could not scan email items for user {user.ExportUserName}");
                    // Records a fixed message against the user, which also creates the user's
                    // record if it is missing, so the error is counted in TotalErrors.
                    _emailStats.TrackError(user, $"Email scan exception");
                }
            }, cancellationToken);
    }
}

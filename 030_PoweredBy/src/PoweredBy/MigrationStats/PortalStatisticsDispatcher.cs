/*
 * Gathers migration statistics for one configured domain from the repositories and posts them to
 * three portal endpoints through the data dispatcher: time aggregates, per-user aggregates and
 * domain totals. Configure (or the three properties) must supply the domain name, license key and
 * customer id first, because every send method calls CheckProperties before doing anything. Each
 * send kind is guarded by its own static lock taken with Monitor.TryEnter, so an overlapping call
 * of the same kind returns at once instead of waiting. The Schedule methods repeat one send kind
 * every 30 minutes on a background task until the given token source is cancelled.
 */
using mireza.Common;
using static mireza.Migration.Core.Constants;
using mireza.Migration.Core;
using mireza.Migration.Core.MigrationStats;
using NLog;
using PoweredBy.DataAccess.Models.DomainStatistics;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.MigrationStats.Interfaces;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PoweredBy.MigrationStats
{
    /// <summary>
    /// Keeps per-domain settings in instance fields, but the send locks are static. Two dispatchers
    /// configured for different domains therefore still cannot run the same send kind at the same
    /// time; the later caller simply skips that run.
    /// </summary>
    public class PortalStatisticsDispatcher : IPortalStatisticsDispatcher
    {
        private readonly IStatisticsAggregatorRepository _statisticsAggregatorRepository;
        private readonly IDomainStatisticsRepository _domainStatisticsRepository;
        private readonly IProjectConnectionRepository _projectConnectionRepository;
        private readonly IPlatformConnectionRepository _platformConnectionRepository;
        private readonly IProjectRepository _projectRepository;

        /// <summary>
        /// Used only by the per-batch user send, which retries a failed post; the constructor
        /// arguments are passed through as given.
        /// </summary>
        private readonly IRetryExecuter _retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 1000, 10000));

        private IDataDispatcher _datadispatcher;
        private string _domainName;
        private string _licenseKey;
        private string _customerId;

        /// <summary>
        /// Leaves every repository and the dispatcher null; only the properties and Configure can
        /// be relied on for an instance built this way.
        /// </summary>
        public PortalStatisticsDispatcher()
        {
        }

        /// <summary>
        /// Every dependency is mandatory; a null argument throws ArgumentNullException naming that
        /// parameter.
        /// </summary>
        public PortalStatisticsDispatcher(IStatisticsAggregatorRepository statisticsAggregatorRepository, IDomainStatisticsRepository domainStatisticsRepository,
            IProjectRepository projectRepository, IDataDispatcher dataDispatcher, IProjectConnectionRepository projectConnectionRepository,
            IPlatformConnectionRepository platformConnectionRepository)
        {
            _statisticsAggregatorRepository = statisticsAggregatorRepository ?? throw new ArgumentNullException(nameof(statisticsAggregatorRepository));
            _domainStatisticsRepository = domainStatisticsRepository ?? throw new ArgumentNullException(nameof(domainStatisticsRepository));
            _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            _datadispatcher = dataDispatcher ?? throw new ArgumentNullException(nameof(dataDispatcher));
            _projectConnectionRepository = projectConnectionRepository ?? throw new ArgumentNullException(nameof(projectConnectionRepository));
            _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
        }

        #region Properties

        private static readonly Logger logger = LogManager.GetLogger(nameof(PortalStatisticsDispatcher));

        public string DomainName { get => _domainName; set => _domainName = value; }

        public string LicenseKey { get => _licenseKey; set => _licenseKey = value; }

        public string CustomerId { get => _customerId; set => _customerId = value; }

        #endregion

        #region Fields

        /// <summary>
        /// Static, so they are shared by all instances; each guards one send kind independently of
        /// the other two.
        /// </summary>
        private static readonly object _TimeAggregateLock = new object();
        private static readonly object _UserAggregateLock = new object();
        private static readonly object _DomainAggregateLock = new object();

        #endregion

        /// <summary>
        /// Configure the dispatcher
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="licenseKey"></param>
        /// <param name="customerId"></param>
        public void Configure(string domainName, string licenseKey, string customerId)
        {
            DomainName = domainName;
            LicenseKey = licenseKey;
            CustomerId = customerId;
        }

        /// <summary>
        /// Reads the unsent time aggregates for the domain, stamps them with domain and license
        /// key, posts them, and on success records the latest item time as the last send date.
        /// </summary>
        public void SendTimeAggregateStatistics()
        {
            // Runs before the lock and outside the try, so a missing setting throws to the caller
            // instead of being logged.
            CheckProperties();
            // TryEnter without a timeout: if another thread is already sending time aggregates,
            // this call does nothing.
            if (!Monitor.TryEnter(_TimeAggregateLock))
            {
                return;
            }
            try
            {
                // --------- TIME AGGREGATE ---------
                TimeAggregateStatisticsForPortal timeAggregateStatisticsForPortal = _statisticsAggregatorRepository.GetTimeAggregateStatisticsForPortal(DomainName);

                if (!timeAggregateStatisticsForPortal.HasAny())
                {
                    return;
                }

                timeAggregateStatisticsForPortal.DomainName = DomainName;
                timeAggregateStatisticsForPortal.LicenseKey = LicenseKey;
                logger.Trace($"Sending TIME AGGREGATE statistics to portal.");
                // On a false result nothing is recorded, so the same data is read again on the
                // next run.
                bool success = _datadispatcher.Send(timeAggregateStatisticsForPortal, Urls.Portal.TIME_AGGREGATE_STATISTICS_URL);
                if (success)
                {
                    if (timeAggregateStatisticsForPortal.StaticItems.Any())
                    {
                        // The newest StaticItems timestamp becomes the last send date; with items
                        // at 10:00 and 10:30, 10:30 is stored. With no StaticItems the date is
                        // left unchanged.
                        var lastImportDate = timeAggregateStatisticsForPortal.StaticItems
                            .OrderByDescending(x => x.DateTime)
                            .First().DateTime;

                        _statisticsAggregatorRepository.UpdateTimeAggregateStatisticsLastSendDate(DomainName, lastImportDate);
                    }

                    logger.Trace($"Successfully sent TIME AGGREGATE statistics to portal.");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error Sending TIME AGGREGATE statistics");
            }
            finally
            {
                Monitor.Exit(_TimeAggregateLock);
            }
        }

        /// <summary>
        /// Splits the user aggregates into batches by user and posts up to five batches at a time;
        /// each batch handles its own retry and last-send-date update.
        /// </summary>
        public void SendUserAggregateStatistics()
        {
            CheckProperties();
            // Same skip-if-busy rule as the time send, using the user lock.
            if (!Monitor.TryEnter(_UserAggregateLock))
            {
                return;
            }

            try
            {
                var userAggregateStatisticsForPortal = _statisticsAggregatorRepository.GetUserAggregateStatisticsForPortal(DomainName);
                if (!userAggregateStatisticsForPortal.Items.Any())
                {
                    return;
                }

                userAggregateStatisticsForPortal.DomainName = DomainName;
                userAggregateStatisticsForPortal.LicenseKey = LicenseKey;

                // Grouping by UserId keeps all items of one user in the same batch.
                var statisticsByUser = userAggregateStatisticsForPortal.Items.GroupBy(x => x.UserId);
                var userAggregateStatisticsForPortals = new System.Collections.Generic.List<UserAggregateStatisticsForPortal>();

                // post max 25 users per item
                int step = 25;
                while (statisticsByUser.Any())
                {
                    UserAggregateStatisticsForPortal portal = new UserAggregateStatisticsForPortal();
                    portal.DomainName = DomainName;
                    portal.LicenseKey = LicenseKey;

                    // A batch holds the items of up to 25 users, so it can hold more than 25
                    // items. For 60 users the loop builds batches of 25, 25 and 10 users.
                    portal.Items = statisticsByUser .Take(step).SelectMany(x => x).ToList();

                    userAggregateStatisticsForPortals.Add(portal);
                    // Skip is chained onto the deferred query; the loop ends once no groups
                    // remain.
                    statisticsByUser = statisticsByUser.Skip(step);
                }

                // --------- USER AGGREGATE ---------
                logger.Trace($"Sending USER AGGREGATE statistics to portal.");
                // Batches are sent in parallel with at most five at once; exceptions thrown by
                // batch sends surface here wrapped in an AggregateException.
                Parallel.ForEach(userAggregateStatisticsForPortals, new ParallelOptions { MaxDegreeOfParallelism = 5 }, SendUserAggregateStatistics);
            }
            catch (AggregateException ex)
            {
                // Logs the flattened messages of every inner exception gathered from the parallel
                // batch sends.
                logger.Error(ex, "Error Sending USER AGGREGATE statistics {FlattenedMessage}", ex.GetFlattenedMessage());
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"Error Sending USER AGGREGATE statistics");
            }
            finally
            {
                Monitor.Exit(_UserAggregateLock);
            }
        }


        /// <summary>
        /// Builds the domain totals and posts them once; nothing is recorded after a successful
        /// send.
        /// </summary>
        public void SendDomainAggregateStatistics()
        {
            CheckProperties();
            if (!Monitor.TryEnter(_DomainAggregateLock))
            {
                return;
            }

            try
            {
                // --------- DOMAIN AGGREGATE ---------
                DomainStatisticsForPortal domainStatisticsForPortal = GetDomainStatisticsForPortal();
                // Null means the repository has no project details for the domain, so there is
                // nothing to send.
                if (domainStatisticsForPortal == null)
                {
                    return;
                }
                logger.Trace($"Sending DOMAIN AGGREGATE statistics to portal.");
                bool success = _datadispatcher.Send(domainStatisticsForPortal, Urls.Portal.DOMAIN_AGGREGATE_STATISTICS_URL);
                if (success)
                {
                    logger.Trace($"Successfully sent DOMAIN AGGREGATE statistics to portal.");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error Sending DOMAIN AGGREGATE statistics");
            }
            finally
            {
                Monitor.Exit(_DomainAggregateLock);
            }
        }


        /// <summary>
        /// Sends the TIME AGGREGATE statistics every 30 minutes until cancelled.
        /// </summary>
        public async Task ScheduleSendTimeAggregateStatistics(System.Threading.CancellationTokenSource cancellationTokenSource)
        {
            // 30 * 60 seconds, so the first send happens 30 minutes after this is called, not
            // immediately.
            await LoopingCodeExecutor(
                timeToWaitInSecondsBetweenRuns:
                    30 * 60, action: SendTimeAggregateStatisticsWrapper,
                    cancellationTokenSource: cancellationTokenSource
            );
        }

        /// <summary>
        /// Sends the USER AGGREGATE statistics every 30 minutes until cancelled.
        /// </summary>
        public async Task ScheduleSendUserAggregateStatistics(System.Threading.CancellationTokenSource cancellationTokenSource)
        {
            await LoopingCodeExecutor(
                timeToWaitInSecondsBetweenRuns:
                    30 * 60, action: () => SendUserAggregateStatistics(),
                    cancellationTokenSource: cancellationTokenSource
            );
        }

        /// <summary>
        /// Sends the DOMAIN AGGREGATE statistics every 30 minutes until cancelled.
        /// </summary>
        public async Task ScheduleSendDomainAggregateStatistics(System.Threading.CancellationTokenSource cancellationTokenSource)
        {
            await LoopingCodeExecutor(
                timeToWaitInSecondsBetweenRuns:
                    30 * 60, action: SendDomainAggregateStatisticsWrapper,
                    cancellationTokenSource: cancellationTokenSource
            );
        }

        /// <summary>
        /// All three values are required by every send kind, although only the domain send reads
        /// CustomerId.
        /// </summary>
        private void CheckProperties()
        {
            if (string.IsNullOrEmpty(this.DomainName))
            {
                throw new ArgumentException("DomainName value needs to be set before calling this method.");
            }
            if (string.IsNullOrEmpty(this.LicenseKey))
            {
                throw new ArgumentException("LicenseKey value needs to be set before calling this method.");
            }
            if (string.IsNullOrEmpty(this.CustomerId))
            {
                throw new ArgumentException("CustomerId value needs to be set before calling this method.");
            }
        }


        /// <summary>
        /// Runs the action on a thread-pool task, waiting before each run. The token only stops the
        /// loop between runs; the task ends when cancellation is seen or when the action throws,
        /// such as CheckProperties failing.
        /// </summary>
        private async Task LoopingCodeExecutor(int timeToWaitInSecondsBetweenRuns,
            System.Action action,
            System.Threading.CancellationTokenSource cancellationTokenSource)
        {
            await Task.Run(async () =>
            {
                // Checked once per cycle; a cancel during the wait still lets the action run one
                // more time before the loop exits.
                while (!cancellationTokenSource.IsCancellationRequested)
                {
                    // Seconds are turned into milliseconds: 1800 becomes 1,800,000. The delay is
                    // not given the token, so it always runs to completion.
                    await Task.Delay(timeToWaitInSecondsBetweenRuns * 1000);
                    action();
                }
            }, cancellationTokenSource.Token);
        }

        /// <summary>
        /// Assembles the domain payload from project details, the customer's project matching this
        /// domain, item-type rows and link parser metrics. Returns null only when no project
        /// details exist.
        /// </summary>
        private DomainStatisticsForPortal GetDomainStatisticsForPortal()
        {
            ProjectDomainStatisticsEntry projectDetails = _domainStatisticsRepository.GetProjectDetails(DomainName);
            if (projectDetails == null)
            {
                return null;
            }

            var domainStatisticsForPortal = new DomainStatisticsForPortal()
            {
                DomainName = DomainName,
                LicenseKey = LicenseKey,
            };

            // Throws FormatException when CustomerId is not a GUID; the domain send catches and
            // logs it.
            var customerId = Guid.Parse(CustomerId);
            // Each project's Domain is replaced by its destination connection domain when one
            // exists, so matching below uses the destination domain.
            var projects = _projectRepository.GetProjectsByCustomerId(customerId).ToList().Select(p => new PoweredBy.DataAccess.Models.ProjectEntry
            {
                Id = p.Id,
                CreatedBy = p.CreatedBy,
                CreatedOn = p.CreatedOn,
                CustomerId = customerId,
                Data = p.Data,
                Domain = this.GetDestinationDomain(p.Id, p.Domain), 
                IncompleteConnections = p.IncompleteConnections,
                IsArchived = p.IsArchived,
                MarkedForDeletion = p.MarkedForDeletion,
                SizeToEstimate = p.SizeToEstimate,
                StoreHistoryInSqlite = p.StoreHistoryInSqlite,
            });
            
            if (projects != null)
            {
                // The projection is deferred, so destination domains are looked up project by
                // project only until the first case-insensitive match. Without a match
                // FullDomainStats keeps its default.
                var project = projects.FirstOrDefault(p => string.Equals(p.Domain, DomainName, StringComparison.InvariantCultureIgnoreCase));
                if (project != null)
                {
                    domainStatisticsForPortal.FullDomainStats = project.HasFullDomainStats;
                }
            }

            // Totals cover every item-type row, including types that AssignItemTypesStatistics
            // does not map.
            domainStatisticsForPortal.TotalSize = projectDetails.Statistics.Sum(x => x.Size);
            domainStatisticsForPortal.TotalCount = projectDetails.Statistics.Sum(x => x.Count);

            // Item types come first and link parser values last; link parser failures cannot stop
            // the payload from being returned.
            AssignItemTypesStatistics(domainStatisticsForPortal, projectDetails.Statistics);
            AssignLinkParserStatistics(domainStatisticsForPortal);

            return domainStatisticsForPortal;
        }

        /// <summary>
        /// Adds the LinkParser metrics stored for the domain to the domain statistics.
        /// </summary>
        /// <param name="domainStatisticsForPortal"></param>
        private void AssignLinkParserStatistics(DomainStatisticsForPortal domainStatisticsForPortal)
        {
            LinkParserDomainStatistics linkParserStatistics;
            try
            {
                // A repository failure is logged as a warning and the payload is sent without link
                // parser values.
                linkParserStatistics = _domainStatisticsRepository.GetLinkParserStatistics(DomainName);
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Unable to retrieve LinkParser metrics for Domain: {DomainName}", DomainName);
                return;
            }

            if (linkParserStatistics == null)
            {
                // No LinkParser metrics are stored for this domain, so there is nothing to add.
                return;
            }

            domainStatisticsForPortal.LinkParserScanned = linkParserStatistics.Scanned;
            domainStatisticsForPortal.LinkParserMapped = linkParserStatistics.Mapped;
            domainStatisticsForPortal.LinkParserReplaced = linkParserStatistics.Replaced;
            domainStatisticsForPortal.LinkParserAlreadyReplaced = linkParserStatistics.AlreadyReplaced;
            domainStatisticsForPortal.LinkParserNoLinksUsers = linkParserStatistics.NoLinksUsers;
            domainStatisticsForPortal.LinkParserReplacedDocs = GetLinkParserReplacedByMimeType(linkParserStatistics, "Docs");
            domainStatisticsForPortal.LinkParserReplacedSheets = GetLinkParserReplacedByMimeType(linkParserStatistics, "Sheets");
            domainStatisticsForPortal.LinkParserReplacedSlides = GetLinkParserReplacedByMimeType(linkParserStatistics, "Slides");
            domainStatisticsForPortal.LinkParserReplacedFolders = GetLinkParserReplacedByMimeType(linkParserStatistics, "Folders");
            // The keys are those the domain statistics repositories fill (Docs, Sheets, Slides,
            // Folders, Other); replacements of any other mime type are counted under "Other".
            domainStatisticsForPortal.LinkParserReplacedOther = GetLinkParserReplacedByMimeType(linkParserStatistics, "Other");
        }

        /// <summary>
        /// Yields 0 when the dictionary is null or has no entry for the key, so every link parser
        /// field always gets a value.
        /// </summary>
        private static long GetLinkParserReplacedByMimeType(LinkParserDomainStatistics linkParserStatistics, string mime)
        {
            if (linkParserStatistics.ReplacedByMimeType is null)
            {
                return 0; // no replaced objects for this mime type
            }

            bool hasReplacedObjects = linkParserStatistics.ReplacedByMimeType.TryGetValue(mime, out long statistic);
            if (!hasReplacedObjects)
            {
                return 0; // no replaced objects for this mime type
            }

            return statistic;
        }

        /// <summary>
        /// Copies count and size for each known item type from the first matching row only. Types
        /// with no row keep the payload's default values.
        /// </summary>
        private void AssignItemTypesStatistics(DomainStatisticsForPortal domainStatisticsForPortal, System.Collections.Generic.List<ProjectStatisticsByItemTypeEntry> itemTypeStatistics)
        {
            // Mail
            var mailStatistics = itemTypeStatistics.FirstOrDefault(x => x.ItemType == 0);
            if (mailStatistics != null)
            {
                domainStatisticsForPortal.CountMail = mailStatistics.Count;
                domainStatisticsForPortal.SizeMail = mailStatistics.Size;
            }

            // Appointments
            var appointmentsStatistics = itemTypeStatistics.FirstOrDefault(x => x.ItemType == 1);
            if (appointmentsStatistics != null)
            {
                domainStatisticsForPortal.CountAppointments = appointmentsStatistics.Count;
                domainStatisticsForPortal.SizeAppointments = appointmentsStatistics.Size;
            }

            // Contacts
            var contactsStatistics = itemTypeStatistics.FirstOrDefault(x => x.ItemType == 2);
            if (contactsStatistics != null)
            {
                domainStatisticsForPortal.CountContacts = contactsStatistics.Count;
                domainStatisticsForPortal.SizeContacts = contactsStatistics.Size;
            }

            // Groups
            var groupsStatistics = itemTypeStatistics.FirstOrDefault(x => x.ItemType == 3);
            if (groupsStatistics != null)
            {
                domainStatisticsForPortal.CountGroups = groupsStatistics.Count;
                domainStatisticsForPortal.SizeGroups = groupsStatistics.Size;
            }

            // Other
            var otherStatistics = itemTypeStatistics.FirstOrDefault(x => x.ItemType == 4);
            if (otherStatistics != null)
            {
                domainStatisticsForPortal.CountOther = otherStatistics.Count;
                domainStatisticsForPortal.SizeOther = otherStatistics.Size;
            }

            // Folders
            var foldersStatistics = itemTypeStatistics.FirstOrDefault(x => x.ItemType == 5);
            if (foldersStatistics != null)
            {
                domainStatisticsForPortal.CountFolders = foldersStatistics.Count;
                domainStatisticsForPortal.SizeFolders = foldersStatistics.Size;
            }

            // Tasks
            var tasksStatistics = itemTypeStatistics.FirstOrDefault(x => x.ItemType == 6);
            if (tasksStatistics != null)
            {
                domainStatisticsForPortal.CountTasks = tasksStatistics.Count;
                domainStatisticsForPortal.SizeTasks = tasksStatistics.Size;
            }

            // Documents
            var documentsStatistics = itemTypeStatistics.FirstOrDefault(x => x.ItemType == 7);
            if (documentsStatistics != null)
            {
                domainStatisticsForPortal.CountDocuments = documentsStatistics.Count;
                domainStatisticsForPortal.SizeDocuments = documentsStatistics.Size;
            }

            // Notes
            var notesStatistics = itemTypeStatistics.FirstOrDefault(x => x.ItemType == 8);
            if (notesStatistics != null)
            {
                domainStatisticsForPortal.CountNotes = notesStatistics.Count;
                domainStatisticsForPortal.SizeNotes = notesStatistics.Size;
            }

            // Document folders
            var documentFoldersStatistics = itemTypeStatistics.FirstOrDefault(x => x.ItemType == 18);
            // Only the count is copied for this type; its size is included solely in TotalSize.
            if (documentFoldersStatistics != null)
            {
                domainStatisticsForPortal.CountDocumentFolders = documentFoldersStatistics.Count;
            }
        }

        /// <summary>
        /// Falls back to the project's own domain when the destination connection yields null or an
        /// empty string.
        /// </summary>
        private string GetDestinationDomain(Guid projectId, string projectDomain)
        {
            // The destination connection's domain takes precedence over the project's own domain.
            string domain = _projectConnectionRepository.GetProjectDomainFromDestConnection(projectId);
            if (string.IsNullOrEmpty(domain))
            {
                return projectDomain;
            }
            return domain;
        }

        /// <summary>
        /// Posts one batch, retrying through the retry executer, then updates the last send date
        /// for the batch's users with the dispatch time on success, or without a date on failure.
        /// </summary>
        private void SendUserAggregateStatistics(UserAggregateStatisticsForPortal statisticsForPortal)
        {
            // First and last ids are read before the ids are overwritten below, so the log lines
            // show the values as read from the aggregator.
            var userIdFromAggregator = statisticsForPortal.Items.First().UserId;
            var lastUserFromAggregator = statisticsForPortal.Items.Last().UserId;
            logger.Trace("Sending: userIdFromAggregator: {userIdFromAggregator}, lastUserFromAggregator:{lastUserFromAggregator}", userIdFromAggregator, lastUserFromAggregator);
            // Captured before the overwrite so the repository updates get the aggregator's ids,
            // not the values sent to the portal.
            var portalUserMail = statisticsForPortal.Items.Select(x => x.UserId).ToList();

            bool success = false;
            foreach (var userAggregateStatistics in statisticsForPortal.Items)
            {
                // Items are changed in place, so every retry posts the same already-converted ids.
                userAggregateStatistics.UserId = StringUtil.MD5(userAggregateStatistics.UserId, keepMailDomain: false);
            }

            // throwOnFail is false, so the outcome is read only through success after the retries
            // end.
            _retryExecuter.Execute(() =>
            {
                // Taken before each attempt; the stored date is the start time of the attempt that
                // succeeded.
                var dispatchDate = DateTime.Now;
                success = _datadispatcher.Send(statisticsForPortal, Urls.Portal.USER_AGGREGATE_STATISTICS_URL);
                if (success)
                {
                    _statisticsAggregatorRepository.UpdateUserAggregateStatisticsLastSendDate(DomainName, portalUserMail, dispatchDate);
                    logger.Trace("Successfullly sent: userIdFromAggregator: {userIdFromAggregator}, lastUserFromAggregator:{lastUserFromAggregator}", userIdFromAggregator, lastUserFromAggregator);
                }
                else
                {
                    success = false;
                }

            }, "Commands.MigrationStats.SendData",
            throwOnFail: false,
            displayInfoOnError: false);

            // Reached when no attempt succeeded; the repository is still updated for these users,
            // using the overload without a dispatch date.
            if (!success)
            {
                logger.Trace("Failed Sending: userIdFromAggregator: {userIdFromAggregator}, lastUserFromAggregator:{lastUserFromAggregator}", userIdFromAggregator, lastUserFromAggregator);
                _statisticsAggregatorRepository.UpdateUserAggregateStatisticsLastSendDate(DomainName, portalUserMail);
            }
        }

        // Wrapper methods
        private void SendTimeAggregateStatisticsWrapper()
        {
            SendTimeAggregateStatistics();
        }

        private void SendUserAggregateStatisticsWrapper()
        {
            SendUserAggregateStatistics();
        }

        /// <summary>
        /// Passed as the action by ScheduleSendDomainAggregateStatistics; the time wrapper is used
        /// the same way.
        /// </summary>
        private void SendDomainAggregateStatisticsWrapper()
        {
            SendDomainAggregateStatistics();
        }


    }
}

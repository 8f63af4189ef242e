/*
 * Reads migration statistics from repositories and posts them as JSON to portal URLs in three
 * separate flows: time aggregates, per-user aggregates and domain totals. Configure must run
 * before any flow sends, because Send validates the domain name, license key and customer id and
 * throws when one is empty; each flow's catch block then logs that exception. Each flow holds its
 * own static lock, taken with TryEnter, so an overlapping call returns at once instead of queuing
 * behind the running one. The schedule methods repeat a flow every 60 seconds until the
 * cancellation source is signalled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ionic.Zlib;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using PoweredBy.DataAccess.Repositories;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.MigrationStats.Processor.Interfaces;
using mireza.Common;
using mireza.Migration.Core.MigrationStats;
using RestSharp;
using IRetryExecuter = mireza.Common.IRetryExecuter;
using RetryExecuterBase = mireza.Common.RetryExecuterBase;
using RetryExecuterManualConfiguration = mireza.Common.RetryExecuterManualConfiguration;

namespace PoweredBy.MigrationStats.Processor
{
    public class PortalStatisticsDispatcher : IPortalStatisticsDispatcher
    {
        private readonly IStatisticsAggregatorRepository _statisticsAggregatorRepository;
        private readonly IDomainStatisticsRepository _domainStatisticsRepository;
        private readonly IProjectRepository _projectRepository;

        private static readonly Logger _logger = LogManager.GetLogger("PortalStatisticsDispatcher");
        /// <summary>
        /// The lockers are static, so they are shared by every instance: two dispatchers configured
        /// for different domains still cannot run the same flow at the same time.
        /// </summary>
        private static readonly object _timeStatsLocker = new object();
        private static readonly object _userStatsLocker = new object();
        private static readonly object _domainStatsLocker = new object();
        
        public string DomainName { get; set; }
        public string LicenseKey { get; set; }
        public string CustomerId { get; set; }

        /// <summary>
        /// The delay comes before each send in ScheduleAction, so the first scheduled send happens
        /// one minute after scheduling starts.
        /// </summary>
        private const int PortalStatisticIntervalSeconds = 60;
        /// <summary>
        /// Only the user flow uses this executer, and all parallel chunk sends in that flow share
        /// the one instance.
        /// </summary>
        private readonly IRetryExecuter _retryExecuter = new RetryExecuterBase(new RetryExecuterManualConfiguration(5, 1000, 10000));

        /// <summary>
        /// With this constructor the repository fields stay null, so each flow fails inside its try
        /// block and only logs an error.
        /// </summary>
        public PortalStatisticsDispatcher(){}
        public PortalStatisticsDispatcher(IStatisticsAggregatorRepository statisticsAggregatorRepository,
                                          IDomainStatisticsRepository domainStatisticsRepository,
                                          IProjectRepository projectRepository)
        {
            _statisticsAggregatorRepository = statisticsAggregatorRepository ??
                                              throw new ArgumentNullException(nameof(statisticsAggregatorRepository));
            _domainStatisticsRepository = domainStatisticsRepository ??
                                          throw new ArgumentNullException(nameof(domainStatisticsRepository));
            _projectRepository = projectRepository ??
                                 throw new ArgumentNullException(nameof(projectRepository));
        }
        
        /// <summary>
        /// Stores the values without checking them; the checks happen in Validate on every Send.
        /// </summary>
        public void Configure(string domainName, string licenseKey, string customerId)
        {
            DomainName = domainName;
            LicenseKey = licenseKey;
            CustomerId = customerId;
        }

        public void SendTimeAggregateStatistics()
        {
            // TryEnter without a timeout returns false at once when another thread holds the lock.
            // The return sits before the try, so the finally block never calls Exit on a lock this
            // thread does not own.
            if (!Monitor.TryEnter(_timeStatsLocker))
            {
                return;
            }
            
            try
            {
                var statistics = _statisticsAggregatorRepository.GetTimeAggregateStatisticsForPortal(DomainName);
                // Returning here still passes through finally, which releases the lock.
                if (!statistics.HasAny())
                {
                    // Nothing to send just wait for received items to process.
                    return;
                }

                // Domain name and license key are stamped onto the fetched object just before it
                // is serialized.
                statistics.DomainName = DomainName;
                statistics.LicenseKey = LicenseKey;
                _logger.Trace("Sending time aggregated migration statistics to portal.");
                var isSent = Send(statistics, PortalUrls.TIME_AGGREGATE_STATISTICS_URL);
                if (isSent)
                {
                    // The stored last-send date is the newest item DateTime, written only after an
                    // OK response. For example, items dated 10:00, 10:05 and 10:02 record 10:05. A
                    // failed send leaves the stored date unchanged.
                    if (statistics.StaticItems.Any())
                    {
                        var lastSentDate = statistics.StaticItems.OrderByDescending(x => x.DateTime).First().DateTime;
                        _statisticsAggregatorRepository.UpdateTimeAggregateStatisticsLastSendDate(DomainName, lastSentDate);
                    }

                    _logger.Trace("Time aggregated migration statistics sent.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error while sending time aggregated migration statistics to portal.");
            }
            finally
            {
                Monitor.Exit(_timeStatsLocker);
            }
        }

        public void SendUserAggregateStatistics()
        {
            if (!Monitor.TryEnter(_userStatsLocker))
            {
                return;
            }
                        
            try
            {
                var portalStats = _statisticsAggregatorRepository.GetUserAggregateStatisticsForPortal(DomainName);
                if (!portalStats.Items.Any())
                {
                    // Nothing to send just wait for received items to process.
                    return;
                }
                
                portalStats.DomainName = DomainName;
                portalStats.LicenseKey = LicenseKey;
               
                // Grouping by UserId keeps all of a user's items in the same chunk.
                var grouped = portalStats.Items.GroupBy(x => x.UserId);
                var portalStatsChunks = new List<UserAggregateStatisticsForPortal>();
                // Chunks are counted in user groups, not items. For example, 250 distinct users
                // give chunks of 100, 100 and 50 users, each holding all of those users' items.
                var chunkSize = 100;
                while (grouped.Any())
                {
                    // Each chunk is a new object that gets its own domain name and license key,
                    // since the chunks, not portalStats, are what gets sent.
                    portalStatsChunks.Add(new UserAggregateStatisticsForPortal
                    {
                        DomainName = DomainName,
                        LicenseKey = LicenseKey,
                        Items = grouped.Take(chunkSize).SelectMany(x => x).ToList()
                    });
                    grouped = grouped.Skip(chunkSize);
                }

                _logger.Trace("Sending user aggregated migration statistics to portal");
                // At most 10 chunks are sent at once. Exceptions thrown from chunk bodies reach
                // the caller wrapped in an AggregateException.
                Parallel.ForEach(portalStatsChunks, new ParallelOptions { MaxDegreeOfParallelism = 10 }, chunk =>
                {
                    // The first and last ids are read before the loop below replaces them, so the
                    // log lines show the raw user ids.
                    var firstId = chunk.Items.First().UserId;
                    var lastId = chunk.Items.Last().UserId;
                    _logger.Trace("Sending users from '" + firstId + "' to '" + lastId + "'");
                    
                    // Hash data and send.
                    var userIds = chunk.Items.Select(x => x.UserId).ToList();
                    var isSent = false;
                    foreach (var item in chunk.Items)
                    {
                        item.UserId = StringUtil.MD5(item.UserId);    
                    }

                    _retryExecuter.Execute(() =>
                    {
                        // The timestamp is taken per attempt, so the recorded send date is the
                        // start time of the attempt that succeeded.
                        var time = DateTime.Now; 
                        isSent = Send(chunk, PortalUrls.USER_AGGREGATE_STATISTICS_URL);
                        if (isSent)
                        {
                            _statisticsAggregatorRepository.UpdateUserAggregateStatisticsLastSendDate(DomainName,
                                userIds.ToList(), time);
                            _logger.Trace("Statistics sent for users from '" + firstId + "' to '" + lastId + "'");
                        }
                        else
                        {
                            isSent = false;
                        }
                    }, "SendUserAggregateStatistics");
                    
                    // If no attempt reported success, these users get null as their last send date
                    // instead of a timestamp.
                    if(!isSent)
                    {
                        _logger.Trace("Failed to send for users from '" + firstId + "' to '" + lastId + "'");
                        _statisticsAggregatorRepository.UpdateUserAggregateStatisticsLastSendDate(DomainName,
                            userIds.ToList(), null);
                    }
                });
            }
            catch (AggregateException aggregateException)
            {
                // Parallel.ForEach surfaces failures from chunk bodies as an AggregateException,
                // which this handler logs separately from other exceptions.
                _logger.Error(aggregateException, "Error while sending user aggregated migration statistics to portal: {0}", aggregateException.GetMessage());
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error while sending user aggregated migration statistics to portal.");
            }
            finally
            {
                Monitor.Exit(_userStatsLocker);
            }
        }

        public void SendDomainAggregateStatistics()
        {
            if (!Monitor.TryEnter(_domainStatsLocker))
            {
                return;
            }

            try
            {
                // A null result means the repository had no project details for the domain, so
                // nothing is sent.
                var statistics = GetDomainStatisticsForPortal();
                if (statistics == null)
                {   
                    return;
                }

                _logger.Trace("Sending domain aggregated migration statistics to portal");
                // No state is updated after a domain send, so the next run sends freshly computed
                // totals whatever the result.
                var isSent = Send(statistics, PortalUrls.DOMAIN_AGGREGATE_STATISTICS_URL);
                if (isSent)
                {
                    _logger.Trace("Domain aggregated migration statistics sent.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error while sending domain aggregated migration statistics to portal.");
            }
            finally
            {
                Monitor.Exit(_domainStatsLocker);
            }
        }

        /// <summary>
        /// The returned task completes only after the loop in ScheduleAction sees cancellation.
        /// </summary>
        public async Task ScheduleSendTimeAggregateStatistics(CancellationTokenSource cancellationTokenSource)
        {
            await ScheduleAction(cancellationTokenSource, PortalStatisticIntervalSeconds, () => { SendTimeAggregateStatistics(); });
        }

        public async Task ScheduleSendUserAggregateStatistics(CancellationTokenSource cancellationTokenSource)
        {
            await ScheduleAction(cancellationTokenSource, PortalStatisticIntervalSeconds, () => { SendUserAggregateStatistics(); });
        }

        public async Task ScheduleSendDomainAggregateStatistics(CancellationTokenSource cancellationTokenSource)
        {
            await ScheduleAction(cancellationTokenSource, PortalStatisticIntervalSeconds, () => { SendDomainAggregateStatistics(); });
        }

        private void Validate()
        {
            // Each check throws ArgumentException for a null or empty value. Send calls this
            // outside its own try block, so the exception reaches the calling flow instead of
            // becoming a false result.
            if (string.IsNullOrEmpty(DomainName))
            {
                throw new ArgumentException("PortalStatistics dispatcher requires: DomainName. Call 'Configure' method first.");
            }

            if (string.IsNullOrEmpty(LicenseKey))
            {
                throw new ArgumentException("PortalStatistics dispatcher requires: LicenseKey. Call 'Configure' method first.");
            }

            if (string.IsNullOrEmpty(CustomerId))
            {
                throw new ArgumentException("PortalStatistics dispatcher requires: CustomerId. Call 'Configure' method first.");
            }
        }

        /// <summary>
        /// Cancellation is checked only before each delay, and the delay itself is not given the
        /// token. After Cancel, the loop may still wait up to the full interval and run one more
        /// send before it exits. The token passed to Task.Run only stops the loop from starting if
        /// it is already cancelled, in which case awaiting the task throws TaskCanceledException.
        /// </summary>
        private async Task ScheduleAction(CancellationTokenSource cancellationTokenSource, int delayIntervalInSeconds, Action send)
        {
            await Task.Run(async () =>
            {
                while (!cancellationTokenSource.IsCancellationRequested)
                {
                    // The interval in seconds is turned into milliseconds: 60 becomes a 60000 ms
                    // delay.
                    await Task.Delay(delayIntervalInSeconds * 1000);
                    send.Invoke();
                }
            }, cancellationTokenSource.Token);
        }

        private bool Send<T>(T data, string url, bool gzipData = false)
        {
            Validate();

            try
            {
                // Property names are camel-cased and null properties are left out of the JSON
                // body.
                var requestStr = JsonConvert.SerializeObject(data, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                });

                var bytes = Encoding.UTF8.GetBytes(requestStr);
                _logger.Debug("Sending time aggregated migration statistics to portal.");

                byte[] payload;
                // The compressed branch runs only when gzipData is true; otherwise the UTF-8 JSON
                // bytes are posted as they are.
                if (gzipData)
                {
                    using (var stream = new MemoryStream())
                    {
                        // leaveOpen is true so the memory stream survives disposal of the gzip
                        // stream. Disposing the gzip stream writes out the rest of the compressed
                        // data, which is why the bytes are read only after the inner using block
                        // ends.
                        using (var gzipTo = new GZipStream(stream, CompressionMode.Compress, true))
                        {
                            gzipTo.Write(bytes, 0, bytes.Length);
                        }

                        // The stream is rewound to position 0 so the read copies the whole
                        // compressed buffer from the start.
                        stream.Position = 0;
                        payload = new byte[stream.Length];
                        stream.Read(payload, 0, payload.Length);
                    }
                }
                else
                {
                    payload = bytes;
                }

                var client = new RestClient(url);
                var request = new RestRequest { Method = Method.POST };
                if (gzipData)
                {
                    request.AddHeader("Accept-Encoding", "gzip");
                    request.AddHeader("Content-Encoding", "gzip");
                    request.AddHeader("Content-Type", "application/octet-stream");
                    request.AddParameter("application/gzip; charset=utf-8", payload, ParameterType.RequestBody);
                }
                else
                {
                    request.AddHeader("Content-Type", "application/json");
                    request.AddParameter("application/json; charset=utf-8", payload, ParameterType.RequestBody);
                }

                var response = client.Execute(request);
                _logger.Debug("Received response with status code: {0}", response.StatusCode.ToString("g"));
                // Only 200 OK counts as sent; any other status, including other 2xx codes, returns
                // false.
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error while sending statistics to portal.");
                return false;
            }
        }

        private DomainStatisticsForPortal GetDomainStatisticsForPortal()
        {
            var domainStats = _domainStatisticsRepository.GetProjectDetails(DomainName);
            if (domainStats == null)
            {
                return null;
            }

            var result = new DomainStatisticsForPortal
            {
                DomainName = DomainName,
                LicenseKey = LicenseKey
            };
            
            // Guid.Parse throws FormatException for a customer id that is not a GUID;
            // SendDomainAggregateStatistics catches and logs it.
            var customerGuid = Guid.Parse(CustomerId);
            var projects = _projectRepository.GetProjectsByCustomerId(customerGuid);
            if (projects != null)
            {
                // The project is matched by domain name ignoring case, and the first match wins.
                // If there is no match or no project list, FullDomainStats keeps its default
                // value.
                var projectEntry = projects.FirstOrDefault(x => string.Equals(x.Domain, DomainName, StringComparison.InvariantCultureIgnoreCase));
                if (projectEntry != null)
                {
                    result.FullDomainStats = projectEntry.HasFullDomainStats;
                }
            }
            
            // Totals are summed over every entry, including entries whose item type MapTypes does
            // not copy. For example, entries with counts 3 and 2 give a TotalCount of 5.
            result.TotalSize = domainStats.Statistics.Sum(x => x.Size);
            result.TotalCount = domainStats.Statistics.Sum(x => x.Count);
            MapTypes(result, domainStats.Statistics);
            return result;
        }

        /// <summary>
        /// Copies count and size for item type codes 0 through 8 into their matching fields, using
        /// only the first entry for each code. Later duplicates of a code, and codes outside 0 to
        /// 8, still count toward the totals but set no per-type field. For example, two type-0
        /// entries with counts 3 and 2 give CountMail 3 but add 5 to TotalCount.
        /// </summary>
        private void MapTypes(
            DomainStatisticsForPortal result,
            List<DataAccess.Models.DomainStatistics.ProjectStatisticsByItemTypeEntry> stats)
        {
            var mailStats = stats.FirstOrDefault(x => x.ItemType == 0);
            if (mailStats != null)
            {
                result.CountMail = mailStats.Count;
                result.SizeMail = mailStats.Size;
            }

            var appointmentsStats = stats.FirstOrDefault(x => x.ItemType == 1);
            if (appointmentsStats != null)
            {
                result.CountAppointments = appointmentsStats.Count;
                result.SizeAppointments = appointmentsStats.Size;
            }

            var contactStats = stats.FirstOrDefault(x => x.ItemType == 2);
            if (contactStats != null)
            {
                result.CountContacts = contactStats.Count;
                result.SizeContacts = contactStats.Size;
            }

            var groupStats = stats.FirstOrDefault(x => x.ItemType == 3);
            if (groupStats != null)
            {
                result.CountGroups = groupStats.Count;
                result.SizeGroups = groupStats.Size;
            }

            var otherStats = stats.FirstOrDefault(x => x.ItemType == 4);
            if (otherStats != null)
            {
                result.CountOther = otherStats.Count;
                result.SizeOther = otherStats.Size;
            }

            var foldersStats = stats.FirstOrDefault(x => x.ItemType == 5);
            if (foldersStats != null)
            {
                result.CountFolders = foldersStats.Count;
                result.SizeFolders = foldersStats.Size;
            }

            var taskStats = stats.FirstOrDefault(x => x.ItemType == 6);
            if (taskStats != null)
            {
                result.CountTasks = taskStats.Count;
                result.SizeTasks = taskStats.Size;
            }

            var documentsStats = stats.FirstOrDefault(x => x.ItemType == 7);
            if (documentsStats != null)
            {
                result.CountDocuments = documentsStats.Count;
                result.SizeDocuments = documentsStats.Size;
            }

            var notesStats = stats.FirstOrDefault(x => x.ItemType == 8);
            if (notesStats != null)
            {
                result.CountNotes = notesStats.Count;
                result.SizeNotes = notesStats.Size;
            }
        }
    }
}

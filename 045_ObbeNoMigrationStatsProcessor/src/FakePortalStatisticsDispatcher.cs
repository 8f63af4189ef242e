/*
 * Implements the portal statistics dispatcher interface with members that do nothing. The send
 * methods and Configure have empty bodies. Each schedule method ignores the cancellation source
 * and returns a task from the task factory that finishes at once.
 */
using System.Threading;
using System.Threading.Tasks;
using NLog;
using PoweredBy.MigrationStats.Processor.Interfaces;

namespace PoweredBy.MigrationStats.Processor
{
    public class FakePortalStatisticsDispatcher : IPortalStatisticsDispatcher
    {
        private static readonly Logger _logger = LogManager.GetLogger("FakePortalStatisticsDispatcher");

        public void SendTimeAggregateStatistics()
        {
        }

        public Task ScheduleSendTimeAggregateStatistics(CancellationTokenSource cancellationTokenSource)
        {
            // The task completes right after starting, so a caller awaiting it is never held up.
            // The real dispatcher's loop, by contrast, runs until cancellation.
            return Task.Factory.StartNew(() => { return;  });
        }

        public void SendUserAggregateStatistics()
        {
        }

        public Task ScheduleSendUserAggregateStatistics(CancellationTokenSource cancellationTokenSource)
        {
            return Task.Factory.StartNew(() => { return; });
        }

        public void SendDomainAggregateStatistics()
        {
        }

        public Task ScheduleSendDomainAggregateStatistics(CancellationTokenSource cancellationTokenSource)
        {
            return Task.Factory.StartNew(() => { return; });
        }

        public void Configure(string domainName, string licenseKey, string customerId)
        {
        }
    }
}

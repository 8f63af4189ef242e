/*
 * Sends time, user and domain aggregate statistics, either once on demand or through a scheduled
 * Task that takes a CancellationTokenSource used to stop it. Configure supplies the domain,
 * license key and customer id the sends use.
 */
using System.Threading;
using System.Threading.Tasks;

namespace PoweredBy.MigrationStats.Processor.Interfaces
{
    public interface IPortalStatisticsDispatcher
    {
        void SendTimeAggregateStatistics();
        void SendUserAggregateStatistics();
        void SendDomainAggregateStatistics();
        Task ScheduleSendTimeAggregateStatistics(CancellationTokenSource cancellationTokenSource);
        Task ScheduleSendUserAggregateStatistics(CancellationTokenSource cancellationTokenSource);
        Task ScheduleSendDomainAggregateStatistics(CancellationTokenSource cancellationTokenSource);
        void Configure(string domainName, string licenseKey, string customerId);
    }
}

/*
 * Contract for sending time, user and domain aggregate statistics either at once or as scheduled
 * tasks, each schedule taking a cancellation source; Configure supplies the domain name, license
 * key and customer id.
 */
namespace PoweredBy.MigrationStats.Interfaces;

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

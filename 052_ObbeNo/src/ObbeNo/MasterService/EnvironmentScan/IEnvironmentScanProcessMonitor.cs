/*
 * Starts an environment scan from a request, configuration, configuration path and a tuple of
 * failed source and destination users, and can stop it. Progress comes out through three events:
 * an item's scan completing, fetching of scan items starting, and that fetch completing.
 * FileReport and MailReport expose the file and mail report data.
 */
using System;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;

namespace PoweredBy.MasterService.EnvironmentScan
{
    public interface IEnvironmentScanProcessMonitor
    {
        event EventHandler<ItemScanCompletedEventArgs> ItemScanCompletedEvent;
        event EventHandler<EventArgs> OnFetchScanItemsStartedEvent;
        event EventHandler<OnFetchScanItemsCompletedEventArgs> OnFetchScanItemsCompletedEvent;
        Task Start(EnvironmentScanRequest request, Configuration configuration, string configurationPath, (System.Collections.Generic.List<string> failedSources, System.Collections.Generic.List<string> failedDests) failedUsers);
        void Stop();
        FileReportDataBase FileReport { get; }
        EmailStats MailReport { get; }
    }
}

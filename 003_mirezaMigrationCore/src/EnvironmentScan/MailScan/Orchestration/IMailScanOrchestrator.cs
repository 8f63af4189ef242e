/*
 * RunScan scans with the given options, optionally with cancellation, and returns MailScanResults,
 * which are also exposed through Report. The reserved folder names and the parallelism limit can
 * be set, and ItemScanCompleted reports finished items.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration
{
    public interface IMailScanOrchestrator
    {
        MailScanResults Report { get; }
        HashSet<string> ReservedFolderNames { get; set; }
        int MaxDegreeOfParallelism { get; set; }

        MailScanResults RunScan(BaseScanEnvironmentOptions options);
        MailScanResults RunScan(BaseScanEnvironmentOptions options, CancellationToken cancellationToken);

        event EventHandler<ItemScanCompletedEventArgs> ItemScanCompleted;
    }
}

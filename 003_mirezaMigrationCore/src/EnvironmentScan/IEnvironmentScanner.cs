/*
 * Contract for a scanner. Process runs a scan from the given options, optionally with a
 * cancellation token, and GetScanEnvironmentFileReport returns the file report.
 * ItemScanCompletedEvent signals finished item scans, and implementations are disposable.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace mireza.Migration.Core.EnvironmentScan
{
    public interface IEnvironmentScanner : IDisposable
    {
        Task Process(BaseScanEnvironmentOptions options);
        Task Process(BaseScanEnvironmentOptions options, CancellationToken cancellationToken);
        FileReportDataBase GetScanEnvironmentFileReport();

        event EventHandler<ItemScanCompletedEventArgs> ItemScanCompletedEvent;
    }
}

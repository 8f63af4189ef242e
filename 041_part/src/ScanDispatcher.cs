using MelveVia.Grpc.Common.Models;
using Autofac;
using mireza.Common.DI;
using mireza.Migration.Box;
using mireza.Migration.Box.Interface;
using mireza.Migration.Core;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using mireza.Migration.Core.EnvironmentScan.Report;
using mireza.Migration.Core.Interfaces;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;
using mireza.Migration.Dropbox;
using mireza.Migration.Dropbox.EnvironmentScan;
using mireza.Migration.Dropbox.Interfaces;
using mireza.Migration.FileSystem;
using mireza.Migration.Google;
using mireza.Migration.SharePoint;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.EnvironmentScan;
using MelveVia.Grpc.Common.Models.Enums;

using Microsoft.Extensions.DependencyInjection;

using NLog;

using System;
using System.Diagnostics;
using System.Threading.Tasks;

using Configuration = mireza.Migration.Core.Configuration;
using ItemToScan = MelveVia.Grpc.Common.Models.ItemToScan;

/// <summary>
/// The main orchestrator for the environment scan
/// </summary>
public sealed class ScanDispatcher
{
    /// <summary>
    /// The application logger
    /// </summary>
    private static Logger logger = LogManager.GetLogger("ENV-SCAN-PROCESS-CONTROLLER");

    /// <summary>
    /// The mail scan orchestration towards remote worker
    /// </summary>
    private readonly IMailScanOrchestratorFactory mailScanOrchestratorFactory;

    /// <summary>
    /// The report writer factory for the environment scan
    /// </summary>
    private readonly IHtmlFileReportWriterFactory reportWriterFactory;
    private readonly IDbAccessCreator dbAccessCreator;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScanDispatcher"/> class.
    /// </summary>
    /// <param name="container">The container.</param>
    /// <param name="serviceProvider">The service provider.</param>
    /// <exception cref="System.ArgumentNullException">serviceProvider</exception>
    public ScanDispatcher(IContainer container, IServiceProvider serviceProvider)
    {
        // Only serviceProvider is checked; container is passed to DIProvider.Init as given.
        if (serviceProvider == null)
        {
            throw new ArgumentNullException(nameof(serviceProvider));
        }

        // The container and provider are registered before the factories are resolved, for code
        // that reads them through DIProvider.
        DIProvider.Init(container, serviceProvider);

        // GetService returns null for an unregistered service, which would surface only later as a
        // NullReferenceException when a scan starts.
        this.reportWriterFactory = serviceProvider.GetService<IHtmlFileReportWriterFactory>();
        this.mailScanOrchestratorFactory = serviceProvider.GetService<IMailScanOrchestratorFactory>();
        this.dbAccessCreator = serviceProvider.GetService<IDbAccessCreator>();
    }

    /// <summary>
    /// Process the scanner arguments.
    /// </summary>
    /// <param name="scannerArguments">The scanner arguments.</param>
    public async Task RunScanAsync(ScannerProcessArguments scannerArguments, Configuration configuration)
    {
        // This times the whole dispatch, including both scans when they run concurrently, so it is
        // about the longer of the two rather than their sum.
        Stopwatch watch = new Stopwatch();
        watch.Start();

        // The retry path chooses scans from the ItemToScan flags and ignores ScanSourceOption; a
        // fresh run goes by ScanSourceOption alone.
        if (scannerArguments.Options.RetryFailedUsers)
        {
            if (this.IsOnlyEmailScan(scannerArguments.Options.ItemToScan))
            {
                await this.RunMailScanAsync(scannerArguments.Options, configuration).ConfigureAwait(false);
            }
            else if (this.IsOnlyFileScan(scannerArguments.Options.ItemToScan))
            {
                await this.RunFileScanAsync(scannerArguments.Options, configuration).ConfigureAwait(false);
            }
            else
            {
                // When retrying failed users with both or neither flag set, mail and file scans
                // run concurrently; the whole run finishes only when both complete, and a fault in
                // either surfaces here.
                await Task.WhenAll(
                    this.RunMailScanAsync(scannerArguments.Options, configuration),
                    this.RunFileScanAsync(scannerArguments.Options, configuration)).ConfigureAwait(false);
            }
        }
        else
        {
            switch (scannerArguments.Options.ScanSourceOption)
            {
                case ScanSourceOption.Email:
                    await this.RunMailScanAsync(scannerArguments.Options, configuration).ConfigureAwait(false);
                    break;
                case ScanSourceOption.File:
                    await this.RunFileScanAsync(scannerArguments.Options, configuration).ConfigureAwait(false);
                    break;
                // Any source other than Email or File runs both scans concurrently.
                default:
                    await Task.WhenAll(
                        this.RunMailScanAsync(scannerArguments.Options, configuration),
                        this.RunFileScanAsync(scannerArguments.Options, configuration)).ConfigureAwait(false);
                    break;
            }
        }

        watch.Stop();
        logger.Info("Processing Done in {0} seconds", watch.Elapsed.TotalSeconds);
    }

    /// <summary>
    /// Runs the mail scan asynchronous.
    /// </summary>
    /// <param name="options">The options.</param>
    /// <param name="configuration">The configuration.</param>
    private async Task RunMailScanAsync(EnvironmentScanProcessOptions options, Configuration configuration)
    {
        var orchestrator = mailScanOrchestratorFactory.GetOrchestrator(configuration);

        // A null orchestrator skips the mail scan without logging, so a combined run then does
        // only the file scan.
        if (orchestrator == null)
        {
            return;
        }

        Stopwatch watch = new Stopwatch();
        watch.Start();

        // Orchestrator.Run is pushed onto the thread pool so a blocking call cannot hold the
        // caller's thread while the file scan runs alongside it.
        await Task.Run(() => orchestrator.RunScan(options)).ConfigureAwait(false);

        watch.Stop();
        logger.Trace($"Processing Mail Scan Done in {watch.Elapsed.TotalSeconds} seconds");
    }

    /// <summary>
    /// Runs the file scan asynchronous.
    /// </summary>
    /// <param name="options">The options.</param>
    /// <param name="configuration">The configuration.</param>
    private async Task RunFileScanAsync(EnvironmentScanProcessOptions options, Configuration configuration)
    {
        // A file scan: the HTML file report then shows the permission columns (HtmlFileReportWriter
        // reads MigrationType).
        configuration.MigrationType = mireza.Migration.Core.Enums.MigrationType.FileScan;

        // The service starts one process per item and hands it on as ItemToScan; the file
        // scanners go through ItemsToScan.
        if (!options.ItemsToScan.Any() && options.ItemToScan != null) options.ItemsToScan.Add(options.ItemToScan);

        // The report writer is created even when no scanner matches the report type below; nothing
        // is written then.
        var reportWriter = reportWriterFactory.CreateHtmlFileReportWriter(
            configuration,
            options.OutputFolderPath);

        IEnvironmentScanner environmentScanner = null;

        switch (options.ReportType)
        {
            case EnvironmentScanReportType.Google:
                environmentScanner = new GoogleDriveEnvironmentScanner(
                                            configuration,
                                            reportWriter,
                                            this.dbAccessCreator);
                break;

            case EnvironmentScanReportType.FileSystem:
                environmentScanner = new FileSystemEnvironmentScanner(
                    configuration,
                    reportWriter,
                    this.dbAccessCreator);
                break;

            case EnvironmentScanReportType.Dropbox:
                environmentScanner = new DropboxEnvironmentScanner(
                    configuration,
                    new DropboxServiceFactory(configuration),
                    reportWriter,
                    this.dbAccessCreator,
                    new DropboxTokensWrapper(configuration));
                break;

            // OneDrive and SharePoint share one scanner; the source is told apart only through the
            // options and configuration passed in.
            case EnvironmentScanReportType.Onedrive:
            case EnvironmentScanReportType.SharePoint:
                environmentScanner = new SharePointEnvironmentScanner(
                    configuration,
                    new SharePointServiceFactory(new ConfigurationResolver(
                        configuration, true, true)),
                    reportWriter,
                    this.dbAccessCreator);
                break;

            case EnvironmentScanReportType.Box:
                environmentScanner = new BoxEnvironmentScanner(
                    configuration,
                    new BoxServiceReaderFactory(),
                    reportWriter,
                    this.dbAccessCreator);
                break;

            // An unknown report type is logged and not thrown, so RunScanAsync still completes and
            // logs its total time.
            default:
                logger.Error("No matching environment scanner found for ReportType {0}", options.ReportType);
                break;
        }

        if (environmentScanner != null)
        {
            // CleanUp runs only after Process completes without throwing; if Process throws,
            // CleanUp is skipped.
            await environmentScanner.Process(options).ConfigureAwait(false);
            environmentScanner.CleanUp();
        }
    }

    /// <summary>
    /// Determines whether [is only email scan] [the specified item to scan].
    /// </summary>
    /// <param name="itemToScan">The item to scan.</param>
    /// <returns>
    ///   <c>true</c> if [is only email scan] [the specified item to scan]; otherwise, <c>false</c>.
    /// </returns>
    private bool IsOnlyEmailScan(ItemToScan itemToScan)
    {
        // Both flags set or both clear gives false here and in IsOnlyFileScan, which sends the
        // retry path to the combined branch.
        if (itemToScan.ScanEmails && !itemToScan.ScanFiles)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Determines whether [is only file scan] [the specified item to scan].
    /// </summary>
    /// <param name="itemToScan">The item to scan.</param>
    /// <returns>
    ///   <c>true</c> if [is only file scan] [the specified item to scan]; otherwise, <c>false</c>.
    /// </returns>
    private bool IsOnlyFileScan(ItemToScan itemToScan)
    {
        if (itemToScan.ScanFiles && !itemToScan.ScanEmails)
        {
            return true;
        }

        return false;
    }
}

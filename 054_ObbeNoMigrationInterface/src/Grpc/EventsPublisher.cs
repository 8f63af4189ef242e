/*
 * Forwards this service's events to two gRPC clients. Most events go to a web service client that
 * is built once, either passed through as they are or copied field by field into an info object.
 * Error, heartbeat, stop and item-state events go to a primary migration service client instead,
 * and that client can be replaced. A deadline error raised by the client's executer sets a flag,
 * and the next call that asks for the client rebuilds it under a lock before using it. Most public
 * methods check their argument, log a trace line and await a single call.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using NLog;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using mireza.Common;

namespace PoweredBy.MigrationInterface.Grpc;

public class EventsPublisher : IEventsPublisher
{
    /// <summary>
    /// Kept after construction because the primary client may have to be rebuilt later.
    /// </summary>
    private readonly IGrpcClientsFactory _grpcClientsFactory;
    /// <summary>
    /// Not readonly because BuildPrimaryMigrationServiceClient swaps it. Public methods reach it
    /// only through that method, so a pending rebuild runs first.
    /// </summary>
    private IPrimaryMigrationServiceClient _primaryMigrationServiceClient;
    private readonly IWebServiceClient _webServiceClient;
    /// <summary>
    /// Set to true by OnDeadlineErrorOverEvent. It is read and reset to false inside the lock in
    /// BuildPrimaryMigrationServiceClient.
    /// </summary>
    private bool _recreateClient;
    private readonly object _lock = new object();

    public EventsPublisher(IGrpcClientsFactory grpcClientsFactory)
    {
        _grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
        // The first client is built with false, while rebuilds pass true. Subscribing here means
        // the first deadline error from this client marks it for rebuild.
        _primaryMigrationServiceClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient(false);
        _primaryMigrationServiceClient.GrpcServiceExecuter.OnDeadlineErrorOverEvent +=OnDeadlineErrorOverEvent;
        _webServiceClient = grpcClientsFactory.BuildWebServiceClient();
    }

    private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("PublishEventToPrimaryService");

    public async Task PublishArchivedProjectDeleted(ArchivedProjectDeletedEvent archivedProjectDeletedEvent)
    {
        ThrowIf.Argument.IsNull(archivedProjectDeletedEvent, nameof(archivedProjectDeletedEvent));
        Logger.Trace("Executing {MethodName}", nameof(PublishArchivedProjectDeleted));
        await _webServiceClient.PublishArchivedProjectDeleted(new ArchivedProjectDeletedInfo()
        {
            ProjectId = archivedProjectDeletedEvent.ProjectId
        });
    }

    public async Task PublishPollingMigrationReadinessScan(PublishPollingMigrationReadinessScanRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));
        Logger.Trace("Executing {MethodName}", nameof(PublishPollingMigrationReadinessScan));
        await _webServiceClient.PublishPollingMigrationReadinessScan(request);
    }

    public async Task PublishCompleteMigrationReadinessScan(PublishCompleteMigrationReadinessScanRequest  request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));
        Logger.Trace("Executing {MethodName}", nameof(PublishCompleteMigrationReadinessScan));
        await _webServiceClient.PublishMigrationReadinessCompleted(request);
    }

    public async Task PublishEnvironmentScanStateChanged(EnvironmentScanStateChangedEvent messageEvent)
    {
        ThrowIf.Argument.IsNull(messageEvent, nameof(messageEvent));
        Logger.Trace("Executing {MethodName}", nameof(PublishEnvironmentScanStateChanged));
        await _webServiceClient.PublishEnvironmentScanStateChanged(new EnvironmentScanStateChangedInfo()
        {
            State = messageEvent.State,
            ConfigurationId = messageEvent.ConfigurationId,
            ProjectId = messageEvent.ProjectId,
            SourceConnectionId = messageEvent.SourceConnectionId,
            DomainScanEnvironment = messageEvent.DomainScanEnvironment
        });
    }

    public async Task PublishErrorMessage(ErrorMessageEvent messageEvent)
    {
        ThrowIf.Argument.IsNull(messageEvent, nameof(messageEvent));
        Logger.Trace("Executing {MethodName}", nameof(PublishErrorMessage));
        // Errors go to the primary client rather than the web service client.
        await BuildPrimaryMigrationServiceClient()
            .OnSecondaryMigrationServiceError(messageEvent);
    }

    public async Task PublishExportRedisMigrationHistoryCompleted(ExportMigrationHistoryFromRedisToSqliteState state)
    {
        // Unlike most methods here, there is no argument check; the state is wrapped as given.
        Logger.Trace("Executing {MethodName}", nameof(PublishExportRedisMigrationHistoryCompleted));
        await _webServiceClient.PublishExportRedisMigrationHistoryCompleted(new ExportRedisMigrationHistoryCompletedInfo() { State = state });
    }

    public async Task PublishGenerateReportCompleted(GenerateReportCompletedEvent messageEvent)
    {
        ThrowIf.Argument.IsNull(messageEvent, nameof(messageEvent));
        Logger.Trace("Executing {MethodName}", nameof(PublishGenerateReportCompleted));
        var request = new GenerateReportCompletedInfo
        {
            ConfigurationId = messageEvent.ConfigurationId,
            GeneratedOn = messageEvent.GeneratedOn,
            GenerateReportState = messageEvent.State,
            MigrationItemId = messageEvent.MigrationItemId,
            IsFailureItemsReport = messageEvent.IsFailureItemsReport
        };
        await _webServiceClient.PublishGenerateReportCompleted(request);
    }

    public async Task PublishNewNotification(NewNotificationEvent notification)
    {
        ThrowIf.Argument.IsNull(notification, nameof(notification));
        Logger.Trace("Executing {MethodName}", nameof(PublishNewNotification));
        var notificationInfo = new NewNotificationInfo
        {
            CustomerId = notification.CustomerId, 
            Level = notification.Level, 
            UserId = notification.UserId
        };
        await _webServiceClient.PublishNewNotification(notificationInfo);
    }

    public async Task PublishOverallStateChanged(string migrationId, MigrationProcessState state)
    {
        ThrowIf.Argument.IsEmpty(migrationId, nameof(migrationId));
        Logger.Trace("Executing {MethodName}", nameof(PublishOverallStateChanged));
        var overallMigrationStateInfo = new OverallMigrationStateInfo
        {
            MigrationId = migrationId,
            State = state,
        };
        await _webServiceClient.PublishOverallStateChanged(overallMigrationStateInfo);
    }

    public async Task PublishSecondaryServiceHeartbeat(HeartbeatEventArgs arguments)
    {
        ThrowIf.Argument.IsNull(arguments, nameof(arguments));
        Logger.Trace("Executing {MethodName}", nameof(PublishSecondaryServiceHeartbeat));
        // The primary knows a secondary by SlaveName (also the address it dispatches to), as the
        // older publisher set it: the sender's host name when the caller left it empty.
        arguments.SlaveName = string.IsNullOrEmpty(arguments.SlaveName) ? arguments.HostName ?? Environment.MachineName : arguments.SlaveName;
        // The arguments object itself is changed, so the caller sees the new SlaveName. For
        // example, SlaveName "" with HostName "node1" becomes "node1". If both are null, the
        // machine name is used. A non-empty SlaveName is kept.
        await this.BuildPrimaryMigrationServiceClient().PublishSecondaryMigrationServiceHeartbeat(arguments);
    }

    public async Task PublishSecondaryServiceMigrationStopped(string migrationId)
    {
        ThrowIf.Argument.IsEmpty(migrationId, nameof(migrationId));
        Logger.Trace("Executing {MethodName}", nameof(PublishSecondaryServiceMigrationStopped));
        // This host's machine name tells the primary which secondary stopped the migration.
        var machineName = System.Environment.MachineName;
        await this.BuildPrimaryMigrationServiceClient().PublishMigrationStopped(migrationId, machineName);
    }

    public async Task PublishSecondaryServiceStoppedEvent()
    {
        Logger.Trace("Executing {MethodName}", nameof(PublishSecondaryServiceStoppedEvent));
        var machineName = System.Environment.MachineName;
        // The stop is time-stamped in UTC at the moment of publishing, not at the moment the
        // service stopped.
        await BuildPrimaryMigrationServiceClient().PublishSecondaryMigrationStoppedEvent(machineName, DateTime.UtcNow);
    }

    public async Task PublishSecondaryServicesUpdated()
    {
        Logger.Trace("Executing {MethodName}", nameof(PublishSecondaryServicesUpdated));
        await _webServiceClient.PublishSecondaryMigrationServicesUpdated();
    }

    public async Task PublishStateChanged(string migrationId, string itemId, ResultStatus resultStatus = default, bool failedOnStart = false)
    {
        ThrowIf.Argument.IsEmpty(migrationId, nameof(migrationId));
        ThrowIf.Argument.IsEmpty(itemId, nameof(itemId));
        Logger.Trace("Executing {MethodName}", nameof(PublishStateChanged));
        var machineName = System.Environment.MachineName;
        // The machine name is sent with the migration and item ids, so the primary can tell which
        // secondary changed the item's state.
        await BuildPrimaryMigrationServiceClient()
            .PublishStateChanged(migrationId, machineName, itemId, resultStatus, failedOnStart);
    }

    public async Task PublishStopPowerShellFunction(StopPowerShellFunction request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));
        Logger.Trace("Executing {MethodName}", nameof(PublishStopPowerShellFunction));
        await _webServiceClient.PublishStopPowerShellFunction(request);
    }

    public async Task PublishLargeFileUploadCompleted(LargeFileUploadCompletedRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));
        Logger.Trace("Executing {MethodName}", nameof(PublishLargeFileUploadCompleted));
        await _webServiceClient.PublishLargeFileUploadCompleted(request);
    }

    public async Task PublishEnvScanReportUploadCompleted(EnvScanReportUploadCompletedRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));
        Logger.Trace("Executing {MethodName}", nameof(PublishEnvScanReportUploadCompleted));
        await _webServiceClient.PublishEnvScanReportUploadCompleted(request);
    }

    /// <summary>
    /// Only sets the flag. The rebuild is left to the next call that needs the client, so nothing
    /// is replaced while the executer is raising its event.
    /// </summary>
    private void OnDeadlineErrorOverEvent(object sender, EventArgs e)
    {
        _recreateClient = true;
        Logger.Info("Setting the GrpcClient to be recreated in next call due to deadline over error");
    }

    /// <summary>
    /// Returns the current primary client, rebuilding it first if a deadline error was flagged. The
    /// lock lets only one caller rebuild, while the others wait and then get the new client.
    /// Suppose the factory throws during a rebuild. The error is logged, the old client stays in
    /// place and is returned, and the flag is cleared. No further rebuild is tried until the next
    /// deadline error sets the flag again.
    /// </summary>
    private IPrimaryMigrationServiceClient BuildPrimaryMigrationServiceClient()
    {
        lock (_lock)
        {
            if (_recreateClient)
            {
                try
                {
                    Logger.Info("_recreateClient flag set, Recreating GRPC Client");
                    // The new client is built before anything is changed. If the factory throws,
                    // the old client is still stored and still subscribed.
                    var newClient = _grpcClientsFactory.BuildPrimaryMigrationServiceClient(true);
                    // Detaching from the old executer stops it from setting the flag later and
                    // forcing a needless rebuild of the new client. The handler is then attached
                    // to the new executer in the same way as in the constructor.
                    _primaryMigrationServiceClient.GrpcServiceExecuter.OnDeadlineErrorOverEvent -= OnDeadlineErrorOverEvent;
                    _primaryMigrationServiceClient = newClient;
                    _primaryMigrationServiceClient.GrpcServiceExecuter.OnDeadlineErrorOverEvent += OnDeadlineErrorOverEvent;
                    Logger.Info("Recreated GRPC client after flag set");
                }
                catch (Exception ex)
                {
                    // Failures are logged and not rethrown, so the publish call goes on with the
                    // old client.
                    Logger.Error(ex,"Error occurred while recreating the grpc client to SecondaryMigrationService");
                }
                finally
                {
                    // Cleared whether the rebuild worked or failed, so a failing factory is not
                    // retried on every call.
                    _recreateClient = false;
                }
            }
            // Returned inside the lock, so the caller gets the client as it stood after any
            // rebuild. A later rebuild does not affect a call already made with it.
            return _primaryMigrationServiceClient;
        }
    }
}

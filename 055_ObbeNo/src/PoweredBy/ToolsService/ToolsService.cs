/*
 * Runs tool operations for migration projects: cache, mapping and history cleanup, turning
 * centralised logging on or off, listing IMAP folders, background imports of migration items,
 * PowerShell script and function runs, and removing Google space mappings. Most public methods
 * hand the work to ProjectCleanup or the injected dependencies, and they turn exceptions into a
 * failed Status instead of throwing. Import jobs are tracked per configuration id in a concurrent
 * dictionary guarded by a reader-writer lock. RunImportMigrationItems adds an entry and starts a
 * task, the task's continuation marks the entry completed, CheckImportMigrationState reports
 * completed entries and removes them, and a timer drops entries older than five hours. Each
 * PowerShell run is wrapped in a new transaction scope, which is completed after the run returns.
 */
using MelveVia.Grpc.Common.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.CloudStorageLogs;
using MelveVia.Grpc.Common.Interfaces;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.Core.InternalObjects;
using mireza.Migration.Core.Utils;
using mireza.Migration.MigrationProcess.Powershell;
using mireza.Migration.PowerShell;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using NLog;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.Localization;
using PoweredBy.Domain.Models.Notification;
using PoweredBy.MigrationService.Common;
using PoweredBy.MigrationService.Common.Utils;
using Environment = System.Environment;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using NotificationLevel = MelveVia.Grpc.Common.Models.Enums.NotificationLevel;
using PoweredBy.MigrationService.Common.Dependencies;
using System.Collections.Concurrent;
using System.Threading;
using System.Transactions;
using PoweredBy.Common;
using PoweredBy.Common.Utils;
using NotificationType = PoweredBy.Common.Notification.NotificationType;

namespace PoweredBy.ToolsService;

public partial class ToolsService : IToolsService
{
    private static readonly Logger Logger = NLog.LogManager.GetLogger("TOOLS-SERVICE");

    private readonly IToolsDependencies _dependencies;
    /// <summary>
    /// This field keeps the timer referenced for the service's lifetime. Its callback is the only
    /// periodic cleanup of _importMigrationItems.
    /// </summary>
    private readonly Timer importMigrationItemsTimer;
    
    /// <summary>
    /// Thread safe dictionary to hol track of ImportMigrationItems
    /// </summary>
    private readonly ConcurrentDictionary<string, (ImportMigrationItemsStatus ImportMigrationItemsStatus, CancellationTokenSource CancellationToken)> _importMigrationItems = new();
    /// <summary>
    /// Locker for the ImportMigrationItems
    /// </summary>
    private readonly ReaderWriterLockSlim _importMigrationItemsLocker = new(LockRecursionPolicy.NoRecursion);
    private readonly IConfigurationHelper _configurationHelper;
    private readonly ICustomerRepository _customerRepository;
    /// <summary>
    /// Passed to the cloud logging storage factory in EnableCentralisedLogging.
    /// </summary>
    private readonly IOptions<CloudStorageConfiguration> _cloudStorageConfiguration;

    /// <summary>
    /// All four dependencies are required. A null one throws ArgumentNullException before the timer
    /// is created, so a failed construction leaves no cleanup callback behind.
    /// </summary>
    public ToolsService(IToolsDependencies dependencies,
        IConfigurationHelper configurationHelper,
        ICustomerRepository customerRepository,
        IOptions<CloudStorageConfiguration> cloudStorageConfiguration)
    {
        _customerRepository = customerRepository ?? throw new ArgumentNullException(nameof(customerRepository));
        _dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
        _configurationHelper = configurationHelper ?? throw new ArgumentNullException(nameof(configurationHelper));
        _cloudStorageConfiguration = cloudStorageConfiguration ?? throw new ArgumentNullException(nameof(cloudStorageConfiguration));
        

        // The first cleanup runs one hour after construction and then every five hours. With the
        // five-hour age limit, an entry can live for almost ten hours. Example: an entry started
        // just after the run at hour 1 is 4h59m old at hour 6 and is kept, then removed at hour
        // 11.
        importMigrationItemsTimer =
            new Timer(o => RemoveOutdatedImportTasks(), null, TimeSpan.FromHours(1), TimeSpan.FromHours(5));
    }

    /// <summary>
    /// Delegates to ProjectCleanup.ClearMigrationHistory. On an exception the result is still the
    /// empty object made before the try, so Value keeps its default and only a generic
    /// internal-error Status reaches the caller.
    /// </summary>
    public ActionResult<DeleteMigrationHistoryResult> ClearHistory(ClearHistoryRequest request)
    {
        var result = new ActionResult<DeleteMigrationHistoryResult>();

        try
        {
            result = ProjectCleanup.ClearMigrationHistory(_dependencies, request);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Cannot clear a history by project Id '{@ProjectId}'", request.ProjectId);

            result.Status = new Status
            {
                Message = ConstMessages.InternalServerErrorString,
                Success = false
            };
        }

        return result;
    }

    /// <summary>
    /// ProjectCleanup does the work. Any exception becomes Success false, the generic
    /// internal-error message and Value false; nothing is rethrown.
    /// </summary>
    public ActionResult<bool> ClearCacheGoogleToken(DomainToolsRequest request)
    {
        var response = new ActionResult<bool>();

        try
        {
            response = ProjectCleanup.ClearGoogleCache(_dependencies, request);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Cannot clear cache by project Id '{@ProjectId}'", request.ProjectId);

            response.Status = new Status
            {
                Message = ConstMessages.InternalServerErrorString,
                Success = false
            };

            response.Value = false;
        }

        return response;
    }

    /// <summary>
    /// Same handling as ClearCacheGoogleToken, for the Microsoft Graph token cache.
    /// </summary>
    public ActionResult<bool> ClearCacheOffice365Token(DomainToolsRequest request)
    {
        var response = new ActionResult<bool>();

        try
        {
            response = ProjectCleanup.ClearMicrosoftGraphCache(_dependencies, request);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Cannot clear cache by project Id '{@ProjectId}'", request.ProjectId);

            response.Status = new Status
            {
                Message = ConstMessages.InternalServerErrorString,
                Success = false
            };

            response.Value = false;
        }

        return response;
    }

    /// <summary>
    /// Same handling as ClearCacheGoogleToken, for the Dropbox token cache.
    /// </summary>
    public ActionResult<bool> ClearCacheDropboxToken(DomainToolsRequest request)
    {
        var response = new ActionResult<bool>();

        try
        {
            response = ProjectCleanup.ClearDropboxCache(_dependencies, request);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Cannot clear cache by project Id '{@ProjectId}'", request.ProjectId);

            response.Status = new Status
            {
                Message = ConstMessages.InternalServerErrorString,
                Success = false
            };

            response.Value = false;
        }

        return response;
    }

    /// <summary>
    /// Same handling as ClearCacheGoogleToken, for the Box token cache.
    /// </summary>
    public ActionResult<bool> ClearCacheBoxToken(DomainToolsRequest request)
    {
        var response = new ActionResult<bool>();

        try
        {
            response = ProjectCleanup.ClearBoxCache(_dependencies, request);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Cannot clear cache by project Id '{@ProjectId}'", request.ProjectId);

            response.Status = new Status
            {
                Message = ConstMessages.InternalServerErrorString,
                Success = false
            };

            response.Value = false;
        }

        return response;
    }

    /// <summary>
    /// Unlike the cache clearers, this method logs and then rethrows, so callers see the exception.
    /// It loads the customer, builds a storage service for that customer id, and then adds or
    /// removes the policy. The customer row is updated only after the storage call succeeds, so a
    /// failed policy change leaves the stored CloudLoggingUrl as it was.
    /// </summary>
    public EnableCentralisedLoggingResponse EnableCentralisedLogging(EnableCentralisedLoggingRequest request)
    {
        try
        {
            var customer = _customerRepository.GetById(request.CustomerId);

            // The retry executor gets 6, 1000 and ten seconds converted to milliseconds (10000) as
            // its manual settings.
            var storageService = CloudLoggingStorageServiceFactory.CreateStorageService(
                _dependencies.PlatformConnectionRepository,
                _dependencies.ConnectionConfigurationHelper,
                _dependencies.StorageLocationManager,
                _dependencies.PlatformConnectionFilesManager,
                _dependencies.ConnectionFactory,
                new RetryExecuterBase(new RetryExecuterManualConfiguration(6, 1000, (int)TimeSpan.FromSeconds(10).TotalMilliseconds)),
                customer.Id,
                _cloudStorageConfiguration);

            // Any value other than true takes the disable branch.
            if (request.Enabled == true)
            {
               customer.CloudLoggingUrl = storageService.AddPolicy();
            }
            else
            {
                // The policy is removed before the URL is cleared, so if removal throws, the
                // stored URL is kept.
                storageService.RemoveSupportPolicy();
                customer.CloudLoggingUrl = null;
            }
            // A single Update persists either the new URL or the cleared null.
            _customerRepository.Update(customer);
            return new EnableCentralisedLoggingResponse
            {
                CloudLoggingUrl = customer.CloudLoggingUrl 
            };
        }
        catch(Exception ex)
        {
            Logger.Error(ex, "Cannot toggle centralised logging for customer '{@CustomerId}'", request.CustomerId);
            throw;
        }
    }

    /// <summary>
    /// Exceptions become a failed Status with Value false. The project id and the exception are
    /// passed as arguments to the log message.
    /// </summary>
    public ActionResult<bool> ClearGoogleDriveMappings(DomainToolsRequest request)
    {
        var response = new ActionResult<bool>();

        try
        {
            response = ProjectCleanup.ClearGoogleDriveMappings(_dependencies, request);
        }
        catch (Exception e)
        {
            Logger.Error("Cannot clear google mappings by project Id {@ProjectId}", request.ProjectId, e);

            response.Status = new Status
            {
                Message = ConstMessages.InternalServerErrorString,
                Success = false
            };

            response.Value = false;
        }

        return response;
    }

    /// <summary>
    /// Clears Google Vault mappings through ProjectCleanup.ClearVaultMappings, with the same
    /// failure handling as ClearGoogleDriveMappings.
    /// </summary>
    public ActionResult<bool> ClearGoogleVaultMappings(DomainToolsRequest request)
    {
        var response = new ActionResult<bool>();

        try
        {
            response = ProjectCleanup.ClearVaultMappings(_dependencies, request);
        }
        catch (Exception e)
        {
            Logger.Error("Cannot clear google vault mappings by project Id {@ProjectId}", request.ProjectId, e);

            response.Status = new Status
            {
                Message = ConstMessages.InternalServerErrorString,
                Success = false
            };

            response.Value = false;
        }

        return response;
    }

    /// <summary>
    /// Gets the IMAP folder list by running ProjectCleanup.TestImapConnection for the request's
    /// configuration. On failure Value keeps its default and only the Status reports the error.
    /// </summary>
    public ActionResult<List<string>> GetImapFolders(BaseToolsRequest request)
    {
        var response = new ActionResult<List<string>>();

        try
        {
            response = ProjectCleanup.TestImapConnection(_dependencies, request);
        }
        catch (Exception e)
        {
            Logger.Error("Cannot get IMAP folders by configuration Id {@ConfigurationId}", request.ConfigurationId, e);

            response.Status = new Status
            {
                Message = ConstMessages.InternalServerErrorString,
                Success = false
            };
        }

        return response;
    }

    /// <summary>
    /// Starts an import job in the background and returns at once. The reply is RunningState with
    /// Success true both when a new job starts and when one is already running for this
    /// configuration. Only an exception during setup returns a failed Status.
    /// CheckImportMigrationState and CancelImportMigrationItems later find the dictionary entry
    /// added here.
    /// </summary>
    public ActionResult<MelveVia.Grpc.Common.Models.Enums.ImportMigrationItemsState> RunImportMigrationItems(ImportMigrationItemsFromSourceRequest request)
    {
        var response = new ActionResult<MelveVia.Grpc.Common.Models.Enums.ImportMigrationItemsState>();

        try
        {
            // The Guid's string form is the dictionary key everywhere, including the key carried
            // back in the task result.
            var configurationIdString = request.ConfigurationId.ToString();

            // Check if the ImportMigrationItems for the given configuration is running
            var currentState = CheckImportMigrationState(configurationIdString).Value;
            // Read before the state decision. Its ProjectId and DomainScanEnvironment are captured
            // by the task and its continuation.
            var shortInfo = _dependencies.ConfigurationRepository.GetShortInfo(request.ConfigurationId);

            // CheckImportMigrationState has already removed a CompletedState entry, so
            // CompletedState and UndefinedState both lead to a fresh start. RunningState skips
            // straight to the reply.
            if (currentState != MelveVia.Grpc.Common.Models.Enums.ImportMigrationItemsState.RunningState)
            {
                // Each job gets its own token source. It is stored with the status so
                // CancelImportMigrationItems can cancel this run.
                var cancellationTokenSource = new CancellationTokenSource();

                // Save work state before doing a work
                bool added;
                using (new WriteLocker(_importMigrationItemsLocker))
                {
                    var importMigrationItemsStatus = new ImportMigrationItemsStatus
                    {
                        ConfigurationId = request.ConfigurationId,
                        StartTime = DateTime.UtcNow,
                    };

                    // TryAdd is the real guard against duplicate jobs. If another call added the
                    // key between the state check and this line, TryAdd returns false and no
                    // second task starts, while the reply still says RunningState.
                    added = _importMigrationItems.TryAdd(configurationIdString,
                        (importMigrationItemsStatus, cancellationTokenSource));
                }

                if (added)
                {
                    try
                    {
                        // Prepare migration Configuration again to load configuration from DB:
                        // remove fetched migration state to start from the initial state on service
                        _configurationHelper.PrepareConfigurationToMigrate(request, request.ConfigurationId, false);
                    }
                    catch
                    {
                        // If preparing the configuration fails, the entry is removed so the
                        // configuration is not stuck in RunningState. The rethrown exception then
                        // reaches the outer catch and becomes a failed Status.
                        using (new WriteLocker(_importMigrationItemsLocker))
                        {
                            _importMigrationItems.TryRemove(configurationIdString, out _);
                        }

                        throw;
                    }

                    // The same token goes to Task.Run and to the job. If it is cancelled before
                    // the task starts, the task ends Canceled without running.
                    var task = Task.Run(() => ProjectCleanup.RunImportMigrationItems(_dependencies, request,
                        shortInfo!.DomainScanEnvironment, cancellationTokenSource.Token), cancellationTokenSource.Token);

                    // The continuation runs for every outcome. Only RanToCompletion uses the job's
                    // own result, and that result's Value must be the configuration id string for
                    // the lookup in UpdateImportStatusAfterCompletion to succeed. A faulted or
                    // canceled task gets a made-up failed result that carries
                    // configurationIdString.
                    task.ContinueWith(t =>
                        UpdateImportStatusAfterCompletion(t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion
                            ? t.Result
                            : new ActionResult<string>
                            {
                                Value = configurationIdString,
                                Status = new Status
                                {
                                    Message = ConstMessages.InternalServerErrorString,
                                    Success = false
                                }
                            }, request, shortInfo!.ProjectId));
                }
            }

            response.Status = new Status
            {
                Success = true
            };
            response.Value = MelveVia.Grpc.Common.Models.Enums.ImportMigrationItemsState.RunningState;
        }
        catch (Exception e)
        {
            Logger.Error(e, "Cannot run an import job by configuration Id {@ConfigurationId}", request.ConfigurationId);

            response.Status = new Status
            {
                Message = ConstMessages.InternalServerErrorString,
                Success = false
            };
        }

        return response;
    }

    /// <summary>
    /// Runs on the continuation thread. Under the write lock it marks the entry completed, stores
    /// the job's Status, and publishes the notification while still holding the lock. The lock
    /// allows no recursion, so nothing reached from PublishImportTaskResult may take
    /// _importMigrationItemsLocker. If the entry was already removed, for example by the five-hour
    /// cleanup, no status is stored and no notification is sent.
    /// </summary>
    private void UpdateImportStatusAfterCompletion(ActionResult<string> result, ImportMigrationItemsFromSourceRequest request, Guid projectId)
    {
        using (new WriteLocker(_importMigrationItemsLocker))
        {
            if (_importMigrationItems.TryGetValue(result.Value, out var importMigrationItemsStatus))
            {
                // Mark this import as a completed
                importMigrationItemsStatus.ImportMigrationItemsStatus.Completed = true;
                // CheckImportMigrationState reads Completed to report CompletedState; the stored
                // Status records how the job ended.
                importMigrationItemsStatus.ImportMigrationItemsStatus.Status = result.Status;
                SafeActionUtil.Execute(() => PublishImportTaskResult(request, projectId));
            }
        }
    }

    /// <summary>
    /// Sends an Info notification of type Both to the requesting customer and user. The text
    /// depends on the stored configuration: with a SourceConnectionId it reports that importing the
    /// mapping from legacy data finished, otherwise that the import finished. Both texts include
    /// the configuration name. The notification is sent whatever Status the job ended with.
    /// </summary>
    private void PublishImportTaskResult(ImportMigrationItemsFromSourceRequest request, Guid projectId)
    {
        INotification? notification = null;
        var configuration = _dependencies.ConfigurationRepository.GetById(request.ConfigurationId);
        var configurationName = configuration.Name;
        if (configuration.SourceConnectionId.HasValue)
        {
            notification = _dependencies.NotificationManager.CreateBuilder(request.CustomerId, request.UserId,
                    request.ConfigurationId, projectId)
                .Create(NotificationMessage.Create(NotificationMessageConstants.ImportSubject),
                    NotificationMessage.Create(NotificationMessageConstants.ImportMappingFromLegacyDataFinished,
                        configurationName),
                    metaType: Common.Notification.MetaType.Standard, level: NotificationLevel.Info,
                    type: NotificationType.Both);
        }
        else
        {
            notification = _dependencies.NotificationManager.CreateBuilder(request.CustomerId, request.UserId,
                    request.ConfigurationId, projectId)
                .Create(NotificationMessage.Create(NotificationMessageConstants.ImportSubject),
                    NotificationMessage.Create(NotificationMessageConstants.ImportFinished, configurationName),
                    metaType: Common.Notification.MetaType.Standard, level: NotificationLevel.Info,
                    type: NotificationType.Both);
        }

        notification.Publish();
    }

    /// <summary>
    /// Reports UndefinedState when no entry exists, RunningState while the entry is not marked
    /// completed, and CompletedState once it is. Reading a completed state also removes the entry.
    /// Example: a job finishes, the first check returns CompletedState and removes the key, and the
    /// next check returns UndefinedState, so a new run may start. An exception becomes a failed
    /// Status carrying its message.
    /// </summary>
    public ActionResult<MelveVia.Grpc.Common.Models.Enums.ImportMigrationItemsState> CheckImportMigrationState(
        string configurationId)
    {
        var response =
            new ActionResult<MelveVia.Grpc.Common.Models.Enums.ImportMigrationItemsState>
                { Value = MelveVia.Grpc.Common.Models.Enums.ImportMigrationItemsState.UndefinedState };

        try
        {
            using (new ReadLocker(_importMigrationItemsLocker))
            {
                if (_importMigrationItems.TryGetValue(configurationId,
                        out var item))
                {
                    response.Value = item.ImportMigrationItemsStatus.Completed
                        ? MelveVia.Grpc.Common.Models.Enums.ImportMigrationItemsState.CompletedState
                        : MelveVia.Grpc.Common.Models.Enums.ImportMigrationItemsState.RunningState;
                }
            }

            // The read lock is released before the write lock is taken, because a NoRecursion lock
            // cannot be upgraded from read to write. In between, another caller may also see
            // CompletedState; TryRemove tolerates the key being gone already.
            if (response.Value == MelveVia.Grpc.Common.Models.Enums.ImportMigrationItemsState.CompletedState)
            {
                // In case if value completed, remove it from the thread safe dictionary
                using (new WriteLocker(_importMigrationItemsLocker))
                {
                    _importMigrationItems.TryRemove(configurationId, out _);
                }
            }

            response.Status = new Status { Success = true };
        }
        catch (Exception e)
        {
            response.Status = new Status { Message = e.Message, Success = false };
        }

        return response;
    }

    /// <summary>
    /// Requests cancellation of a job's token. Unknown ids are ignored, and a token that is already
    /// cancelled is not cancelled again. Cancellation is cooperative, so the job stops only if it
    /// observes the token. The read lock is enough here because the dictionary entry itself is not
    /// changed.
    /// </summary>
    public void CancelImportMigrationItems(string configurationId)
    {
        using (new ReadLocker(_importMigrationItemsLocker))
        {
            if (_importMigrationItems.TryGetValue(configurationId,
                    out var item))
            {
                if (!item.CancellationToken.Token.IsCancellationRequested)
                {
                    item.CancellationToken.Cancel();
                }
            }
        }
    }

    /// <summary>
    /// Runs the script inside a new transaction scope with the default timeout.
    /// RunPowerShellScriptInternal turns its own exceptions into a failed Status, so Complete is
    /// reached for failed scripts too and disposal lets the transaction commit.
    /// </summary>
    public ActionResult<PowerShellReturnOutput> RunPowerShellScript(ExecutePowershellParametersDto data)
    {
        var result = new ActionResult<PowerShellReturnOutput>();

        using (var ts = new TransactionScope(TransactionScopeOption.RequiresNew,
                   TransactionScopeAsyncFlowOption.Enabled))
        {
            result = RunPowerShellScriptInternal(data);
            ts.Complete();
        }

        return result;
    }

    private ActionResult<PowerShellReturnOutput> RunPowerShellScriptInternal(ExecutePowershellParametersDto data)
    {
        var result = new ActionResult<PowerShellReturnOutput>();

        try
        {
            // A missing or empty ConfigurationId gives a null configuration. That means an empty
            // replacement-variable list and no executor disposal below. Otherwise the stored
            // configuration is deserialized and its variables are built for import or export
            // according to IsImport.
            var configuration = data.ConfigurationId.GetValueOrDefault() != Guid.Empty ? (Configuration?)GetConfiguration(data.ConfigurationId.GetValueOrDefault()) : null;
            var executeParameters = new ExecutePowershellParameters()
            {
                Configuration = configuration,
                Script = data.Script,
                ReplacementVars = configuration != null ? mireza.Migration.Core.PsReplacementVariables.GetReplacementVariables(configuration, null, data.IsImport) : [],
                Step = data.Step,
                ThrowException = data.ThrowException,
                CheckUsersOnly = data.CheckUsersOnly,
                UseLegacyExecution = true
            };

            var executionResult = MigrationPowershellUtil.ExecutePowerShellPipeline(executeParameters, isImport: data.IsImport);
            
            if (executeParameters.Configuration is not null)
            {
                // After the run, the single executor for this run's domain is disposed:
                // ImportDomain when IsImport is set, ExportDomain otherwise.
                PowerShellExecutorFactory.DisposeSingleExecutor(data.IsImport
                    ? executeParameters.Configuration.ImportDomain
                    : executeParameters.Configuration.ExportDomain);
            }

            // Success and ErrorMessage come from the pipeline result, and its Message becomes the
            // output. On an exception Value is null and the Status carries the exception message.
            result.Status = new Status { Message = executionResult.ErrorMessage, Success = executionResult.Success };
            result.Value = new PowerShellReturnOutput() { Value = executionResult.Message };
        }
        catch (Exception e)
        {
            Logger.Error("Error while executing PowerShell {@Context}", data.Script, e);
            result.Status = new Status { Message = e.Message, Success = false };
            result.Value = null;
        }

        return result;
    }

    /// <summary>
    /// Only the presence of the RunInBackground key matters; its value is ignored. In background
    /// mode the caller gets an immediate success reply, and the real output is reported only
    /// through the stop event published by StartPowerShellFunctionInternal. The background task is
    /// not awaited.
    /// </summary>
    public ActionResult<PowerShellReturnOutput> StartPowerShellFunction(StartPowerShellFunction request)
    {
        if (request.ContextParameters.TryGetValue("RunInBackground", out var background))
        {
            Task.Run(() => StartPowerShellFunctionInternal(request));
            return new ActionResult<PowerShellReturnOutput>
            {
                Value = new PowerShellReturnOutput
                {
                    Value = "Started in background"
                },
                Status = new Status
                {
                    Message = "Started in background",
                    Success = true
                }
            };
        }
        else
        {
            return StartPowerShellFunctionInternal(request);
        }
    }
    
    /// <summary>
    /// Runs the function in a new transaction scope with request.Timeout, or one minute if none is
    /// given, then publishes a stop event carrying the output. RunPowerShellFunctionInternal
    /// already turns failures inside the function into a Status, so this catch handles exceptions
    /// from the scope or from publishing. On that path the stop event is still published, with an
    /// empty Status and only the id, configuration id, context and context parameters.
    /// </summary>
    public ActionResult<PowerShellReturnOutput> StartPowerShellFunctionInternal(StartPowerShellFunction request)
    {
        try
        {
            ActionResult<PowerShellReturnOutput> result;
            using (var ts = new TransactionScope(TransactionScopeOption.RequiresNew,
                    request.Timeout ?? TimeSpan.FromMinutes(1),
                    TransactionScopeAsyncFlowOption.Enabled))
            {
                result = RunPowerShellFunctionInternal(request.Context);
                ts.Complete();
            }

            _dependencies.EventsPublisher.PublishStopPowerShellFunction(new() {
                CustomerId = request.CustomerId,
                UserId = request.UserId,
                Id = request.Id,
                ConfigurationId = request.ConfigurationId,
                Context = request.Context,
                ContextParameters = request.ContextParameters,
                Output = result,
                ProjectId = request.ProjectId,
                PlatformConnectionId = request.PlatformConnectionId,
            });

            return result;
        }
        catch(Exception e)
        {
            Logger.Error(e, $"PowerShellFunction error");

            var result = new ActionResult<PowerShellReturnOutput>
            {
                Status = new()
            };

            _dependencies.EventsPublisher.PublishStopPowerShellFunction(new() {
                Id = request.Id,
                ConfigurationId = request.ConfigurationId,
                Context = request.Context,
                ContextParameters = request.ContextParameters,
                Output = result,
            });
            return result;
        }
    }
    
    /// <summary>
    /// Synchronous variant with the same scope and one-minute default but no stop event. Complete
    /// is called before the result is returned, so disposal commits.
    /// </summary>
    public ActionResult<PowerShellReturnOutput> RunPowerShellFunction(PowerShellFunctionContext context, TimeSpan? timeout = null)
    {
        using(var ts = new TransactionScope(TransactionScopeOption.RequiresNew, timeout ?? TimeSpan.FromMinutes(1), TransactionScopeAsyncFlowOption.Enabled))
        {
            var result = RunPowerShellFunctionInternal(context);
            ts.Complete();
            return result;
        }
    }

    /// <summary>
    /// Clears a connection's Dropbox tokens by connection id, with the same failure handling as the
    /// cache clearers.
    /// </summary>
    public ActionResult<bool> ClearConnectionDropboxTokens(ClearConnectionDropboxTokensRequest request)
    {
        var response = new ActionResult<bool>();

        try
        {
            response = ProjectCleanup.ClearConnectionDropboxTokens(_dependencies, request);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Cannot clear connection Dropbox tokens for the connection Id {@ConnectionId}", request.ConnectionId);

            response.Status = new Status
            {
                Message = ConstMessages.InternalServerErrorString,
                Success = false
            };

            response.Value = false;
        }

        return response;
    }
    
    /// <summary>
    /// Executes the function through the injected executor. The output is the result's string form,
    /// and the Status message joins the result's errors with newlines.
    /// </summary>
    private ActionResult<PowerShellReturnOutput> RunPowerShellFunctionInternal(PowerShellFunctionContext context)
    {
        var result = new ActionResult<PowerShellReturnOutput>();

        try
        {
            var psResult = _dependencies.PowerShellFunctionExecutor.Execute(context, true);
            result.Value = new PowerShellReturnOutput() { Value = psResult.ToString() };
            result.Status = new Status { Message = string.Join(Environment.NewLine, psResult.Errors), Success = psResult.Success };
        }

        catch (Exception e)
        {
            Logger.Error("Error while executing PowerShell {@Context}", context.Function, e);
            result.Status = new Status { Message = e.Message, Success = false };
            result.Value = null;

            // On an exception, a recognised cause replaces the output with a fixed string. Causes
            // are checked in order (server not available, missing runspace, in-doubt transaction),
            // and the first match wins. An unrecognised error leaves Value null.
            if (isServerNotAvailable(e))
            {
                result.Value = new PowerShellReturnOutput() { Value = ConstStrings.ServerNotAvailableString };
            }
            else if (NotSupportedException(e))
            {
                result.Value = new PowerShellReturnOutput() { Value = ConstStrings.ErrorMessageScriptOutputNotSupported };
            }
            else if (PostScriptExecutorNotInitialized(e))
            {
                result.Value = new PowerShellReturnOutput() { Value = ConstStrings.PowerShellExecutorNotInitialized };
            }
        }

        return result;
    }

    /// <summary>
    /// Walks to the innermost exception and checks its message with the ordinal, case-sensitive
    /// String.Contains. Example: a wrapper around an inner exception whose message is "Server not
    /// available" matches, because only the innermost message is tested.
    /// </summary>
    private bool isServerNotAvailable(Exception ex)
    {

        while (ex.InnerException != null)
        {
            ex = ex.InnerException;
        }

        return ex != null && ex.Message.Contains("not available");
    }

    /// <summary>
    /// Uses the same innermost-exception walk as isServerNotAvailable and matches a message
    /// containing "Cannot find runspace". Messages of outer exceptions are not checked.
    /// </summary>
    private bool NotSupportedException(Exception ex)
    {

        while (ex.InnerException != null)
        {
            ex = ex.InnerException;
        }

        return ex != null && ex.Message.Contains("Cannot find runspace");
    }

    /// <summary>
    /// Compares the full type name of GetBaseException's result as a string instead of testing the
    /// type. Only that exact type matches; subclasses do not.
    /// </summary>
    private bool PostScriptExecutorNotInitialized(Exception ex)
    {
        var innerEx = ex?.GetBaseException();
        return innerEx != null && innerEx.GetType().FullName == "System.Transactions.TransactionInDoubtException";
    }

    /// <summary>
    /// Exceptions are logged and swallowed, so the caller is not told about a failure.
    /// </summary>
    public void DeleteArchivedProject(DeleteArchivedProjectEvent deleteArchivedProjectEvent)
    {
        try
        {
            ProjectCleanup.HandleArchivedProjectDeleted(_dependencies, deleteArchivedProjectEvent);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Cannot delete an archived project by project Id: {@ProjectId}", deleteArchivedProjectEvent.ProjectId);
        }
    }

    /// <summary>
    /// Exceptions are logged and swallowed, as in DeleteArchivedProject.
    /// </summary>
    public void DeleteConfigBatch(DeleteConfigBatchEvent request)
    {
        try
        {
            ProjectCleanup.HandleConfigBatchDeleted(_dependencies, request);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Cannot delete a migration Config by configuration Id: {@ConfigurationId}", request.ConfigurationId);
        }
    }
    /// <summary>
    /// This method has no try/catch, so repository exceptions propagate to the caller.
    /// </summary>
    public void DeleteMigrationReport(DeleteMigrationReportRequest request)
    {
        _dependencies.MigrationResultRepository.Delete(request.ArchiveId);
    }


    #region Private section

    /// <summary>
    /// Loads the stored configuration row and deserializes its serialized Configuration text,
    /// passing the id along.
    /// </summary>
    private Configuration? GetConfiguration(Guid configurationId)
    {
        var configEntry = _dependencies.ConfigurationRepository.GetById(configurationId);
        return ConfigurationUtils.DeserializeConfiguration(configEntry.Configuration, configurationId);
    }

    /// <summary>
    /// Timer callback. Under the write lock it removes every entry whose StartTime is more than
    /// five hours before now, whether completed or not; both times are UTC. Example: a job started
    /// at 10:00 and checked at 15:30 is 5.5 hours old and is removed. A removed job keeps running,
    /// but it can no longer be cancelled and its completion finds no entry.
    /// </summary>
    private void RemoveOutdatedImportTasks()
    {
        using (new WriteLocker(_importMigrationItemsLocker))
        {
            var currentTime = DateTime.UtcNow;

            _importMigrationItems.Values
                .Select(x => x.ImportMigrationItemsStatus)
                .ToList()
                .FindAll(x => (currentTime - x.StartTime).TotalHours > 5)
                .Select(x => x.ConfigurationId.ToString())
                .ToList()
                .ForEach(RemoveImportTask);
        }
    }
    /// <summary>
    /// Only RemoveOutdatedImportTasks calls this, while it holds the write lock, so this method
    /// takes no lock of its own.
    /// </summary>
    private void RemoveImportTask(string configurationId)
    {
        // We don't need to store these values after, cause it will be used only for this specific task.
        _importMigrationItems.TryRemove(configurationId, out _);
    }

    #endregion

    /// <summary>
    /// Removes channel-type Google space mappings for each requested source space id.
    /// ApplicationName must parse as a Guid and is used as the configuration id. Each id gets its
    /// own database access, and every mapping row for it is checked. No rows counts as success; a
    /// row that fails to load or whose Type is not Channel is a failure; a channel row is deleted.
    /// The overall Status is Success true whenever no exception occurs, even if items failed.
    /// </summary>
    public ActionResult<DeleteGoogleSpaceResult> DeleteGoogleSpaces(DeleteGoogleSpaceRequest googleSpaceRequest)
    {
        Status status;
        List<DeleteGoogleSpaceItemResult> results;
        try
        {
            // A null Ids list is treated as empty.
            var ids = googleSpaceRequest.Ids ?? new List<string>();
            // Returns early without touching the database and reports every id as failed.
            if (!Guid.TryParse(googleSpaceRequest.ApplicationName, out var applicationGuid))
            {
                return new ActionResult<DeleteGoogleSpaceResult>()
                {
                    Status = new Status
                    {
                        Success = false,
                        Message = $"{googleSpaceRequest.ApplicationName} is not MelveVia application Id"
                    },
                    Value = new DeleteGoogleSpaceResult()
                    {
                        DeletedSpaces = ids.Select(
                            id => new DeleteGoogleSpaceItemResult
                                { Success = false, ExceptionMessage = "Application Id is empty", ItemId = id })
                            .ToList()
                    }
                };
            }

            var config =
                _dependencies.ConfigurationRepository.GetById(applicationGuid)!;

            // The raw ApplicationName string, not the parsed Guid, is handed to the deserializer.
            var deserializeConfiguration =
                ConfigurationUtils.DeserializeConfiguration(config.Configuration,
                    googleSpaceRequest.ApplicationName);
            results = new List<DeleteGoogleSpaceItemResult>();
            foreach (var id in ids)
            {
                // A new DbAccess is created for each id, built for the space-to-space mapping
                // type; the three booleans are passed as given.
                var dbAccess = DbAccessFactory.Create(deserializeConfiguration,
                    typeof(InternalSpaceToSpaceMapping),
                    id, true, true, false);

                // Rows are matched on the source space id column, so one id can yield several rows
                // and several results.
                var entries = dbAccess.GetEntries(InternalSpaceToSpaceMapping.SourceSpaceIdColumnName, id);

                if (!entries.Any())
                {
                    results.Add(new DeleteGoogleSpaceItemResult()
                    {
                        ItemId = id,
                        Success = true
                    });
                    continue;
                }

                foreach (var tableEntry in entries)
                {
                    var internalSpace = new InternalSpaceToSpaceMapping(deserializeConfiguration, id, dbAccess);
                    if(!internalSpace.Load(tableEntry.Id))
                    {
                        results.Add(new DeleteGoogleSpaceItemResult()
                        {
                            ItemId = id,
                            Success = false,
                            ExceptionMessage = id + " entry wasn't found"
                        });
                        continue;
                    }
                    
                    // Type is compared case-insensitively with the name of SpaceType.Channel. Only
                    // those rows are deleted; other rows are reported with their type in the
                    // message.
                    if(SpaceType.Channel.ToString().Equals(internalSpace.Type,
                           StringComparison.OrdinalIgnoreCase))
                    {
                        internalSpace.Delete(tableEntry.Id);
                        results.Add(new DeleteGoogleSpaceItemResult()
                        {
                            ItemId = id,
                            Success = true
                        });
                    }
                    else
                    {
                        results.Add(new DeleteGoogleSpaceItemResult()
                        {
                            ItemId = id,
                            Success = false,
                            ExceptionMessage = internalSpace.Type + " entry was found in the database"
                        });
                    }
                }
            }
            
            // Every id adds at least one result, so results is empty only when ids is empty, and
            // the message then lists no ids. Otherwise the message counts successes over results.
            // Example: ids a and b, where a has one channel row and b one row of another type,
            // give "Spaces deleted successfully: 1/2."
            if (!results.Any())
            {
                status = new Status()
                {
                    Success = true,
                    Message = "No entry for provided ids: " + string.Join(", ", ids.Select(id => $"\"{id}\""))
                };
            }
            else
            {
                status = new Status()
                {
                    Success = true,
                    Message = $"Spaces deleted successfully: {results.Count(x => x.Success)}/{results.Count}."
                };
            }
        }
        catch (Exception e)
        {
            // Any exception discards partial results. Every requested id is reported failed with
            // the exception message, including ids whose rows were already deleted.
            Logger.Error(e, "Cannot delete Google space", googleSpaceRequest);
            return new ActionResult<DeleteGoogleSpaceResult>()
            {
                Status = new Status
                {
                    Success = false,
                    Message = e.Message
                },
                Value = new DeleteGoogleSpaceResult()
                {
                    DeletedSpaces = (googleSpaceRequest.Ids ?? new List<string>()).Select(id =>
                            new DeleteGoogleSpaceItemResult()
                                { ItemId = id, Success = false, ExceptionMessage = e.Message })
                        .ToList()
                }
            };
        }


        return new ActionResult<DeleteGoogleSpaceResult>()
        {
            Value = new DeleteGoogleSpaceResult()
            {
                DeletedSpaces = results
            },
            Status = status
        };
    }
}

using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Interfaces;
using IEventsPublisher = PoweredBy.MigrationInterface.Events.IEventsPublisher;
using MelveVia.Grpc.Common.Models;
using System;
using System.Threading.Tasks;
using PoweredBy.Common;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.NServiceBus;
using NLog;
using NServiceBus;
using PoweredBy.MigrationInterface.NServiceBus.Events;
using PoweredBy.MigrationInterface.Events;

namespace PoweredBy.ToolsService.NServiceBus
{
    /// <summary>
    /// Provider for handling the various messages received by the <see cref="NServiceBus"/> service.
    /// </summary>
    public class ToolsHandler : BaseNServiceBusHandle,
        IHandleMessages<ClearHistoryRequestWrapper>,
        IHandleMessages<ClearCacheGoogleTokenRequestWrapper>,
        IHandleMessages<ClearCacheMicrosoftOfficeRequestWrapper>,
        IHandleMessages<ClearCacheDropboxRequestWrapper>,
        IHandleMessages<ClearCacheBoxRequestWrapper>,
        IHandleMessages<ClearGoogleDriveMappingsRequestWrapper>,
        IHandleMessages<ClearGoogleVaultMappingsRequestWrapper>,
        IHandleMessages<GetImapFoldersRequestWrapper>,
        IHandleMessages<ImportMigrationItemsFromSourceRequestWrapper>,
        IHandleMessages<CheckImportMigrationStateRequestWrapper>,
        IHandleMessages<RunPowerShellScriptRequestWrapper>,
        IHandleMessages<RunPowerShellFunctionRequestWrapper>,
        IHandleMessages<StartPowerShellFunction>,
        IHandleMessages<DeleteArchivedProjectEvent>
    {
        /// <summary>Service reference for managing tool operations such as historical record cleanup, cached token deletion,
        /// Imap folder acquisition, and other administrative duties.</summary>
        private readonly IToolsService toolsService;
        /// <summary>NServiceBus reference used to handle command/query pattern replies.</summary>
        private readonly IBus bus;
        /// <summary>The service which is used to dispatch events across handlers.  This is used to publish the results
        /// of Powershell functions.</summary>
        private readonly IEventsPublisher eventsPublisher;

        /// <summary>initializes a new instance of the <see cref="ToolsHandler" /> class.</summary>
        /// <param name="toolsService">The tools service.</param>
        /// <param name="bus">The bus.</param>
        /// <param name="eventsPublisher">The events publisher.</param>
        /// <exception cref="ArgumentNullException">toolsService
        /// or
        /// bus
        /// or
        /// eventsPublisher</exception>
        public ToolsHandler(IToolsService toolsService, IBus bus, IEventsPublisher eventsPublisher)
        {
            // All three dependencies are required; failing at construction is preferable to a null
            // reference in the middle of handling a message, after the request has already been
            // taken off the bus.
            this.toolsService = toolsService ?? throw new ArgumentNullException(nameof(toolsService));
            this.bus = bus ?? throw new ArgumentNullException(nameof(bus));
            this.eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
        }

        /// <summary>The logger to use.</summary>
        private static readonly Logger Logger = LogManager.GetLogger(nameof(ToolsService));

        /// <summary>Handles a message to Clear the history.  This operation will invoke the tools service layer <see cref="IToolsService.ClearHistory" /> and
        /// return a <see cref="ClearHistoryResponseWrapper"/> which provides the results back.</summary>
        /// <param name="message">The message.</param>
        public void Handle(ClearHistoryRequestWrapper message) => base.Handle(Logger, () => bus.Reply(new ClearHistoryResponseWrapper
        {
            Data = Task.Run(() =>
            {
                // Every request handler below follows the same shape: the tools service call runs
                // on a pool thread, .Result blocks this message's thread until it ends, and the
                // reply is sent only after that. Because the catch sits inside the task, .Result
                // never rethrows and the requester always gets a reply.
                try
                {
                    // The Request payload is handed to the service exactly as received; any
                    // checking of it happens in the service layer.
                    return this.toolsService.ClearHistory(message.Request);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Failed to {nameof(IToolsService.ClearHistory)}.");

                    // A failure is reported as an ActionResult holding only a default Status and
                    // no data, so callers must inspect Status instead of expecting an exception or
                    // a reply timeout.
                    return new ActionResult<mireza.Migration.Core.DeleteMigrationHistoryResult> { Status = new Status() };
                }
            }).Result
        }), nameof(IToolsService.ClearHistory), nameof(ClearHistoryRequestWrapper.Request));

        /// <summary>Handles a clear cache Google Token request.  This operation will call the tools
        /// service layer <see cref="IToolsService.ClearCacheGoogleToken" />.</summary>
        /// <param name="message">The message.</param>
        public void Handle(ClearCacheGoogleTokenRequestWrapper message) => base.Handle(Logger, () => bus.Reply(new ClearCacheGoogleTokenResponseWrapper
        {
            Data = Task.Run(() =>
            {
                try
                {
                    return this.toolsService.ClearCacheGoogleToken(message.Request);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Failed to {nameof(IToolsService.ClearCacheGoogleToken)}.");

                    // A boolean clear operation that throws is answered with a default Status
                    // rather than false as its data, so a false value and a failure are told apart
                    // by Status.
                    return new ActionResult<bool> { Status = new Status() };
                }
            }).Result,
        }), nameof(IToolsService.ClearCacheGoogleToken), nameof(ClearCacheGoogleTokenRequestWrapper.Request));

        /// <summary>Handles a clear microsoft office cache request.  This operation will call the tools service
        /// layer <see cref="IToolsService.ClearCacheOffice365Token" />.</summary>
        /// <param name="message">The message.</param>
        public void Handle(ClearCacheMicrosoftOfficeRequestWrapper message) => base.Handle(Logger, () => bus.Reply(new ClearCacheMicrosoftOfficeResponseWrapper
        {
            Data = Task.Run(() =>
            {
                try
                {
                    return this.toolsService.ClearCacheOffice365Token(message.Request);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Failed to {nameof(IToolsService.ClearCacheOffice365Token)}.");

                    // Same failure shape as the other cache-clearing handlers, so callers can
                    // treat every token-clear reply the same way.
                    return new ActionResult<bool> { Status = new Status() };
                }
            }).Result
        }), nameof(IToolsService.ClearCacheOffice365Token), nameof(ClearCacheMicrosoftOfficeRequestWrapper.Request));

        /// <summary>Handles a clear cache Dropbox request.  This operation will call the tools service layer
        /// <see cref="IToolsService.ClearCacheDropboxToken" />.</summary>
        /// <param name="message">The message.</param>
        public void Handle(ClearCacheDropboxRequestWrapper message) => base.Handle(Logger, () => bus.Reply(new ClearCacheDropboxResponseWrapper
        {
            Data = Task.Run(() =>
            {
                try
                {
                    return this.toolsService.ClearCacheDropboxToken(message.Request);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Failed to {nameof(IToolsService.ClearCacheDropboxToken)}.");

                    return new ActionResult<bool> { Status = new Status() };
                }
            }).Result
        }), nameof(IToolsService.ClearCacheDropboxToken), nameof(ClearCacheDropboxRequestWrapper.Request));

        /// <summary>Handles a clear cache Box request.  This operation will call the tools service layer
        /// <see cref="IToolsService.ClearCacheBoxToken" />.</summary>
        /// <param name="message">The message.</param>
        public void Handle(ClearCacheBoxRequestWrapper message) => base.Handle(Logger, () => bus.Reply(new ClearCacheBoxResponseWrapper
        {
            Data = Task.Run(() =>
            {
                try
                {
                    return this.toolsService.ClearCacheBoxToken(message.Request);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Failed to {nameof(IToolsService.ClearCacheBoxToken)}.");

                    return new ActionResult<bool> { Status = new Status() };
                }
            }).Result
        }), nameof(IToolsService.ClearCacheBoxToken), nameof(ClearCacheBoxRequestWrapper.Request));

        /// <summary>Handles a clear Google Drive mappings request.  This operation will call the tools service
        /// layer <see cref="IToolsService.ClearGoogleDriveMappings" />.</summary>
        /// <param name="message">The message.</param>
        public void Handle(ClearGoogleDriveMappingsRequestWrapper message) => base.Handle(Logger, () => bus.Reply(new ClearGoogleDriveMappingsResponseWrapper
        {
            Data = Task.Run(() =>
            {
                try
                {
                    return this.toolsService.ClearGoogleDriveMappings(message.Request);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Failed to {nameof(IToolsService.ClearGoogleDriveMappings)}.");

                    return new ActionResult<bool> { Status = new Status() };
                }
            }).Result
        }), nameof(IToolsService.ClearGoogleDriveMappings), nameof(ClearGoogleDriveMappingsRequestWrapper.Request));

        /// <summary>Handles a clear Google Vault mappings request.  This operation will call the tools service
        /// layer <see cref="IToolsService.ClearGoogleVaultMappings" />.</summary>
        /// <param name="message">The message.</param>
        public void Handle(ClearGoogleVaultMappingsRequestWrapper message) => base.Handle(Logger, () => bus.Reply(new ClearGoogleVaultMappingsResponseWrapper
        {
            Data = Task.Run(() =>
            {
                try
                {
                    return this.toolsService.ClearGoogleVaultMappings(message.Request);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Failed to {nameof(IToolsService.ClearGoogleVaultMappings)}.");

                    return new ActionResult<bool> { Status = new Status() };
                }
            }).Result
        }), nameof(IToolsService.ClearGoogleVaultMappings), nameof(ClearGoogleVaultMappingsRequestWrapper.Request));

        /// <summary>Handles a get <see cref="IMAP" /> folders request.  This operation will call the tools service
        /// layer <see cref="IToolsService.GetImapFolders" />.</summary>
        /// <param name="message">The message.</param>
        public void Handle(GetImapFoldersRequestWrapper message) => base.Handle(Logger, () => bus.Reply(new GetImapFoldersResponseWrapper
        {
            Data = Task.Run(() =>
            {
                try
                {
                    return this.toolsService.GetImapFolders(message.Request);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Failed to {nameof(IToolsService.GetImapFolders)}.");

                    // On failure no folder list is filled in, so callers should not read the data
                    // of a failed reply as a genuinely empty mailbox.
                    return new ActionResult<System.Collections.Generic.List<string>> { Status = new Status() };
                }
            }).Result
        }), nameof(IToolsService.GetImapFolders), nameof(GetImapFoldersRequestWrapper.Request));

        /// <summary>Handles the import migration items from source request.  This operation will call the tools
        /// service layer <see cref="IToolsService.RunImportMigrationItems" />.</summary>
        /// <param name="message">The message.</param>
        public void Handle(ImportMigrationItemsFromSourceRequestWrapper message) => base.Handle(Logger, () => bus.Reply(new ImportMigrationItemsFromSourceResponseWrapper
        {
            Data = Task.Run(() =>
            {
                try
                {
                    return this.toolsService.RunImportMigrationItems(message.Request);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Failed to {nameof(IToolsService.RunImportMigrationItems)}.");

                    // Starting an import and checking its state both answer with
                    // ImportMigrationItemsState, so a requester can handle the start reply and
                    // later state replies with the same code.
                    return new ActionResult<MelveVia.Grpc.Common.Models.Enums.ImportMigrationItemsState> { Status = new Status() };
                }
            }).Result
        }), nameof(IToolsService.RunImportMigrationItems), nameof(ImportMigrationItemsFromSourceRequestWrapper.Request));

        /// <summary>Handles a check import migration state request.  This operation will call the tools service
        /// layer <see cref="IToolsService.CheckImportMigrationState" />.</summary>
        /// <param name="message">The message.</param>
        public void Handle(CheckImportMigrationStateRequestWrapper message) => base.Handle(Logger, () => bus.Reply(new CheckImportMigrationStateResponseWrapper
        {
            Data = Task.Run(() =>
            {
                try
                {
                    // Only the ConfigurationId is passed, not a full request, so the state lookup
                    // is keyed on the configuration alone.
                    return this.toolsService.CheckImportMigrationState(message.ConfigurationId);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Failed to {nameof(IToolsService.CheckImportMigrationState)}.");

                    return new ActionResult<MelveVia.Grpc.Common.Models.Enums.ImportMigrationItemsState> { Status = new Status() };
                }
            }).Result
        }), nameof(IToolsService.CheckImportMigrationState), nameof(CheckImportMigrationStateRequestWrapper.ConfigurationId));

        /// <summary>Handles a run <see cref="PowerShell" /> script request.  This operation will call the tools service
        /// layer <see cref="IToolsService.RunPowerShellScript" />.</summary>
        /// <param name="message">The message.</param>
        public void Handle(RunPowerShellScriptRequestWrapper message) => base.Handle(Logger, () => bus.Reply(new RunPowerShellScriptResponseWrapper
        {
            Data = Task.Run(() =>
            {
                try
                {
                    return this.toolsService.RunPowerShellScript(message.Request);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Failed to {nameof(IToolsService.RunPowerShellScript)}.");

                    return new ActionResult<PowerShellReturnOutput> { Status = new Status() };
                }
            }).Result
        }), nameof(IToolsService.RunPowerShellScript), nameof(RunPowerShellScriptRequestWrapper.Request));

        /// <summary>Handles a run <see cref="PowerShell" /> function request.  This operation will call the tools
        /// service layer <see cref="IToolsService.RunPowerShellFunction" />.</summary>
        /// <param name="message">The message.</param>
        public void Handle(RunPowerShellFunctionRequestWrapper message) => base.Handle(Logger, () => bus.Reply(new RunPowerShellFunctionResponseWrapper
        {
            Data = Task.Run(() =>
            {
                try
                {
                    // Unlike StartPowerShellFunction, this runs the function synchronously and
                    // returns its output in the reply, so the bus thread is held for the whole
                    // run.
                    return this.toolsService.RunPowerShellFunction(message.Context);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Failed to {nameof(IToolsService.RunPowerShellFunction)}.");

                    return new ActionResult<PowerShellReturnOutput> { Status = new Status() };
                }
            }).Result
        }), nameof(IToolsService.RunPowerShellFunction), nameof(RunPowerShellFunctionRequestWrapper.Context));

        /// <summary>Handles a start PowerShell function message in the background and publishes its result.</summary>
        /// <param name="message">The message.</param>
        public void Handle(StartPowerShellFunction message) => base.Handle(Logger, () => Task.Run(() =>
        {
            // Runs detached: the handler's delegate returns once the task is queued and never
            // awaits it, so the bus message completes before the function finishes, and the result
            // reaches callers only through the published StopPowerShellFunction event rather than
            // a reply.
            try
            {
                // The incoming message itself is passed to the service, and its identifying fields
                // are copied onto the outgoing event so listeners can match the result to the
                // request.
                ActionResult<PowerShellReturnOutput> output = this.toolsService.StartPowerShellFunction(message);
                eventsPublisher.PublishStopPowerShellFunction(new StopPowerShellFunction
                {
                    Id = message.Id,
                    ConfigurationId = message.ConfigurationId,
                    Context = message.Context,
                    ContextParameters = message.ContextParameters,
                    Output = output
                });
            }
            catch (Exception e)
            {
                // A StopPowerShellFunction event is published on failure too, carrying the same
                // Id, ConfigurationId, Context and ContextParameters as the request, so a listener
                // waiting on that Id always gets a closing event, with an empty Status in place of
                // the output.
                Logger.Error(e, $"Failed to {nameof(IToolsService.StartPowerShellFunction)}.");
                ActionResult<PowerShellReturnOutput> output = new ActionResult<PowerShellReturnOutput> { Status = new Status() };
                eventsPublisher.PublishStopPowerShellFunction(new StopPowerShellFunction
                {
                    Id = message.Id,
                    ConfigurationId = message.ConfigurationId,
                    Context = message.Context,
                    ContextParameters = message.ContextParameters,
                    Output = output
                });
            }
        }), nameof(StartPowerShellFunction), nameof(StartPowerShellFunction.Id));

        /// <summary>Handles the delete archived project event.</summary>
        /// <param name="deleteArchivedProjectEvent">The delete archived project event.</param>
        public void Handle(DeleteArchivedProjectEvent deleteArchivedProjectEvent) => base.Handle(Logger, () => Task.Run(() =>
        {
            // Fire-and-forget like StartPowerShellFunction: the event is acknowledged as soon as
            // the task is queued, and no reply or event is sent afterwards, so a failed deletion
            // is visible only in the log.
            try
            {
                this.toolsService.DeleteArchivedProject(deleteArchivedProjectEvent);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so it never reaches base.Handle or the
                // bus and the event is not retried.
                Logger.Error(ex, $"Failed to {nameof(IToolsService.DeleteArchivedProject)}.");
            }
        }), nameof(IToolsService.DeleteArchivedProject), nameof(DeleteArchivedProjectEvent.ProjectId));
    }
}

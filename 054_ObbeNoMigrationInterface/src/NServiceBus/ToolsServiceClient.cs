/*
 * Exposes the tools service as blocking calls over NServiceBus. Most methods follow one pattern:
 * wrap the request in a method-specific message and call the request-reply SendAsync helper with
 * the result, request-wrapper and response-wrapper types. They then block on Result until the
 * reply arrives or the timeout passes. The timeout is toolsConfig.Timeout in milliseconds, unless
 * a caller gives RunPowerShellFunction its own. StartPowerShellFunction and DeleteArchivedProject
 * skip the bus helper and go through the events publisher, so they return without waiting for any
 * outcome.
 */
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Interfaces;
using IEventsPublisher = PoweredBy.MigrationInterface.Events.IEventsPublisher;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using NServiceBus;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using PoweredBy.Common.Requests;
using PoweredBy.MigrationInterface.Events;
using PoweredBy.MigrationInterface.NServiceBus.Events;
using System;
using System.Collections.Generic;

namespace PoweredBy.MigrationInterface.NServiceBus
{
    public class ToolsServiceClient : IToolsService
    {
        private readonly IBus bus;
        private readonly IToolsServiceConfig toolsConfig;
        private readonly IEventsPublisher _eventsPublisher;

        /// <summary>
        /// All three dependencies are required. A null argument fails construction with
        /// ArgumentNullException instead of a NullReferenceException on a later call.
        /// </summary>
        public ToolsServiceClient(IBus bus, IToolsServiceConfig toolsConfig, IEventsPublisher eventsPublisher)
        {
            this.bus = bus ?? throw new ArgumentNullException(nameof(bus));
            this.toolsConfig = toolsConfig ?? throw new ArgumentNullException(nameof(toolsConfig));
            this._eventsPublisher = eventsPublisher ?? throw new ArgumentNullException(nameof(eventsPublisher));
        }
        public ActionResult<DeleteMigrationHistoryResult> ClearHistory(ClearHistoryRequest request)
        {
            // Reading Result blocks the calling thread until the reply arrives. If the task
            // faults, the error surfaces wrapped in an AggregateException. Every method below that
            // ends in Result behaves the same way.
            return this.bus.SendAsync<ActionResult<DeleteMigrationHistoryResult>, ClearHistoryRequestWrapper, ClearHistoryResponseWrapper>(
                                   new ClearHistoryRequestWrapper
                                   {
                                       Request = request
                                   },
                                   this.toolsConfig.Timeout).Result;
        }

        /// <summary>
        /// The four token-cache methods and the two mapping methods take the same
        /// DomainToolsRequest. They differ only in the wrapper pair, and NServiceBus routes by
        /// message type, so that pair decides which handler receives the request.
        /// </summary>
        public ActionResult<bool> ClearCacheGoogleToken(DomainToolsRequest request)
        {
            return this.bus.SendAsync<ActionResult<bool>, ClearCacheGoogleTokenRequestWrapper, ClearCacheGoogleTokenResponseWrapper>(
                                                     new ClearCacheGoogleTokenRequestWrapper
                                                     {
                                                         Request = request
                                                     },
                                                     this.toolsConfig.Timeout).Result;
        }

        public ActionResult<bool> ClearCacheOffice365Token(DomainToolsRequest request)
        {
            return this.bus.SendAsync<ActionResult<bool>, ClearCacheMicrosoftOfficeRequestWrapper, ClearCacheMicrosoftOfficeResponseWrapper>(
                                                                       new ClearCacheMicrosoftOfficeRequestWrapper
                                                                       {
                                                                           Request = request
                                                                       },
                                                                       this.toolsConfig.Timeout).Result;
        }

        public ActionResult<bool> ClearCacheDropboxToken(DomainToolsRequest request)
        {
            return this.bus.SendAsync<ActionResult<bool>, ClearCacheDropboxRequestWrapper, ClearCacheDropboxResponseWrapper>(
                                                                     new ClearCacheDropboxRequestWrapper
                                                                     {
                                                                         Request = request
                                                                     },
                                                                     this.toolsConfig.Timeout).Result;
        }

        public ActionResult<bool> ClearCacheBoxToken(DomainToolsRequest request)
        {
            return this.bus.SendAsync<ActionResult<bool>, ClearCacheBoxRequestWrapper, ClearCacheBoxResponseWrapper>(
                                                                  new ClearCacheBoxRequestWrapper
                                                                  {
                                                                      Request = request
                                                                  },
                                                                  this.toolsConfig.Timeout).Result;
        }

        public ActionResult<bool> ClearGoogleDriveMappings(DomainToolsRequest request)
        {
            return this.bus.SendAsync<ActionResult<bool>, ClearGoogleDriveMappingsRequestWrapper, ClearGoogleDriveMappingsResponseWrapper>(
                                                                          new ClearGoogleDriveMappingsRequestWrapper
                                                                          {
                                                                              Request = request
                                                                          },
                                                                          this.toolsConfig.Timeout).Result;
        }

        public ActionResult<bool> ClearGoogleVaultMappings(DomainToolsRequest request)
        {
            return this.bus.SendAsync<ActionResult<bool>, ClearGoogleVaultMappingsRequestWrapper, ClearGoogleVaultMappingsResponseWrapper>(
                new ClearGoogleVaultMappingsRequestWrapper
                {
                    Request = request
                },
                this.toolsConfig.Timeout).Result;
        }

        /// <summary>
        /// Takes the broader BaseToolsRequest rather than DomainToolsRequest, and the reply's
        /// payload is a list of strings.
        /// </summary>
        public ActionResult<List<string>> GetImapFolders(BaseToolsRequest request)
        {
            return this.bus.SendAsync<ActionResult<List<string>>, GetImapFoldersRequestWrapper, GetImapFoldersResponseWrapper>(
                new GetImapFoldersRequestWrapper
                {
                    Request = request
                },
                this.toolsConfig.Timeout).Result;

        }


        /// <summary>
        /// Pairs with CheckImportMigrationState. Both return ImportMigrationItemsState, the first
        /// from the import request and the second looked up by configuration id.
        /// </summary>
        public ActionResult<ImportMigrationItemsState> RunImportMigrationItems(ImportMigrationItemsFromSourceRequest request)

        {
            return this.bus.SendAsync<ActionResult<ImportMigrationItemsState>, ImportMigrationItemsFromSourceRequestWrapper,
                ImportMigrationItemsFromSourceResponseWrapper>(new ImportMigrationItemsFromSourceRequestWrapper
                                                                   {
                                                                       Request = request
                                                                   }, this.toolsConfig.Timeout).Result;
        }

        public ActionResult<ImportMigrationItemsState> CheckImportMigrationState(string configurationId)
        {
            // Only the configuration id string is sent, held directly by the wrapper rather than
            // inside a request object.
            return this.bus.SendAsync<ActionResult<ImportMigrationItemsState>, CheckImportMigrationStateRequestWrapper,
                CheckImportMigrationStateResponseWrapper>(new CheckImportMigrationStateRequestWrapper()
                                                              {
                                                                  ConfigurationId = configurationId
                                                              }, this.toolsConfig.Timeout).Result;

        }

        public ActionResult<PowerShellReturnOutput> RunPowerShellScript(ExecutePowershellParametersDto parameters)
        {
            // Always uses the configured timeout. RunPowerShellFunction below is the only method
            // here that lets a caller override it.
            return this.bus.SendAsync<ActionResult<PowerShellReturnOutput>, RunPowerShellScriptRequestWrapper,
                RunPowerShellScriptResponseWrapper>(new RunPowerShellScriptRequestWrapper()
                                                                      {
                                                                          Request = parameters
                                                                      }, this.toolsConfig.Timeout).Result;
        }
        public ActionResult<PowerShellReturnOutput> RunPowerShellFunction(PowerShellFunctionContext context, TimeSpan? timeout = null)
        {
            // A supplied TimeSpan replaces the configured timeout after conversion to whole
            // milliseconds. For example, 2.5 minutes gives 150000, and the int cast drops
            // fractions of a millisecond. Passing null keeps toolsConfig.Timeout, which is 120000
            // with ToolsServiceConfig.
            return this.bus.SendAsync<ActionResult<PowerShellReturnOutput>, RunPowerShellFunctionRequestWrapper,
                RunPowerShellFunctionResponseWrapper>(new RunPowerShellFunctionRequestWrapper()
                {
                    Context = context
                }, timeout.HasValue ? (int)timeout.Value.TotalMilliseconds : this.toolsConfig.Timeout).Result;
        }

        public ActionResult<PowerShellReturnOutput> StartPowerShellFunction(StartPowerShellFunction startPowerShellFunction)
        {
            // Publishes an event and does not wait for the function to run.
            this._eventsPublisher.PublishStartPowerShellFunction(startPowerShellFunction);
            // The returned result is newly constructed and carries no output from the function,
            // only the default state of a new ActionResult.
            return new ActionResult<PowerShellReturnOutput>();
        }

        public void DeleteArchivedProject(DeleteArchivedProjectEvent deleteArchivedProjectEvent)
        {
            // Works like StartPowerShellFunction: the deletion is published as an event and
            // nothing comes back to the caller.
            this._eventsPublisher.DeleteArchivedProject(deleteArchivedProjectEvent);
        }
    }
}

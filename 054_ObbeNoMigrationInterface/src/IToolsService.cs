/*
 * Declares maintenance tools that each return an ActionResult wrapper instead of a bare value.
 * They clear migration history, cached tokens for Google, Office 365, Dropbox and Box, and Google
 * Drive and Vault mappings. They also list IMAP folders, import migration items, and run
 * PowerShell scripts or functions. DeleteArchivedProject alone returns nothing.
 */
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using PoweredBy.Common.Requests;
using PoweredBy.MigrationInterface.NServiceBus.Events;
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.MigrationInterface.NServiceBus.PowerShell;

namespace PoweredBy.MigrationInterface
{
    public interface IToolsService
    {
        ActionResult<DeleteMigrationHistoryResult> ClearHistory(ClearHistoryRequest request);
        
        ActionResult<bool> ClearCacheGoogleToken(DomainToolsRequest request);
        
        ActionResult<bool> ClearCacheOffice365Token(DomainToolsRequest request);

        ActionResult<bool> ClearCacheDropboxToken(DomainToolsRequest request);

        ActionResult<bool> ClearCacheBoxToken(DomainToolsRequest request);
        
        ActionResult<bool> ClearGoogleDriveMappings(DomainToolsRequest request);
        
        ActionResult<bool> ClearGoogleVaultMappings(DomainToolsRequest request);
        
        ActionResult<List<string>> GetImapFolders(BaseToolsRequest request);
        
        ActionResult<ImportMigrationItemsState> RunImportMigrationItems(ImportMigrationItemsFromSourceRequest request);

        /// <summary>
        /// Polls an import started by RunImportMigrationItems; both return
        /// ImportMigrationItemsState, and the configuration id here is passed as a string.
        /// </summary>
        ActionResult<ImportMigrationItemsState> CheckImportMigrationState(string configurationId);

        ActionResult<PowerShellReturnOutput> RunPowerShellScript(ExecutePowershellParametersDto parameters);

        /// <summary>
        /// timeout defaults to null, which leaves the limit to the implementation.
        /// </summary>
        ActionResult<PowerShellReturnOutput> RunPowerShellFunction(PowerShellFunctionContext context, TimeSpan? timeout = null);
        /// <summary>
        /// Takes the same StartPowerShellFunction message that
        /// IEventsPublisher.PublishStartPowerShellFunction sends.
        /// </summary>
        ActionResult<PowerShellReturnOutput> StartPowerShellFunction(StartPowerShellFunction startPowerShellFunction);
        void DeleteArchivedProject(DeleteArchivedProjectEvent deleteArchivedProjectEvent);
    }
}

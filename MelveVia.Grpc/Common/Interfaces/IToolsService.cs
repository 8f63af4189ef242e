using MelveVia.Grpc.Common.Models.Events;
using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Core;
using MelveVia.Grpc.Common.Models.Events;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Maintenance tools that the migration service runs for the web portal (clear history and
    /// caches, IMAP folders, import of migration items, PowerShell, clean-up).
    /// </summary>
    public interface IToolsService
    {
        ActionResult<DeleteMigrationHistoryResult> ClearHistory(ClearHistoryRequest request);
        ActionResult<bool> ClearCacheGoogleToken(DomainToolsRequest request);
        ActionResult<bool> ClearCacheOffice365Token(DomainToolsRequest request);
        ActionResult<bool> ClearCacheDropboxToken(DomainToolsRequest request);
        ActionResult<bool> ClearCacheBoxToken(DomainToolsRequest request);
        EnableCentralisedLoggingResponse EnableCentralisedLogging(EnableCentralisedLoggingRequest request);
        ActionResult<bool> ClearGoogleDriveMappings(DomainToolsRequest request);
        ActionResult<bool> ClearGoogleVaultMappings(DomainToolsRequest request);
        ActionResult<List<string>> GetImapFolders(BaseToolsRequest request);
        ActionResult<ImportMigrationItemsState> RunImportMigrationItems(ImportMigrationItemsFromSourceRequest request);
        ActionResult<ImportMigrationItemsState> CheckImportMigrationState(string configurationId);
        void CancelImportMigrationItems(string configurationId);
        ActionResult<PowerShellReturnOutput> RunPowerShellScript(ExecutePowershellParametersDto data);
        ActionResult<PowerShellReturnOutput> StartPowerShellFunction(StartPowerShellFunction request);
        ActionResult<PowerShellReturnOutput> RunPowerShellFunction(PowerShellFunctionContext context, TimeSpan? timeout = null);
        ActionResult<bool> ClearConnectionDropboxTokens(ClearConnectionDropboxTokensRequest request);
        void DeleteArchivedProject(DeleteArchivedProjectEvent deleteArchivedProjectEvent);
        void DeleteConfigBatch(DeleteConfigBatchEvent request);
        void DeleteMigrationReport(DeleteMigrationReportRequest request);
        ActionResult<DeleteGoogleSpaceResult> DeleteGoogleSpaces(DeleteGoogleSpaceRequest googleSpaceRequest);
        /// <summary>Starts the export of a project's migration history (Redis to SQLite) on the primary.</summary>
        void ExportMigrationHistory(ExportMigrationHistoryRequest request);
        /// <summary>
        /// Stores the delegated Microsoft Graph token that the portal obtained for the migration,
        /// under the key of the given parameters, where the migration's token manager reads it.
        /// </summary>
        void RefreshDelegatedAccessToken(Configuration migration, string token, mireza.Migration.Core.OAuth.Microsoft.ObtainGraphAccessTokenParametersDelegated parameters, Guid userId);
    }
}

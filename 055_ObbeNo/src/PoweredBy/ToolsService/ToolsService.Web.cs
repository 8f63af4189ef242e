using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using mireza.Common.DI;
using mireza.Migration.Core;
using mireza.Migration.Core.OAuth.Microsoft;
using Newtonsoft.Json;

namespace PoweredBy.ToolsService;

/// <summary>
/// The tools the web portal's project page calls that hand on to the primary service or to the
/// engine's token store.
/// </summary>
public partial class ToolsService
{
    /// <summary>
    /// The tools run in the primary service's process; the export is the primary's own
    /// (ExportMigrationHistoryFromRedisToSqlite), which also keeps the state the portal polls.
    /// </summary>
    public void ExportMigrationHistory(ExportMigrationHistoryRequest request)
    {
        ThrowIf.Argument.IsNull(request, nameof(request));
        var primary = DIProvider.Resolve<IPrimaryMigrationService>()
            ?? throw new InvalidOperationException("The migration history can only be exported by the primary migration service");
        Logger.Info("Export of the migration history of project {0} requested by customer {1}", request.ProjectId, request.CustomerId);
        primary.ExportMigrationHistoryFromRedisToSqlite(request);
    }

    /// <summary>
    /// Stores the token (the Graph token response as JSON) under the key of the parameters, so the
    /// migration's delegated token requests find it and renew it from its refresh token.
    /// </summary>
    public void RefreshDelegatedAccessToken(Configuration migration, string token, ObtainGraphAccessTokenParametersDelegated parameters, Guid userId)
    {
        ThrowIf.Argument.IsNull(migration, nameof(migration));
        ThrowIf.Argument.IsEmpty(token, nameof(token));
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));
        var graphToken = JsonConvert.DeserializeObject<MicrosoftGraphToken>(token);
        MicrosoftGraphTokenHelper.OAuth2TokenSave(migration, parameters.BuildKey(), graphToken);
        Logger.Info("Delegated access token stored for tenant {0} by user {1}", parameters.Tenant, userId);
    }
}

/*
 * Blocks a migration while a previous one for the same configuration is still active. It does this
 * by asking the primary migration service over gRPC for the current process state; the validator
 * context is not used.
 */
using System;
using System.Threading.Tasks;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Domain.MigrationValidation.Interfaces;

namespace PoweredBy.Domain.MigrationValidation.Validators;

public class MigrationStateValidator : IMigrationStateValidator
{
    private readonly IPrimaryMigrationServiceClient _primaryMigrationServiceClient;

    public MigrationStateValidator(IGrpcClientsFactory grpcClientsFactory)
    {
        // The client is built once, in the constructor, and reused for every validation this
        // instance performs.
        _primaryMigrationServiceClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient(false);
    }

    public async Task<MigrationValidationResult> ValidateAsync(Guid configurationId, ValidatorContext context)
    {
        var migrationState = await GetCurrentMigrationStateAsync(configurationId);
        
        // Any state outside these four passes, so a further active state would need its own check
        // here to block a new migration.
        if (migrationState == MigrationProcessState.Running || 
            migrationState == MigrationProcessState.Stopping ||
            migrationState == MigrationProcessState.PauseRequested || 
            migrationState == MigrationProcessState.Paused)
        {
            return new MigrationValidationResult
            {
                IsSuccess = false,
                ErrorCode = MigrationValidationErrorCode.PREVIOUS_MIGRATION_IN_PROGRESS
            };
        }

        return new MigrationValidationResult { IsSuccess = true };
    }
    
    private async Task<MigrationProcessState> GetCurrentMigrationStateAsync(Guid configurationId)
    {
        // The Guid is sent in its default string form, the 36-character hyphenated text. An
        // exception from the remote call is not caught, so it escapes from ValidateAsync rather
        // than becoming a failed result.
        var migrationState = await _primaryMigrationServiceClient.GetMigrationProcessState(configurationId.ToString());
        
        return migrationState;
    }
}

/*
 * Fails validation when the primary migration service reports an active migration for the
 * configuration. The service client is built once from the gRPC client factory, and each call
 * fetches the current process state for the configuration id.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Common.Extensions;
using PoweredBy.Domain.MigrationValidation.Interfaces;

namespace PoweredBy.Domain.MigrationValidation.Validators;

public class MigrationStateValidator<T> : IMigrationStateValidator<T>
    where T : BaseMigrationValidationParameters, IConfigurationIdValidationParameter
{
    private readonly IPrimaryMigrationServiceClient _primaryMigrationServiceClient;

    public MigrationStateValidator(IGrpcClientsFactory grpcClientsFactory)
    {
        ThrowIf.Argument.IsNull(grpcClientsFactory, nameof(grpcClientsFactory));
        // Built here once and reused for every validation this instance performs.
        _primaryMigrationServiceClient = grpcClientsFactory.BuildPrimaryMigrationServiceClient();
    }

    public async Task<MigrationValidationResult> ValidateAsync(T parameters, ValidatorContext context)
    {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));
        var configId = parameters.ConfigurationId;

        // Check if a migration is currently active
        var state = await GetProcessState(configId);

        // Which states count as active is decided by the IsMigrationActive extension; any such
        // state yields PREVIOUS_MIGRATION_IN_PROGRESS.
        if (state.IsMigrationActive())
        {
            return new MigrationValidationResult
            {
                IsSuccess = false,
                ErrorCode = MigrationValidationErrorCode.PREVIOUS_MIGRATION_IN_PROGRESS
            };
        }

        return new MigrationValidationResult { IsSuccess = true };
    }

    private async Task<MigrationProcessState> GetProcessState(Guid configurationId)
    {
        // The service takes the configuration id as a string, so the Guid is passed in its default
        // hyphenated form.
        return await _primaryMigrationServiceClient.GetMigrationProcessState(configurationId.ToString());
    }
}

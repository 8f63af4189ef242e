/*
 * Fails validation with MIGRATION_ALREADY_SCHEDULED when the scheduling repository already holds a
 * record for the configuration id, and succeeds otherwise.
 */
using mireza.Common;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.MigrationValidation.Interfaces;

namespace PoweredBy.Domain.MigrationValidation.Validators;

public class MigrationSchedulingValidator<T> : IMigrationSchedulingValidator<T>
    where T : BaseMigrationValidationParameters, IConfigurationIdValidationParameter
{
    private readonly IMigrationSchedulingRepository _migrationSchedulingRepository;

    public MigrationSchedulingValidator(IMigrationSchedulingRepository migrationSchedulingRepository)
    {
        // The repository is required at construction.
        _migrationSchedulingRepository = migrationSchedulingRepository ??
                                         throw new ArgumentNullException(nameof(migrationSchedulingRepository));
    }

    public Task<MigrationValidationResult> ValidateAsync(T parameters, ValidatorContext context)
    {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));
        var configurationId = parameters.ConfigurationId;

        // Any non-null record counts as existing scheduling, whatever its contents; the repository
        // call is synchronous and its outcome is wrapped in a completed task.
        var existingScheduling = _migrationSchedulingRepository.Get(configurationId);

        if (existingScheduling != null)
        {
            return Task.FromResult(new MigrationValidationResult
            {
                IsSuccess = false,
                ErrorCode = MigrationValidationErrorCode.MIGRATION_ALREADY_SCHEDULED
            });
        }

        return Task.FromResult(new MigrationValidationResult { IsSuccess = true });
    }
}

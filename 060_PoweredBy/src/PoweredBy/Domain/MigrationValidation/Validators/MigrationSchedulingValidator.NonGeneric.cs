/*
 * Blocks a migration when a scheduling record already exists for the configuration. The repository
 * lookup alone decides: any non-null record gives a failed result with
 * MIGRATION_ALREADY_SCHEDULED, and no record gives success. The validator context is not read.
 */
using System;
using System.Threading.Tasks;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.MigrationValidation.Interfaces;
namespace PoweredBy.Domain.MigrationValidation.Validators;

public class MigrationSchedulingValidator : IMigrationSchedulingValidator
{
    private readonly IMigrationSchedulingRepository _migrationSchedulingRepository;

    public MigrationSchedulingValidator(IMigrationSchedulingRepository migrationSchedulingRepository)
        => _migrationSchedulingRepository = migrationSchedulingRepository;

    public Task<MigrationValidationResult> ValidateAsync(Guid configurationId, ValidatorContext context)
        => _migrationSchedulingRepository.Get(configurationId) is not null
             ? Task.FromResult(new MigrationValidationResult
               {
                   IsSuccess = false,
                   ErrorCode = MigrationValidationErrorCode.MIGRATION_ALREADY_SCHEDULED
               })
             : Task.FromResult(new MigrationValidationResult { IsSuccess = true });
}

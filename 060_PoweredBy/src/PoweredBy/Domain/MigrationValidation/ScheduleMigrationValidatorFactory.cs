/*
 * Assembles the checks run before a migration schedule extract is created. Licence, items and
 * state validators typed for ScheduleMigrationValidationParameters are injected once, and each
 * BuildValidator call appends them to a new sequence wrapped in a
 * MigrationScheduleExtractValidator. Unlike the start path, that validator runs every check, keeps
 * the first failure's error code and merges the Data of all failures, keeping the first value for
 * a repeated key.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.MigrationValidation.Interfaces;

namespace PoweredBy.Domain.MigrationValidation;

/// <summary>
/// Helper for generating instances of <see cref="MigrationScheduleExtractValidator"/>
/// </summary>
public class ScheduleMigrationValidatorFactory : IMigrationValidatorFactory<IMigrationScheduleExtractValidator>
{
    private readonly IMigrationLicenceValidator<ScheduleMigrationValidationParameters> _migrationLicenceValidator;
    private readonly IMigrationItemsValidator<ScheduleMigrationValidationParameters> _migrationItemsValidator;
    private readonly IMigrationStateValidator<ScheduleMigrationValidationParameters> _migrationStateValidator;

    /// <summary>
    /// All three dependencies are required; a null one throws with its parameter name before any
    /// validator can be built.
    /// </summary>
    public ScheduleMigrationValidatorFactory(IMigrationLicenceValidator<ScheduleMigrationValidationParameters> migrationLicenceValidator, IMigrationItemsValidator<ScheduleMigrationValidationParameters> migrationItemsValidator, IMigrationStateValidator<ScheduleMigrationValidationParameters> migrationStateValidator)
    {
        _migrationLicenceValidator = migrationLicenceValidator ?? throw new ArgumentNullException(nameof(migrationLicenceValidator)); 
        _migrationItemsValidator = migrationItemsValidator ?? throw new ArgumentNullException(nameof(migrationItemsValidator)); 
        _migrationStateValidator = migrationStateValidator ?? throw new ArgumentNullException(nameof(migrationStateValidator)); 
    }

    /// <summary>
    /// Builds the <see cref="MigrationScheduleExtractValidator"/> instance and returns it to the caller to use it
    /// </summary>
    public IMigrationScheduleExtractValidator BuildValidator()
    {
        var validators = new ValidatorsOrderedSequence<ScheduleMigrationValidationParameters>();
        // Licence is appended first, so its error code wins when a later check also fails, while
        // Data from every failing check is still merged.
        validators.AppendValidator(_migrationLicenceValidator);
        validators.AppendValidator(_migrationItemsValidator);
        validators.AppendValidator(_migrationStateValidator);
        return new MigrationScheduleExtractValidator(validators);
    }
}

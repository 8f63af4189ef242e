/*
 * Assembles the chain of checks run before a migration is started. Eight validators, each typed
 * for MigrationValidationParameters, are injected once and kept in fields. Each BuildValidator
 * call appends them to a fresh ValidatorsOrderedSequence and wraps it in a new
 * MigrationStartValidator, so every built validator reuses the same injected instances. The start
 * validator runs with one ValidatorContext per call and returns the first failing result, so the
 * append order decides which error code a caller sees when several checks would fail.
 */
using PoweredBy.Domain.MigrationValidation.Interfaces;

namespace PoweredBy.Domain.MigrationValidation;

/// <summary>
/// Helper for generating instances of <see cref="MigrationStartValidator"/>
/// </summary>
public class MigrationValidatorFactory : IMigrationValidatorFactory<IMigrationStartValidator>
{
    /// <summary>
    /// These instances live as long as the factory and are shared by every start validator it
    /// builds.
    /// </summary>
    private readonly IMigrationSchedulingValidator<MigrationValidationParameters> _migrationSchedulingValidator;
    private readonly IMigrationStateValidator<MigrationValidationParameters> _migrationStateValidator;
    private readonly IMigrationLicenceValidator<MigrationValidationParameters> _migrationLicenceValidator;
    private readonly IMigrationVolumeCapValidator<MigrationValidationParameters> _migrationVolumeCapValidator;
    private readonly IMigrationPlatformSettingsValidator<MigrationValidationParameters> _migrationPlatformSettingsValidator;
    private readonly IMigrationItemsValidator<MigrationValidationParameters> _migrationItemsValidator;
    private readonly IMigrationCoExistenceValidator<MigrationValidationParameters> _migrationCoExistenceValidator;
    private readonly IMigrationRetryFailedItemsValidator<MigrationValidationParameters> _migrationRetryFailedItemsValidator;

    // The ctor is primarily used for unit tests as we have 8 sub-validators that could be configured in different orders resulting in similar tests being written multiple times
    public MigrationValidatorFactory(IMigrationSchedulingValidator<MigrationValidationParameters> migrationSchedulingValidator, IMigrationStateValidator<MigrationValidationParameters> migrationStateValidator,
        IMigrationLicenceValidator<MigrationValidationParameters> migrationLicenceValidator, IMigrationVolumeCapValidator<MigrationValidationParameters> migrationVolumeCapValidator, IMigrationPlatformSettingsValidator<MigrationValidationParameters> migrationPlatformSettingsValidator, IMigrationItemsValidator<MigrationValidationParameters> migrationItemsValidator, IMigrationCoExistenceValidator<MigrationValidationParameters> migrationCoExistenceValidator, IMigrationRetryFailedItemsValidator<MigrationValidationParameters> migrationRetryFailedItemsValidator)
    {
        // Each dependency is null-checked here, so BuildValidator never appends a null validator;
        // a missing one fails at construction, naming its parameter.
        _migrationSchedulingValidator = migrationSchedulingValidator ?? throw new ArgumentNullException(nameof(migrationSchedulingValidator)); 
        _migrationStateValidator = migrationStateValidator ?? throw new ArgumentNullException(nameof(migrationStateValidator)); 
        _migrationLicenceValidator = migrationLicenceValidator ?? throw new ArgumentNullException(nameof(migrationLicenceValidator)); 
        _migrationVolumeCapValidator = migrationVolumeCapValidator ?? throw new ArgumentNullException(nameof(migrationVolumeCapValidator)); 
        _migrationPlatformSettingsValidator = migrationPlatformSettingsValidator ?? throw new ArgumentNullException(nameof(migrationPlatformSettingsValidator));
        _migrationItemsValidator = migrationItemsValidator ?? throw new ArgumentNullException(nameof(migrationItemsValidator));
        _migrationCoExistenceValidator = migrationCoExistenceValidator ?? throw new ArgumentNullException(nameof(migrationCoExistenceValidator));
        _migrationRetryFailedItemsValidator = migrationRetryFailedItemsValidator ?? throw new ArgumentNullException(nameof(migrationRetryFailedItemsValidator));
    }

    /// <summary>
    /// Builds the <see cref="MigrationStartValidator"/> instance and returns it to the caller to use it
    /// </summary>
    public IMigrationStartValidator BuildValidator()
    {
        // A new sequence is created on each call, so two built validators never share one list.
        var validators = new ValidatorsOrderedSequence<MigrationValidationParameters>();
        // MigrationStartValidator returns the first failing result it enumerates from this
        // sequence, so these lines set precedence: a configuration failing both the scheduling and
        // state checks reports only the scheduling error code. Volume cap sits after items here,
        // unlike in the constructor's parameter order.
        validators.AppendValidator(_migrationSchedulingValidator);
        validators.AppendValidator(_migrationStateValidator);
        // With licence ahead of items, volume cap and coexistence, a MigrationLicenseValidator in
        // this slot caches the configuration object under CONFIGURATION_OBJECT, unless an earlier
        // validator already has. The later validators shown in this document then reuse it from
        // the shared context.
        validators.AppendValidator(_migrationLicenceValidator);
        validators.AppendValidator(_migrationPlatformSettingsValidator);
        validators.AppendValidator(_migrationItemsValidator);
        validators.AppendValidator(_migrationVolumeCapValidator);
        validators.AppendValidator(_migrationCoExistenceValidator);
        validators.AppendValidator(_migrationRetryFailedItemsValidator);
        return new MigrationStartValidator(validators);
    }
}

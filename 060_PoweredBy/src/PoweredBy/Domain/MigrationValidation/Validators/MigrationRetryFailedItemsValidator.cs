/*
 * Blocks a retry of failed items when the retry guard for the configuration refuses it, and passes
 * every other migration mode without further checks. For a retry, a guard is created from the
 * configuration id and asked whether the retry may run. Any denial reason it gives is turned into
 * a matching validation error code.
 */
using PoweredBy.Domain.MigrationValidation.Interfaces;
using PoweredBy.Domain.RetryFailedItems;

namespace PoweredBy.Domain.MigrationValidation.Validators;

public class MigrationRetryFailedItemsValidator<T> : IMigrationRetryFailedItemsValidator<T>
    where T : BaseMigrationValidationParameters, IConfigurationIdValidationParameter, IMigrationModeValidationParameter
{
    private readonly IRetryFailedItemsGuardFactory _guardFactory;

    public MigrationRetryFailedItemsValidator(IRetryFailedItemsGuardFactory guardFactory)
    {
        _guardFactory = guardFactory ?? throw new ArgumentNullException(nameof(guardFactory));
    }

    /// <inheritdoc />
    public async Task<MigrationValidationResult> ValidateAsync(T parameters, ValidatorContext context)
    {
        // Only RestartFailedItems is checked; every other mode succeeds without creating a guard.
        if (parameters.MigrationMode != MigrationMode.RestartFailedItems)
        {
            return new MigrationValidationResult { IsSuccess = true };
        }

        var guard = await _guardFactory.CreateAsync(parameters.ConfigurationId);

        // The guard reports its refusal through the out reason, which is used only when
        // CanRetryMigration returns false.
        if (!guard.CanRetryMigration(out var denialReason))
        {
            return new MigrationValidationResult
            {
                IsSuccess = false,
                ErrorCode = MapDenialReasonToErrorCode(denialReason)
            };
        }

        return new MigrationValidationResult { IsSuccess = true };
    }

    /// <summary>
    /// Maps each of the six denial reasons one to one onto an error code; a reason with no arm
    /// throws ArgumentOutOfRangeException instead of falling back to a default code.
    /// </summary>
    private MigrationValidationErrorCode MapDenialReasonToErrorCode(
        RetryFailedItemsGuard.MigrationRetryDenialReason denialReason)
    {
        return denialReason switch
        {
            RetryFailedItemsGuard.MigrationRetryDenialReason.FeatureDisabled =>
                MigrationValidationErrorCode.MIGRATION_RETRY_FEATURE_DISABLED,

            RetryFailedItemsGuard.MigrationRetryDenialReason.MigrationNotCompleted =>
                MigrationValidationErrorCode.MIGRATION_RETRY_MIGRATION_NOT_COMPLETED,

            RetryFailedItemsGuard.MigrationRetryDenialReason.MigrationSettingsChanged =>
                MigrationValidationErrorCode.MIGRATION_RETRY_SETTINGS_CHANGED,

            RetryFailedItemsGuard.MigrationRetryDenialReason.PlatformNotSupported =>
                MigrationValidationErrorCode.MIGRATION_RETRY_PLATFORM_NOT_SUPPORTED,

            RetryFailedItemsGuard.MigrationRetryDenialReason.NoFailedItems =>
                MigrationValidationErrorCode.MIGRATION_RETRY_NO_FAILED_ITEMS,

            RetryFailedItemsGuard.MigrationRetryDenialReason.NoFailedItemsEnabled =>
                MigrationValidationErrorCode.MIGRATION_RETRY_NO_FAILED_ITEMS_ENABLED,

            _ => throw new ArgumentOutOfRangeException(nameof(denialReason), denialReason, null)
        };
    }
}

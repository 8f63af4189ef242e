namespace PoweredBy.Domain.MigrationValidation.Interfaces;

/// <summary>
/// Validator step that checks a retry of failed items is allowed.
/// </summary>
public interface IMigrationRetryFailedItemsValidator<in T> : IMigrationValidator<T> where T : BaseMigrationValidationParameters
{
}

namespace PoweredBy.Domain.MigrationValidation.Interfaces;

/// <summary>
/// Validator step that checks the configuration has migration items to run.
/// </summary>
public interface IMigrationItemsValidator<in T> : IMigrationValidator<T> where T : BaseMigrationValidationParameters
{
}

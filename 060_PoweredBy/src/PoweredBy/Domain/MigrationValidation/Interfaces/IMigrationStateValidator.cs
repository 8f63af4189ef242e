namespace PoweredBy.Domain.MigrationValidation.Interfaces;

/// <summary>
/// Validator step that checks the migration is in a state that allows the requested start.
/// </summary>
public interface IMigrationStateValidator<in T> : IMigrationValidator<T> where T : BaseMigrationValidationParameters
{
}

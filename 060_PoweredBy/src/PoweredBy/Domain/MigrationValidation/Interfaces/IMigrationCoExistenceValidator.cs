namespace PoweredBy.Domain.MigrationValidation.Interfaces;

/// <summary>
/// Validator step that checks no co-existence process blocks the migration.
/// </summary>
public interface IMigrationCoExistenceValidator<in T> : IMigrationValidator<T> where T : BaseMigrationValidationParameters
{
}

namespace PoweredBy.Domain.MigrationValidation.Interfaces;

/// <summary>
/// Validator step that checks the project licence allows the migration.
/// </summary>
public interface IMigrationLicenceValidator<in T> : IMigrationValidator<T> where T : BaseMigrationValidationParameters
{
}

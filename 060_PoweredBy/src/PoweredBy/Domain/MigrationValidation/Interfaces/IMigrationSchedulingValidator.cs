namespace PoweredBy.Domain.MigrationValidation.Interfaces;

/// <summary>
/// Validator step that checks no schedule conflicts with the start.
/// </summary>
public interface IMigrationSchedulingValidator<in T> : IMigrationValidator<T> where T : BaseMigrationValidationParameters
{
}

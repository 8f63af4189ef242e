namespace PoweredBy.Domain.MigrationValidation.Interfaces;

/// <summary>
/// Validator step that checks the licensed volume cap is not exceeded.
/// </summary>
public interface IMigrationVolumeCapValidator<in T> : IMigrationValidator<T> where T : BaseMigrationValidationParameters
{
}

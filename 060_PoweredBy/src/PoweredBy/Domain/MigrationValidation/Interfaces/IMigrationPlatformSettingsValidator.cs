namespace PoweredBy.Domain.MigrationValidation.Interfaces;

/// <summary>
/// Validator step that checks the platform settings of the configuration are valid.
/// </summary>
public interface IMigrationPlatformSettingsValidator<in T> : IMigrationValidator<T> where T : BaseMigrationValidationParameters
{
}

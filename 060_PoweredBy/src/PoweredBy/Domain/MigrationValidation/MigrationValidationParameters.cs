using mireza.Migration.Core;
using PoweredBy.Domain.MigrationValidation.Interfaces;

namespace PoweredBy.Domain.MigrationValidation;

/// <summary>
///     Validation parameters that are required for the MigrationStartValidator to fully validate the state
/// </summary>
public class MigrationValidationParameters : BaseMigrationValidationParameters, IConfigurationIdValidationParameter, IMigrationModeValidationParameter
{
    /// <summary>
    /// Configuration identifier used to validate the migration.
    /// </summary>
    public required Guid ConfigurationId { get; init; }
    
    /// <summary>
    /// Migration mode being used for validation.
    /// </summary>
    public required MigrationMode MigrationMode { get; init; }
}

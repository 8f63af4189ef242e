using mireza.Migration.Core;
using PoweredBy.Domain.MigrationValidation.Interfaces;

namespace PoweredBy.Domain.MigrationValidation;

/// <summary>
///     Validation parameters that are required for the MigrationStartValidator to fully validate the state
/// </summary>
public class ScheduleMigrationValidationParameters : BaseMigrationValidationParameters
    , IConfigurationIdValidationParameter
{
    /// <summary>
    ///  Id of the configuration the user is about to create a schedule for
    /// </summary>
    public required Guid ConfigurationId { get; init; }
}

using System.Threading.Tasks;

namespace PoweredBy.Domain.MigrationValidation.Interfaces;

/// <summary>
/// Interface for validating migration schedule extraction.
/// Provides a comprehensive validation workflow for checking if a migration schedule
/// can be extracted based on license, volume caps, migration items, and other parameters.
/// </summary>
public interface IMigrationScheduleExtractValidator
{
    /// <summary>
    /// Validates migration schedule extraction including license, volume caps, and migration mode-specific checks.
    /// </summary>
    /// <param name="parameters">Parameters containing all necessary data for validation including items and migration mode</param>
    Task<MigrationValidationResult> ValidateMigrationScheduleExtract(ScheduleMigrationValidationParameters parameters);
}

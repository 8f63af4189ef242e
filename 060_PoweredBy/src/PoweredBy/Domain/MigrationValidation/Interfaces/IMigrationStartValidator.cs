/*
 * Declares asynchronous validation run before a migration starts, returning a validation result.
 */
using System.Threading.Tasks;

namespace PoweredBy.Domain.MigrationValidation.Interfaces;

public interface IMigrationStartValidator
{
    Task<MigrationValidationResult> ValidateMigrationStart(MigrationValidationParameters parameters);
}

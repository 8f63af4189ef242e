/*
 * Marks validation parameters that carry a migration mode settable only at creation.
 */
namespace PoweredBy.Domain.MigrationValidation
{
    public interface IMigrationModeValidationParameter
    {
        MigrationMode MigrationMode { get; init; }
    }
}

/*
 * Declares a factory that builds the start and schedule-extract migration validators.
 */
namespace PoweredBy.Domain.MigrationValidation.Interfaces
{
    public interface IMigrationValidatorFactory
    {
        IMigrationStartValidator BuildMigrationStartValidator();

        IMigrationScheduleExtractValidator BuildMigrationScheduleExtractValidator();
    }
}

/*
 * Builds a validator; covariant in T, so a factory of a derived type converts to one of its base.
 */
namespace PoweredBy.Domain.MigrationValidation.Interfaces;

public interface IMigrationValidatorFactory<out T>
{
    T BuildValidator();
}

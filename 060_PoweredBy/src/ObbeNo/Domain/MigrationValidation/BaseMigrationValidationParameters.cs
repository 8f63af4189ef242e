/*
 * Empty abstract base that migration validation parameter types derive from; it holds no state.
 */
namespace PoweredBy.Domain.MigrationValidation;

public abstract class BaseMigrationValidationParameters
{
    protected BaseMigrationValidationParameters()
    {
    }
}

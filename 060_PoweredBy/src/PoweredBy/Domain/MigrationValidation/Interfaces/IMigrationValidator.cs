/*
 * One async validator step; contravariant in T, so a validator for base parameters also serves
 * derived parameters.
 */
using System.Threading.Tasks;

namespace PoweredBy.Domain.MigrationValidation.Interfaces;

public interface IMigrationValidator<in T> where T : BaseMigrationValidationParameters
{
    Task<MigrationValidationResult> ValidateAsync(T parameters, ValidatorContext context);
}

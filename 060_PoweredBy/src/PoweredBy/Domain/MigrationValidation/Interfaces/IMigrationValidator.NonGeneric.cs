/*
 * Declares a validator that checks one configuration, sharing state through a context.
 */
using System;
using System.Threading.Tasks;

namespace PoweredBy.Domain.MigrationValidation.Interfaces
{
    public interface IMigrationValidator
    {
        Task<MigrationValidationResult> ValidateAsync(Guid configurationId, ValidatorContext context);
    }
}

/*
 * Marks validation parameters that carry a configuration id settable only at creation.
 */
using System;

namespace PoweredBy.Domain.MigrationValidation
{
    public interface IConfigurationIdValidationParameter
    {
        Guid ConfigurationId { get; init; }
    }
}

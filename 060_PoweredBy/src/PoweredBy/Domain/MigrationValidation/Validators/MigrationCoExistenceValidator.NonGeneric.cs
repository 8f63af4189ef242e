using mireza.Migration.Core;

using Microsoft.Extensions.Logging;

using PoweredBy.Domain.CoExistence;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.MigrationValidation.Interfaces;

namespace PoweredBy.Domain.MigrationValidation.Validators;

/// <summary>
/// Specialized validator for co-existence migration checks.
/// Handles validation of migrations that require coordination between source and target domains.
/// </summary>
public class MigrationCoExistenceValidator : IMigrationCoExistenceValidator
{
    private readonly IOfficeCoExistenceUtils _officeCoExistenceUtils;
    private readonly IConfigurationProvider _configurationProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="MigrationCoExistenceValidator"/> class.
    /// </summary>
    /// <param name="officeCoExistenceUtils">Service for managing co-existence scenarios.</param>
    /// <param name="configurationProvider">The configuration provider for retrieving configuration snapshots.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown when <paramref name="officeCoExistenceUtils"/> or <paramref name="configurationProvider"/> is <see langword="null"/>.
    /// </exception>
    public MigrationCoExistenceValidator(
        IOfficeCoExistenceUtils officeCoExistenceUtils,
        IConfigurationProvider configurationProvider)
    {
        _officeCoExistenceUtils = officeCoExistenceUtils ?? throw new ArgumentNullException(nameof(officeCoExistenceUtils));
        _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
    }

    /// <summary>
    /// Validates whether the migration can proceed based on co-existence status.
    /// </summary>
    /// <param name="configurationId">The unique identifier of the migration configuration to validate.</param>
    /// <param name="context">The validation runner instance containing validation context and cached data.</param>
    /// <returns>A <see cref="MigrationValidationResult"/> indicating whether the migration can proceed.</returns>
    public Task<MigrationValidationResult> ValidateAsync(
        Guid configurationId,
        ValidatorContext? context)
    {
        // The configuration is cached in the shared context so later validators in the same run
        // reuse one snapshot. Without a context, or when the cached value is null, it is loaded
        // directly.
        var configuration = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_OBJECT,
            () => _configurationProvider.GetConfiguration(configurationId)) ?? _configurationProvider.GetConfiguration(configurationId);

        // Only configurations where co-existence applies are checked; all others pass.
        if (_officeCoExistenceUtils.CoExistenceAvailable(configuration))
        {
            // The id is built from the export and import domains, so it identifies the domain
            // pair, not this configuration.
            var coExistenceId = _officeCoExistenceUtils.BuildCoExistenceId(configuration.ExportDomain, configuration.ImportDomain);
            // The run is blocked while co-existence is running for the same domain pair.
            if (_officeCoExistenceUtils.IsCoExistenceInProgress(coExistenceId))
            {
                return Task.FromResult(new MigrationValidationResult
                {
                    IsSuccess = false,
                    ErrorCode = MigrationValidationErrorCode.CO_EXISTENCE_IN_PROGRESS
                });
            }
        }

        // Passes when co-existence does not apply or is not in progress.
        return Task.FromResult(new MigrationValidationResult { IsSuccess = true });
    }
}

using mireza.Migration.Core;

using Microsoft.Extensions.Logging;

using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.MigrationValidation.Interfaces;
using PoweredBy.Domain.UsersExport;

namespace PoweredBy.Domain.MigrationValidation.Validators;

/// <summary>
/// Service for validating direct migration items availability and duplicate items.
/// </summary>
public class MigrationItemsValidator : IMigrationItemsValidator
{
    private readonly IUserManager _userManager;
    private readonly IConfigurationProvider _configurationProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="MigrationItemsValidator"/> class.
    /// </summary>
    /// <param name="userManager">The user manager service.</param>
    /// <param name="configurationProvider">The configuration provider for retrieving configuration snapshots.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown when userManager or <paramref name="configurationProvider"/> is null.
    /// </exception>
    public MigrationItemsValidator(
        IUserManager userManager,
        IConfigurationProvider configurationProvider)
    {
        _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
        _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
    }


    /// <summary>
    /// Validates that the configuration has migration items and checks for duplicates if not allowed.
    /// </summary>
    /// <param name="configurationId">The unique identifier of the migration configuration to validate.</param>
    /// <param name="context">The validation runner instance containing validation context and cached data.</param>
    /// <returns>A validation result indicating success or failure with appropriate error details.</returns>
    public Task<MigrationValidationResult> ValidateAsync(
        Guid configurationId,
        ValidatorContext? context)
    {
        // Shares the cached configuration with other validators through the context key; without a
        // context it is loaded directly.
        var configuration = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_OBJECT,
            () => _configurationProvider.GetConfiguration(configurationId)) ?? _configurationProvider.GetConfiguration(configurationId);

        // CSV upload configurations skip the item checks entirely and always pass.
        if (configuration.MigrationPlatform == MigrationPlatformExport.CSVUpload)
        {
            return Task.FromResult(new MigrationValidationResult { IsSuccess = true });
        }

        // Items and duplicates come from one call, so both checks see the same data.
        var migrationItemsValidationResult = _userManager.ValidateMigrationItems(configurationId);

        // An empty item list fails before duplicates are considered.
        if (!migrationItemsValidationResult.HasItemsToMigrate)
        {
            return Task.FromResult(new MigrationValidationResult
            {
                IsSuccess = false,
                ErrorCode = MigrationValidationErrorCode.MIGRATION_ITEMS_EMPTY
            });
        }

        // Duplicates only fail a run when the configuration does not allow multiple sources;
        // otherwise they are accepted.
        if (!configuration.IsMultipleSourceAllowed && migrationItemsValidationResult.DuplicateItems.Any())
        {
            // The duplicate items are returned in Data under the "DuplicateItems" key so the
            // caller can show which items clash.
            var duplicateItems = migrationItemsValidationResult.DuplicateItems;
            return Task.FromResult(new MigrationValidationResult
            {
                IsSuccess = false,
                ErrorCode = MigrationValidationErrorCode.MIGRATION_ITEMS_DUPLICATES,
                Data = new Dictionary<string, object>
                {
                    { "DuplicateItems", duplicateItems }
                }
            });
        }

        return Task.FromResult(new MigrationValidationResult { IsSuccess = true });
    }
}

/*
 * Checks that a configuration has migration items that can actually be run. Configurations whose
 * MigrationPlatform is FileSystem pass at once. Otherwise IUserManager reports whether there are
 * items and which are duplicates, and the item list is scanned for blank names. The first failing
 * check returns its error code, with the blank-name count or the duplicate list in Data. The
 * configuration comes from the shared ValidatorContext cache when one is available.
 */
using mireza.Common;
using mireza.Migration.Core;
using PoweredBy.Common.Constants;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.MigrationValidation.Interfaces;
using PoweredBy.Domain.UsersExport;

namespace PoweredBy.Domain.MigrationValidation.Validators;

public class MigrationItemsValidator<T> : IMigrationItemsValidator<T> where T : BaseMigrationValidationParameters, IConfigurationIdValidationParameter
{
    private readonly IUserManager _userManager;
    private readonly IConfigurationProvider _configurationProvider;

    public MigrationItemsValidator(IUserManager userManager, IConfigurationProvider configurationProvider)
    {
        _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
        _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
    }

    public Task<MigrationValidationResult> ValidateAsync(T parameters, ValidatorContext context)
    {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));
        var configurationId = parameters.ConfigurationId;
        
        var configuration = context?.GetOrAdd(ValidatorContextKey.CONFIGURATION_OBJECT, () =>
                                _configurationProvider.GetConfiguration(configurationId)) 
                            ?? _configurationProvider.GetConfiguration(configurationId);
        // This return comes before every IUserManager call, so file-system exports are never
        // checked for empty, unnamed or duplicate items.
        if (configuration.MigrationPlatform == MigrationPlatformExport.FileSystem)
        {
            return Task.FromResult(new MigrationValidationResult { IsSuccess = true });
        }
        
        var itemsResult = _userManager.ValidateMigrationItems(configurationId);

        if (!itemsResult.HasItemsToMigrate) return Task.FromResult(new MigrationValidationResult
         {
             IsSuccess        = false,
             ErrorCode        = MigrationValidationErrorCode.MIGRATION_ITEMS_EMPTY,
         });

         // Only items with Migrate set are counted, and an item counts once even if both names are
         // blank. For example, with three items of which two are marked Migrate and one has
         // ImportName " ", the count is 1 and the failure carries missingCount 1.
         var nameMissingCount = _userManager.GetConfigurationMigrationItems(configurationId)
             .Count(item => item.Migrate && (string.IsNullOrWhiteSpace(item.ExportName) || string.IsNullOrWhiteSpace(item.ImportName)));

         if (nameMissingCount > 0) return Task.FromResult(new MigrationValidationResult
         {
             IsSuccess        = false,
             ErrorCode        = MigrationValidationErrorCode.MIGRATION_ITEMS_BLANK_NAMES,
             Data = new()
             {
                 { "missingCount", nameMissingCount },
             }
         });
         
         // Duplicates fail only when IsMultipleSourceAllowed is false, and only after the empty
         // and blank-name checks have passed. The DuplicateItems collection itself is placed in
         // Data.
         if (configuration.IsMultipleSourceAllowed is false &&  itemsResult.DuplicateItems.Any())
         {
             var duplicateItemsNames = itemsResult.DuplicateItems;
             return Task.FromResult(new MigrationValidationResult
             {
                 IsSuccess = false,
                 ErrorCode = MigrationValidationErrorCode.MIGRATION_ITEMS_DUPLICATES,
                 Data = new()
                 {
                     { "DuplicatedItems", duplicateItemsNames }
                 }
             });
         }

        return Task.FromResult(new MigrationValidationResult { IsSuccess = true });
    }
}

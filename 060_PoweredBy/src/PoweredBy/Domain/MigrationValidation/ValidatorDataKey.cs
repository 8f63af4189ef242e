/*
 * Holds string constants naming validator data entries: volume cap sizes, duplicate and blank-name
 * items, and invalid settings errors, each a lowercase verbatim literal.
 */
namespace PoweredBy.Domain.MigrationValidation;

public static class ValidatorDataKey
{
    public const string VOLUME_CAP_SIZE = @"volume_cap_size";
    public const string VOLUME_CAP_CURRENT_SIZE = @"volume_cap_current_size";
    public const string MIGRATION_DUPLICATE_ITEMS = @"migration_duplicate_items";
    public const string MIGRATION_BLANK_NAME_ITEMS_COUNT = @"migration_blank_name_items_count";
    public const string MIGRATION_INVALID_SETTINGS_VALIDATION_ERRORS = @"migration_invalid_settings_validation_errors";
}

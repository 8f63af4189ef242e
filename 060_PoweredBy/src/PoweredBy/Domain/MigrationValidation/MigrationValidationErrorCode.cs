/*
 * Gives each migration validation failure a stable numeric code, grouped by category: license,
 * migration state, volume cap, migration items, infrastructure and retry.
 */
namespace PoweredBy.Domain.MigrationValidation;

/// <summary>
/// Enumeration of error codes for migration validation failures.
/// Codes are organized by category in 1000-step increments to allow for future expansion.
/// </summary>
public enum MigrationValidationErrorCode
{
    #region License Validation Errors (1000-1099)
    /// <summary>
    /// Codes start one above the category base, so the base itself is unused: the license codes run
    /// 1001 to 1004, and LICENSE_EXPIRED is 1004.
    /// </summary>
    LICENSE_UNAVAILABLE = 1001,
    LICENSE_INVALID_FOR_DESTINATION_DOMAIN = 1002,
    LICENSE_INVALID_FOR_PLATFORMS = 1003,
    LICENSE_EXPIRED = 1004,
    #endregion

    #region Migration State Validation Errors (2000-2099)
    /// <summary>
    /// Every value is explicit, so reordering members never changes a code; only editing a number
    /// does.
    /// </summary>
    PREVIOUS_MIGRATION_IN_PROGRESS = 2001,
    MIGRATION_ALREADY_SCHEDULED = 2002,
    #endregion

    #region Volume Cap Validation Errors (3000-3099)
    VOLUME_CAP_EXCEEDED = 3001,
    VOLUME_CAP_REQUEST_FAILED = 3002,
    #endregion

    #region Migration Items Validation Errors (4000-4099)
    MIGRATION_ITEMS_EMPTY = 4001,
    MIGRATION_ITEMS_DUPLICATES = 4002,
    MIGRATION_ITEMS_BLANK_NAMES = 4003,
    #endregion

    #region Infrastructure Validation Errors (5000-5099)
    CO_EXISTENCE_IN_PROGRESS = 5001,
    PLATFORM_SETTINGS_INVALID = 6001,
    #endregion

    #region Migration Retry Validation Errors (7000-7099)
    /// <summary>
    /// Retry codes 7001 to 7007 are consecutive, so the next retry code would be 7008, still inside
    /// 7000-7099.
    /// </summary>
    MIGRATION_RETRY_FAILED_ITEMS_NOT_AVAILABLE = 7001,
    MIGRATION_RETRY_FEATURE_DISABLED = 7002,
    MIGRATION_RETRY_MIGRATION_NOT_COMPLETED = 7003,
    MIGRATION_RETRY_SETTINGS_CHANGED = 7004,
    MIGRATION_RETRY_PLATFORM_NOT_SUPPORTED = 7005,
    MIGRATION_RETRY_NO_FAILED_ITEMS = 7006,
    MIGRATION_RETRY_NO_FAILED_ITEMS_ENABLED = 7007
    #endregion
}

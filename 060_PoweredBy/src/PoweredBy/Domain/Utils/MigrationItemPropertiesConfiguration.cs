/*
 * Holds static, read-only lookup tables that map migration item columns to boolean flags per
 * source or destination platform, to pairs of user-type lists, and to source columns by name.
 */
using mireza.Migration.Core;
using PoweredBy.Domain.Platforms;

namespace PoweredBy.Domain.Utils;

public static partial class MigrationItemPropertiesConfiguration
{
    private static readonly Dictionary<SourcePlatform, Dictionary<MigrationItemColumnName, bool>>
        CONFIGURATIONS_BY_SOURCE;

    private static readonly Dictionary<DestinationPlatform, Dictionary<MigrationItemColumnName, bool>>
        CONFIGURATIONS_BY_DESTINATION;

    /// <summary>
    /// Each column maps to a pair of nullable user-type lists, so either list may be null.
    /// </summary>
    private static readonly Dictionary<MigrationItemColumnName, Tuple<List<UserType>?, List<UserType>?>> SOURCE_USER_TYPES;

    private static readonly Dictionary<string, SourceColumn?> DESTINATION_COLUMN_MIGRATION_PROPERTY;
}

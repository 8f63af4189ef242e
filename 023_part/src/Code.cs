using mireza.Migration.Core;

/// <summary>
/// The result codes of an item result (ItemResult.Code) that the report reads: the created, the
/// updated (already existing) and the warning results.
/// </summary>
internal enum Code
{
    /// <summary>
    /// The item was created in the target.
    /// </summary>
    Created = ItemResult.RESULT_SUCCESS,

    /// <summary>
    /// The item already existed in the target and was updated.
    /// </summary>
    Updated = ItemResult.RESULT_SUCCESS_EXISTS,

    /// <summary>
    /// The item was migrated with a warning.
    /// </summary>
    Warning = ItemResult.RESULT_WARNING
}

/// <summary>
/// Outcome of one migrated item as its code is stored in the Code column of the results store
/// (ItemResult.Code); MigrationResultsForm filters the entries of a detail level by these codes.
/// </summary>
internal enum ItemResultCode
{
    Success = mireza.Migration.Core.ItemResult.RESULT_SUCCESS,
    Failed = mireza.Migration.Core.ItemResult.RESULT_FAILURE,
    RetryFailed = mireza.Migration.Core.ItemResult.RESULT_FAILURE_EXISTS
}

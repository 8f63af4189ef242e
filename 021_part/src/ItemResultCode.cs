/// <summary>
/// Outcome of one migrated item as its name is stored in the Code column of the results store;
/// MigrationResultsForm filters the entries of a detail level by these names.
/// </summary>
internal enum ItemResultCode
{
    Success,
    Failed,
    RetryFailed
}

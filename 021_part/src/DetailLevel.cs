/// <summary>
/// How much of a user's item results the results window shows: the whole list (Basic), the list
/// with every column (Extended), the formatted report (Formatted), or only the items of one outcome
/// (Error, Warning, Success), which MigrationResultsForm filters by ItemResultCode.
/// </summary>
internal enum DetailLevel
{
    Basic,
    Extended,
    Formatted,
    Error,
    Warning,
    Success
}

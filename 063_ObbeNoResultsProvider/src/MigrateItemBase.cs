namespace PoweredBy.ResultsProvider
{
    /// <summary>
    /// Column names shared by the per-migration item result tables ([dbo].[PW#&lt;table&gt;]) that
    /// ResultsService queries: Status holds the MigrationResultType of the row (NULL counts as
    /// Current).
    /// </summary>
    public abstract class MigrateItemBase
    {
        public const string FieldNameStatus = "[Status]";
    }
}

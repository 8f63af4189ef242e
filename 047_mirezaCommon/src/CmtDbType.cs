namespace mireza.Common
{
    /// <summary>
    /// Unknown keeps its integer value: members added after it (PostgreSql) come last.
    /// </summary>
    public enum CmtDbType
    {
        Sqlite,
        SqlServer,
        Unknown,
        PostgreSql
    }  
}

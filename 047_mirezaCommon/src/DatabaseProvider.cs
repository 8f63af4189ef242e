namespace mireza.Common
{
    /// <summary>
    /// The database an installation (or a connection factory) uses: SQL Server, PostgreSQL, or no
    /// SQL database (data kept in memory). The later names are the ones other callers give the
    /// same servers.
    /// </summary>
    public enum DatabaseProvider
    {
        MsSql,
        PostgreSql,
        InMemoryNoSql,

        MSSQL = MsSql,
        SqlServer = MsSql,
        PostgreSQL = PostgreSql,
        Postgre = PostgreSql,
        PgSql = PostgreSql
    }
}

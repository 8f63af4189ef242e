namespace mireza.Common.Database
{
    public static class DbQueries
    {
        public const string GET_ENTRIES_QUERY = "SELECT {0},{1} FROM {2} WHERE {3}=@value";
        public const string GET_ALL_ENTRIES_QUERY = "SELECT {0} FROM {1}";
        public const string GET_ENTRIES_BY_PARAMETER_QUERY = "SELECT {0} FROM {1} WHERE {2}=@value1 ORDER BY {2}";
        public const string GET_ENTRIES_BY_PARAMETERS_QUERY = "SELECT {0} FROM {1} WHERE {2}=@value1 AND {3}=@value2 ORDER BY {2}";
        public const string GET_ENTRIES_BY_PARAMETERS_OR_QUERY = "SELECT {0} FROM {1}  WHERE ({2}=@value1) AND ({3}=@value2 OR {4}=@value3) ORDER BY {2}";
        public const string GET_ENTRIES_BY_PARAMETERS_NOT_QUERY = "SELECT {0} FROM {1} WHERE ({2}=@value1) AND ({3}<>@value2 AND {4}<>@value3) ORDER BY {2}";
        public const string GET_PARTIAL_MAIL_ENTRY_QUERY = "SELECT Id, InternalSubject, InternalDate FROM InternalMailMessage WHERE Id=@value";
        public const string DELETE_QUERY = "DELETE FROM {0} WHERE {1}=@value";
        public const string LOAD_ROW_QUERY = "SELECT * FROM {0} WHERE {1}=@value";
        public const string LOAD_SPECIFIED_VALUES_QUERY = "SELECT {0} FROM {1} WHERE {2}=@value";
        public const string LOAD_SINGLE_VALUE_QUERY = "SELECT {0} FROM {1} WHERE {2}=@constraint";

        public const string DROP_TABLE_QUERY = "DROP TABLE {0}";
        public const string ALTER_TABLE_QUERY = "ALTER TABLE {0} ADD {1}";
        public const string HAS_RECORD_QUERY = "SELECT 1 from {0} WHERE {1}=@{1}";

        /// <summary>
        /// Ends right after SET, so the caller appends the column assignments and any following
        /// clauses.
        /// </summary>
        public const string UPDATE_PARTIAL_QUERY = "UPDATE {0} SET ";
        /// <summary>
        /// Column Name on table Users yields index Name_Users_Index; both DROP_INDEX forms rebuild
        /// that same name from the same two arguments.
        /// </summary>
        public const string CREATE_SINGLE_COLUMN_INDEX = "CREATE INDEX {0}_{1}_Index ON {1} ({0});";   // param0= column name,  param1=table name
        public const string CREATE_MULTI_COLUMN_INDEX = "CREATE INDEX {0}_{1}_Index ON {1} ({2});";   // param0=  SQL-Server: column param1= table, param2=column names

        public static class Sql
        {
            public const string TRUNCATE_TABLE_QUERY = "TRUNCATE TABLE {0}";
            public const string TABLE_INFO_QUERY = "SELECT * FROM INFORMATION_SCHEMA.TABLES where table_name = '{0}'";
            public const string COLUMN_INFO_QUERY = "SELECT column_name,* FROM INFORMATION_SCHEMA.COLUMNS where table_name = '{0}'";
            public const string DROP_DATABASE_IF_EXISTS_QUERY = "if exists(select * from sys.databases where name = '{0}') drop database {0}";
            /// <summary>
            /// Creates the database only when absent, then turns AUTO_CLOSE off on it; an existing
            /// database is left unchanged.
            /// </summary>
            public const string CREATE_DATABASE_IF_NOT_EXIST_QUERY = "IF NOT EXISTS(SELECT * FROM sys.databases WHERE NAME = '{0}') BEGIN CREATE DATABASE {0}; ALTER DATABASE [{0}] SET AUTO_CLOSE OFF; END";
            public const string DROP_INDEX = "DROP INDEX {0}_{1}_Index ON {1};";
            public const string INSERT_WITH_ALLOW_UPDATE_QUERY = "SET TRANSACTION ISOLATION LEVEL READ COMMITTED;\r\n" +
                                                                 "BEGIN TRANSACTION;\r\n" +
                                                                 "UPDATE {0} SET {1} WHERE {2}=@constraint1;\r\n" +
                                                                 "IF @@ROWCOUNT = 0\r\n" +
                                                                 "BEGIN\r\n" +
                                                                 "   INSERT INTO {0} ({3}) VALUES ({4});\r\n" +
                                                                 "END\r\n" +
                                                                 "COMMIT TRANSACTION;";
            public const string INSERT_QUERY = "SET TRANSACTION ISOLATION LEVEL READ COMMITTED;\r\n" +
                                               "BEGIN TRANSACTION;\r\n" +
                                               "IF NOT EXISTS (SELECT {1} FROM {0} WHERE {1} = @constraint1)\r\n" +
                                               "BEGIN\r\n" +
                                               "\tINSERT INTO {0} ({2}) VALUES({3});\r\n" +
                                               "END\r\n"+
                                               "COMMIT TRANSACTION;";

            /// <summary>
            /// Totals rows across user tables: is_ms_shipped = 0 drops system tables, and index_id
            /// 0 or 1 keeps only heap or clustered-index partitions, so no row is counted again per
            /// nonclustered index.
            /// </summary>
            public const string TABLES_ROW_COUNT = "SELECT SUM(x.RowCnt) AS TotalRows\r\n" +
                                                   "FROM\r\n" +
                                                   "(\r\n" +
                                                   "    SELECT sc.name +'.'+ ta.name TableName\r\n" +
                                                   "    , SUM(pa.rows) RowCnt\r\n" +
                                                   "    FROM sys.tables ta\r\n" +
                                                   "    INNER JOIN sys.partitions pa\r\n" +
                                                   "    ON pa.OBJECT_ID = ta.OBJECT_ID\r\n" +
                                                   "    INNER JOIN sys.schemas sc\r\n" +
                                                   "    ON ta.schema_id = sc.schema_id\r\n" +
                                                   "    WHERE ta.is_ms_shipped = 0 AND pa.index_id IN (1,0)\r\n" +
                                                   "    GROUP BY sc.name,ta.name \r\n" +
                                                   ") x";
        }

        public static class Sqlite
        {
            /// <summary>
            /// SQLite has no TRUNCATE, so emptying a table uses an unconditioned DELETE.
            /// </summary>
            public const string DELETE_FROM_TABLE_QUERY = "DELETE FROM {0}";
            public const string PRAGMA_TABLE_INFO_QUERY = "PRAGMA table_info('{0}')";
            public const string INSERT_OR_REPLACE_QUERY = "INSERT OR REPLACE INTO {0} ({1}) VALUES ({2})"; //0 = table to save to, 1 = field names, 2=@VALUES for each field {0},...
            public const string DROP_INDEX = "DROP INDEX {0}_{1}_Index;";
            public const string TABLE_NAMES = "SELECT name FROM sqlite_master WHERE type='table'";
        }
    }
}

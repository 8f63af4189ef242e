using System.Runtime.Serialization;

namespace mireza.Common.Database
{
    /// <summary>
    /// Templates are filled with string.Format; only the @-named values are bound as parameters, so
    /// table and column names go straight into the text.
    /// </summary>
    public static class DbQueries
    {
        /// <summary>
        /// First two parameters are column names, third is the table name, and fourth is the field in the where clause
        /// </summary>
        public const string GET_ENTRIES_QUERY = "SELECT {0},{1} FROM {2} WHERE {3}=@value";
        /// <summary>
        /// First parameter is the column names (comma separated), second is the table name
        /// </summary>
        public const string GET_ALL_ENTRIES_QUERY = "SELECT {0} FROM {1}";
        /// <summary>
        /// First Parameter is column name, second is table name, and third is the parameter
        /// </summary>
        public const string GET_ENTRIES_BY_PARAMETER_QUERY = "SELECT {0} FROM {1} WHERE {2}=@value1 ORDER BY {2}";
        /// <summary>
        /// First Parameter is column name, second is table name, the third and fourth are the parameters
        /// </summary>
        public const string GET_ENTRIES_BY_PARAMETERS_QUERY = "SELECT {0} FROM {1} WHERE {2}=@value1 AND {3}=@value2 ORDER BY {2}";
        /// <summary>
        ///  First Parameter is column name, second is table name, the following field cols, and the last 3 parameters are the comparison values 
        /// </summary>
        public const string GET_ENTRIES_BY_PARAMETERS_OR_QUERY = "SELECT {0} FROM {1}  WHERE ({2}=@value1) AND ({3}=@value2 OR {4}=@value3) ORDER BY {2}";
        /// <summary>
        ///  First Parameter is column name, second is table name, the following field cols, and the last 3 parameters are the comparison values 
        /// </summary>
        public const string GET_ENTRIES_BY_PARAMETERS_NOT_QUERY = "SELECT {0} FROM {1} WHERE ({2}=@value1) AND ({3}<>@value2 AND {4}<>@value3) ORDER BY {2}";
        /// <summary>
        /// The parameter is the ID of the row in the table. Returns the ID, subject, and date
        /// </summary>
        public const string GET_PARTIAL_MAIL_ENTRY_QUERY = "SELECT Id, InternalSubject, InternalDate FROM InternalMailMessage WHERE Id=@value";
        /// <summary>
        /// This is the base of a query to delete a particular entry in a table.
        /// First string is the table name, second is the parameter to delete by
        /// </summary>
        public const string DELETE_QUERY = "DELETE FROM {0} WHERE {1}=@value";
        public const string LOAD_ROW_QUERY = "SELECT * FROM {0} WHERE {1}=@value";
        public const string LOAD_SINGLE_VALUE_QUERY = "SELECT {0} FROM {1} WHERE {2}=@constraint";
        public const string DROP_TABLE_QUERY = "DROP TABLE {0}";
        public const string ALTER_TABLE_QUERY = "ALTER TABLE {0} ADD {1}";
        public const string HAS_RECORD_QUERY = "SELECT 1 from {0} WHERE {1}=@{1}";
        /// <summary>
        /// Only the head of an update; the caller appends the SET list and any WHERE clause.
        /// </summary>
        public const string UPDATE_PARTIAL_QUERY = "UPDATE {0} SET ";
        /// <summary>
        /// First placeholder is the column, second the table, so the index name reads
        /// column_table_Index; Sql.DROP_INDEX and Sqlite.DROP_INDEX rebuild the same name.
        /// </summary>
        public const string CREATE_SINGLE_COLUMN_INDEX = "CREATE INDEX {0}_{1}_Index ON {1} ({0});";
        /// <summary>
        /// Named from the first two placeholders like the single-column index; the third holds the
        /// comma separated column list.
        /// </summary>
        public const string CREATE_MULTI_COLUMN_INDEX = "CREATE INDEX {0}_{1}_Index ON {1} ({2});";


        /// <summary>
        /// Queries that rely on SQL Server system views and T-SQL syntax.
        /// </summary>
        public static class Sql
        {
            public const string TRUNCATE_TABLE_QUERY = "TRUNCATE TABLE {0}";
            public const string TABLE_INFO_QUERY = "SELECT * FROM INFORMATION_SCHEMA.TABLES where table_name = '{0}'";
            public const string COLUMN_INFO_QUERY = "SELECT column_name,* FROM INFORMATION_SCHEMA.COLUMNS where table_name = '{0}'";
            /// <summary>
            /// The name appears both quoted and bare, so it has to be valid as a string literal and
            /// as an identifier.
            /// </summary>
            public const string DROP_DATABASE_IF_EXISTS_QUERY = "if exists(select * from sys.databases where name = '{0}') drop database {0}";
            /// <summary>
            /// AUTO_CLOSE is turned off only when the database is created here; an existing
            /// database is left untouched.
            /// </summary>
            public const string CREATE_DATABASE_IF_NOT_EXIST_QUERY = "IF NOT EXISTS(SELECT * FROM sys.databases WHERE NAME = '{0}') BEGIN CREATE DATABASE {0}; ALTER DATABASE [{0}] SET AUTO_CLOSE OFF; END";
            public const string DROP_INDEX = "DROP INDEX {0}_{1}_Index ON {1};";

            /// <summary>
            /// Tries the update first and inserts only when no row matched, so an existing key is
            /// overwritten instead of duplicated.
            /// </summary>
            public const string INSERT_WITH_ALLOW_UPDATE_QUERY = "SET TRANSACTION ISOLATION LEVEL READ COMMITTED;\r\n" +
                "BEGIN TRANSACTION;\r\n" +
                "UPDATE {0} SET {1} WHERE {2}=@constraint1;\r\n" +
                "IF @@ROWCOUNT = 0\r\n" +
                "BEGIN\r\n" +
                "   INSERT INTO {0} ({3}) VALUES ({4});\r\n" +
                "END\r\n" +
                "COMMIT TRANSACTION;";

            /// <summary>
            /// Unlike the update variant, an existing row with the same key is left unchanged and
            /// nothing is inserted.
            /// </summary>
            public const string INSERT_QUERY = "SET TRANSACTION ISOLATION LEVEL READ COMMITTED;\r\n" +
                "BEGIN TRANSACTION;\r\n" +
                "IF NOT EXISTS (SELECT {1} FROM {0} WHERE {1} = @constraint1)\r\n" +
                "BEGIN\r\n" +
                "\tINSERT INTO {0} ({2}) VALUES({3});\r\n" +
                "END\r\n" +
                "COMMIT TRANSACTION;";

            /// <summary>
            /// Index ids 0 and 1 are the heap or clustered index, so each row is counted once;
            /// system-shipped tables are left out.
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
        /// <summary>
        /// All queries specific to SQLite will be stored here
        /// </summary>
        public static class Sqlite
        {
            /// <summary>
            /// Stands in for TRUNCATE, which SQLite lacks.
            /// </summary>
            public const string DELETE_FROM_TABLE_QUERY = "DELETE FROM {0}";
            public const string PRAGMA_TABLE_INFO_QUERY = "PRAGMA table_info('{0}')";
            /// <summary>
            /// First table name, second col names, third col values
            /// </summary>
            public const string INSERT_OR_REPLACE_QUERY = "INSERT OR REPLACE INTO {0} ({1}) VALUES ({2})";
            /// <summary>
            /// SQLite index names are unique per database, so no table clause is needed.
            /// </summary>
            public const string DROP_INDEX = "DROP INDEX {0}_{1}_Index;";
            public const string TABLE_NAMES = "SELECT name FROM sqlite_master WHERE type='table'";
        }


    }
    [DataContract]
    public enum SortDirection
    {
        [EnumMember]
        Asc,
        [EnumMember]
        Desc
    }
}

// Stand-in for System.Data.SQLite: a connection that hands every call on to Mono.Data.Sqlite.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteConnection : DbConnection, ICloneable
    {
        internal readonly SqliteConnection Inner;

        public SQLiteConnection()
        {
            Inner = new SqliteConnection();
            Inner.StateChange += (s, e) => OnStateChange(e);
        }

        public SQLiteConnection(string connectionString) : this()
        {
            ConnectionString = connectionString;
        }

        public SQLiteConnection(SQLiteConnection connection) : this(connection.ConnectionString)
        {
        }

        public static void ClearAllPools() => SqliteConnection.ClearAllPools();

        public static void ClearPool(SQLiteConnection connection) => SqliteConnection.ClearPool(connection.Inner);

        public static void CreateFile(string databaseFileName) => SqliteConnection.CreateFile(databaseFileName);

        public override string ConnectionString
        {
            get => Inner.ConnectionString;
            set => Inner.ConnectionString = value;
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override int ConnectionTimeout => Inner.ConnectionTimeout;

        // The product's per-application folders are made by its installer on Windows; here the
        // database file's folder is made when the first connection opens it.
        public override void Open() => SQLiteException.Wrap(() =>
        {
            var folder = Path.GetDirectoryName(new SqliteConnectionStringBuilder(Inner.ConnectionString).DataSource ?? string.Empty);
            if (!string.IsNullOrEmpty(folder) && !folder.Contains("?")) Directory.CreateDirectory(folder);
            Inner.Open();
        });
        public override void Close() => Inner.Close();
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public void ChangePassword(string newPassword) => SQLiteException.Wrap(() => Inner.ChangePassword(newPassword));
        public void SetPassword(string password) => Inner.SetPassword(password);

        public new SQLiteTransaction BeginTransaction() => (SQLiteTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
        public new SQLiteTransaction BeginTransaction(IsolationLevel isolationLevel) => (SQLiteTransaction)BeginDbTransaction(isolationLevel);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            var level = isolationLevel == IsolationLevel.Unspecified ? IsolationLevel.Serializable : isolationLevel;
            return SQLiteException.Wrap(() => new SQLiteTransaction(this, Inner.BeginTransaction(level)));
        }

        public new SQLiteCommand CreateCommand() => new SQLiteCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();

        public override DataTable GetSchema() => Inner.GetSchema();
        public override DataTable GetSchema(string collectionName) => Inner.GetSchema(collectionName);
        public override DataTable GetSchema(string collectionName, string[] restrictionValues) => Inner.GetSchema(collectionName, restrictionValues);

        public object Clone() => new SQLiteConnection(this);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}

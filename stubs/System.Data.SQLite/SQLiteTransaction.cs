// Stand-in for System.Data.SQLite: a transaction that hands on to Mono.Data.Sqlite's.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteTransaction : DbTransaction
    {
        private readonly SQLiteConnection _connection;
        internal readonly SqliteTransaction Inner;

        internal SQLiteTransaction(SQLiteConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        public new SQLiteConnection Connection => _connection;
        protected override DbConnection DbConnection => _connection;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        public override void Commit() => SQLiteException.Wrap(() => Inner.Commit());
        public override void Rollback() => SQLiteException.Wrap(() => Inner.Rollback());

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}

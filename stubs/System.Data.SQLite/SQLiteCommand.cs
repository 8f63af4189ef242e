// Stand-in for System.Data.SQLite: a command that hands on to Mono.Data.Sqlite's when it runs.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteCommand : DbCommand, ICloneable
    {
        private readonly SqliteCommand _inner = new SqliteCommand();
        private readonly SQLiteParameterCollection _parameters = new SQLiteParameterCollection();
        private SQLiteConnection _connection;
        private SQLiteTransaction _transaction;

        public SQLiteCommand()
        {
        }

        public SQLiteCommand(string commandText) => CommandText = commandText;

        public SQLiteCommand(SQLiteConnection connection) => Connection = connection;

        public SQLiteCommand(string commandText, SQLiteConnection connection) : this(commandText) => Connection = connection;

        public SQLiteCommand(string commandText, SQLiteConnection connection, SQLiteTransaction transaction) : this(commandText, connection) => Transaction = transaction;

        public override string CommandText
        {
            get => _inner.CommandText;
            set => _inner.CommandText = value;
        }

        public override int CommandTimeout
        {
            get => _inner.CommandTimeout;
            set => _inner.CommandTimeout = value;
        }

        public override CommandType CommandType
        {
            get => _inner.CommandType;
            set => _inner.CommandType = value;
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource
        {
            get => _inner.UpdatedRowSource;
            set => _inner.UpdatedRowSource = value;
        }

        public new SQLiteConnection Connection
        {
            get => _connection;
            set
            {
                _connection = value;
                _inner.Connection = value?.Inner;
            }
        }

        protected override DbConnection DbConnection
        {
            get => _connection;
            set => Connection = (SQLiteConnection)value;
        }

        public new SQLiteParameterCollection Parameters => _parameters;
        protected override DbParameterCollection DbParameterCollection => _parameters;

        public new SQLiteTransaction Transaction
        {
            get => _transaction;
            set
            {
                _transaction = value;
                _inner.Transaction = value?.Inner;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get => _transaction;
            set => Transaction = (SQLiteTransaction)value;
        }

        public new SQLiteParameter CreateParameter() => new SQLiteParameter();
        protected override DbParameter CreateDbParameter() => CreateParameter();

        public override void Cancel() => _inner.Cancel();
        public override void Prepare() => SQLiteException.Wrap(() => { CopyParameters(); _inner.Prepare(); });

        public override int ExecuteNonQuery() => SQLiteException.Wrap(() => { CopyParameters(); return _inner.ExecuteNonQuery(); });

        public override object ExecuteScalar() => SQLiteException.Wrap(() => { CopyParameters(); return _inner.ExecuteScalar(); });

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) =>
            SQLiteException.Wrap(() => { CopyParameters(); return (DbDataReader)_inner.ExecuteReader(behavior); });

        public object Clone()
        {
            var clone = new SQLiteCommand(CommandText, Connection, Transaction) { CommandTimeout = CommandTimeout, CommandType = CommandType };
            foreach (var p in _parameters.Items)
                clone.Parameters.Add(new SQLiteParameter(p.ParameterName, p.Value) { DbType = p.DbType, Direction = p.Direction, Size = p.Size, SourceColumn = p.SourceColumn });
            return clone;
        }

        /// <summary>Copies this command's parameters to the Mono command right before it runs.</summary>
        private void CopyParameters()
        {
            _inner.Parameters.Clear();
            foreach (var p in _parameters.Items)
            {
                var inner = new SqliteParameter(p.ParameterName, p.Value)
                {
                    Direction = p.Direction,
                    Size = p.Size,
                    SourceColumn = p.SourceColumn,
                    SourceColumnNullMapping = p.SourceColumnNullMapping,
                    IsNullable = p.IsNullable,
                };
                if (p.HasDbType)
                    inner.DbType = p.DbType;
                _inner.Parameters.Add(inner);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}

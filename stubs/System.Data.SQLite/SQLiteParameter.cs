// Stand-in for System.Data.SQLite: a parameter; the command copies it to Mono.Data.Sqlite when it runs.
using System.Data;
using System.Data.Common;

namespace System.Data.SQLite
{
    public class SQLiteParameter : DbParameter
    {
        private DbType _dbType = DbType.String;
        private bool _dbTypeSet;

        public SQLiteParameter()
        {
        }

        public SQLiteParameter(string parameterName) => ParameterName = parameterName;

        public SQLiteParameter(string parameterName, object value) : this(parameterName) => Value = value;

        public SQLiteParameter(string parameterName, DbType dbType) : this(parameterName) => DbType = dbType;

        public SQLiteParameter(DbType dbType) => DbType = dbType;

        public SQLiteParameter(DbType dbType, object value) : this(dbType) => Value = value;

        public override DbType DbType
        {
            get => _dbType;
            set { _dbType = value; _dbTypeSet = true; }
        }

        internal bool HasDbType => _dbTypeSet;

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            _dbType = DbType.String;
            _dbTypeSet = false;
        }
    }
}

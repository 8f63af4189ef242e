// Stand-in for System.Data.SQLite: the exception callers catch; Mono.Data.Sqlite's errors are turned into it.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    [Serializable]
    public class SQLiteException : DbException
    {
        private readonly int _errorCode;

        public SQLiteException()
        {
        }

        public SQLiteException(string message) : base(message)
        {
        }

        public SQLiteException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public SQLiteException(int errorCode, string message) : base(message)
        {
            _errorCode = errorCode;
        }

        private SQLiteException(SqliteException inner) : base(inner.Message, inner)
        {
            _errorCode = (int)inner.ErrorCode;
        }

        /// <summary>The SQLite result code, for example 1 for a generic error such as "no such table".</summary>
        public override int ErrorCode => _errorCode;

        public int ResultCode => _errorCode;

        internal static void Wrap(Action action)
        {
            try
            {
                action();
            }
            catch (SqliteException ex)
            {
                throw new SQLiteException(ex);
            }
        }

        internal static T Wrap<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (SqliteException ex)
            {
                throw new SQLiteException(ex);
            }
        }
    }
}

using System.Data;
using System.Text.RegularExpressions;
using Npgsql;

namespace mireza.Common
{
    /// <summary>
    /// Creates PostgreSQL (Npgsql) ADO.NET objects through IDbTypeHelper, for the statistics and
    /// results of a multi-server migration kept in the platform's PostgreSQL server. A helper made
    /// for one table writes that table's name and column names in their declared case, quoted
    /// ("UserStatistics"."UserId"), as the platform's PostgreSQL readers name them; DbAccess builds
    /// its statements with plain names, which PostgreSQL would otherwise fold to lower case.
    /// </summary>
    public class PostgreSqlTypeHelper : IDbTypeHelper
    {
        /// <summary>
        /// Names that are also words of the statements DbAccess builds stay unquoted.
        /// </summary>
        private static readonly HashSet<string> Keywords = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
            "select", "distinct", "from", "where", "and", "or", "not", "order", "by", "case", "when", "then", "else", "end",
            "asc", "desc", "limit", "offset", "insert", "into", "values", "on", "conflict", "do", "update", "set", "nothing",
            "excluded", "delete", "truncate", "table", "create", "index", "if", "exists", "primary", "key", "unique", "null",
            "text", "integer", "bigint", "boolean", "real", "double", "precision", "numeric", "timestamp", "bytea", "drop",
            "alter", "add", "count", "in", "like", "is", "as", "collate", "information_schema", "tables", "columns",
            "table_name", "column_name", "table_type", "with", "user", "all", "any", "group", "having", "union", "default"
        };

        private readonly Dictionary<string, string> names;
        private readonly Regex identifiers;

        public PostgreSqlTypeHelper()
        {
        }

        public PostgreSqlTypeHelper(IEnumerable<string> tableAndColumnNames)
        {
            names = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var name in tableAndColumnNames.Where(n => !string.IsNullOrEmpty(n) && !Keywords.Contains(n)))
            {
                names[name] = name;
            }

            // Quoted literals and identifiers are matched first so that nothing inside them changes;
            // a name is a whole word not written as a parameter (@name).
            identifiers = names.Count == 0 ? null : new Regex(
                "'[^']*'|\"[^\"]*\"|(?<![@\\w$])(" + string.Join("|", names.Keys.OrderByDescending(n => n.Length).Select(Regex.Escape)) + ")(?![\\w$])",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// The statement with the table's names quoted in their declared case.
        /// </summary>
        public string Quote(string sql)
        {
            return identifiers == null || sql == null
                ? sql
                : identifiers.Replace(sql, m => m.Groups[1].Success ? "\"" + names[m.Groups[1].Value] + "\"" : m.Value);
        }

        public IDbCommand GetCommand()
        {
            return new QuotingCommand(this);
        }

        public IDbCommand GetCommand(IDbConnection connection, string commandText,
            IDbTransaction transaction = null)
        {
            IDbCommand command = new QuotingCommand(this);
            command.CommandText = commandText;
            command.Connection = connection;
            command.Transaction = transaction;
            return command;
        }

        public IDbConnection GetConnection()
        {
            return new NpgsqlConnection();
        }

        public IDbConnection GetConnection(string connectionString)
        {
            return new NpgsqlConnection(connectionString);
        }

        public IDbDataParameter GetParameter()
        {
            return new NpgsqlParameter();
        }

        public IDbDataParameter GetParameter(string parameterName, ParameterDirection direction)
        {
            var parameter = new NpgsqlParameter();
            parameter.ParameterName = parameterName;
            parameter.Direction = direction;
            return parameter;
        }

        /// <summary>
        /// Enums are written as their names, as the text columns DbAccess creates for them hold. A string
        /// goes untyped, so the server reads it as the column's type (as SQL Server and SQLite compare
        /// "200" with an integer column).
        /// </summary>
        public IDbDataParameter GetParameter(string parameterName, object value)
        {
            var parameter = new NpgsqlParameter();
            parameter.ParameterName = parameterName;
            parameter.Value = value is System.Enum ? value.ToString() : value;
            if (parameter.Value is string) parameter.NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Unknown;
            return parameter;
        }

        /// <summary>
        /// An Npgsql command whose text gets the helper's quoting, however the caller sets it.
        /// </summary>
        private sealed class QuotingCommand : NpgsqlCommand
        {
            private readonly PostgreSqlTypeHelper helper;

            public QuotingCommand(PostgreSqlTypeHelper helper)
            {
                this.helper = helper;
            }

            public override string CommandText
            {
                get { return base.CommandText; }
                set { base.CommandText = helper.Quote(value); }
            }
        }
    }
}

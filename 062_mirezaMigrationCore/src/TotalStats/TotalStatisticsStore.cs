using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Reflection;
using mireza.Common;
using mireza.Migration.Core.SqlDatabase.Interfaces;
using Newtonsoft.Json;
using Npgsql;

namespace mireza.Migration.Core.TotalStats
{
    /// <summary>
    /// Reads a migration's statistics database (tables "TotalStatistics" and "UserStatistics",
    /// whose counter columns carry the names of TotalStatistics' counters) on PostgreSQL or SQL
    /// Server. Every statement takes its values as parameters.
    /// </summary>
    internal sealed class TotalStatisticsStore
    {
        private const string TotalTable = "TotalStatistics";
        private const string UserTable = "UserStatistics";
        private const string LinkParserColumn = "LinkParserStats";

        private readonly string connectionString;
        private readonly DatabaseProvider provider;

        public TotalStatisticsStore(string connectionString, DatabaseProvider provider)
        {
            this.connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            this.provider = provider;
        }

        /// <summary>The counters of TotalStatistics (int and long properties that are stored).</summary>
        public static IEnumerable<PropertyInfo> CounterProperties =>
            typeof(TotalStatistics).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && (p.PropertyType == typeof(int) || p.PropertyType == typeof(long))
                            && p.GetCustomAttribute<NotPersistableAttribute>() == null);

        public string Quote(string name) => provider == DatabaseProvider.MsSql ? $"[{name}]" : $"\"{name}\"";

        /// <summary>A parameter holding JSON text for a JSON column (jsonb on PostgreSQL).</summary>
        public string JsonParameter(string name) => provider == DatabaseProvider.PostgreSql ? $"@{name}::jsonb" : $"@{name}";

        public DbConnection Open()
        {
            DbConnection connection;
            switch (provider)
            {
                case DatabaseProvider.PostgreSql:
                    connection = new NpgsqlConnection(connectionString);
                    break;
                case DatabaseProvider.MsSql:
                    connection = new SqlConnection(connectionString);
                    break;
                default:
                    throw new NotSupportedException($"Total statistics are kept in a SQL database; provider '{provider}' has none.");
            }

            connection.Open();
            return connection;
        }

        public DataTable Query(DbConnection connection, string sql, IDictionary<string, object> parameters = null)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                AddParameters(command, parameters);
                using (var reader = command.ExecuteReader())
                {
                    var table = new DataTable();
                    table.Load(reader);
                    return table;
                }
            }
        }

        public int Execute(DbConnection connection, string sql, IDictionary<string, object> parameters)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                AddParameters(command, parameters);
                return command.ExecuteNonQuery();
            }
        }

        private static void AddParameters(DbCommand command, IDictionary<string, object> parameters)
        {
            if (parameters == null) return;
            foreach (var pair in parameters)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@" + pair.Key;
                parameter.Value = pair.Value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>The counters (and link parser figures) of one row.</summary>
        public static TotalStatistics ToTotalStatistics(DataRow row)
        {
            var statistics = new TotalStatistics();
            foreach (var property in CounterProperties)
            {
                if (!row.Table.Columns.Contains(property.Name) || row.IsNull(property.Name)) continue;
                var value = Convert.ToInt64(row[property.Name]);
                property.SetValue(statistics, property.PropertyType == typeof(int) ? (object)(int)value : value);
            }

            if (row.Table.Columns.Contains(nameof(TotalStatistics.Id)) && !row.IsNull(nameof(TotalStatistics.Id)))
            {
                statistics.Id = Convert.ToString(row[nameof(TotalStatistics.Id)]);
            }

            if (row.Table.Columns.Contains(LinkParserColumn) && !row.IsNull(LinkParserColumn))
            {
                statistics.LinkParserStats = JsonConvert.DeserializeObject<LinkParserStatistics>(Convert.ToString(row[LinkParserColumn])) ?? new LinkParserStatistics();
            }

            return statistics;
        }

        public static LinkParserUserStatistics ToLinkParserUserStatistics(DataRow row)
        {
            if (!row.Table.Columns.Contains(LinkParserColumn) || row.IsNull(LinkParserColumn)) return null;
            return JsonConvert.DeserializeObject<LinkParserUserStatistics>(Convert.ToString(row[LinkParserColumn]));
        }

        public string TotalTableName => Quote(TotalTable);
        public string UserTableName => Quote(UserTable);
        public string LinkParserColumnName => Quote(LinkParserColumn);
        public static string LinkParserColumnRaw => LinkParserColumn;
    }

    /// <summary>
    /// Reads the stored totals of a configuration's migration, or the counters of one of its users.
    /// </summary>
    public class TotalStatisticsReader : ITotalStatisticsReader
    {
        private readonly Guid configurationId;
        private readonly TotalStatisticsStore store;

        public TotalStatisticsReader(Guid configurationId, string connectionString, DatabaseProvider provider)
        {
            this.configurationId = configurationId;
            store = new TotalStatisticsStore(connectionString, provider);
        }

        public TotalStatistics Get(string userId = null)
        {
            using (var connection = store.Open())
            {
                DataTable table = userId == null
                    ? store.Query(connection, $"SELECT * FROM {store.TotalTableName}")
                    : store.Query(connection, $"SELECT * FROM {store.UserTableName} WHERE {store.Quote("UserId")} = @UserId",
                        new Dictionary<string, object> { { "UserId", userId } });
                return table.Rows.Count == 0 ? new TotalStatistics { Id = configurationId.ToString() } : TotalStatisticsStore.ToTotalStatistics(table.Rows[0]);
            }
        }
    }

    /// <summary>
    /// Recalculates the totals row of a migration from its users' rows (each counter is the sum of
    /// the users' values) and hands the users' link parser figures to the given callback.
    /// </summary>
    public class TotalStatisticsCollector : ITotalStatisticsCollector
    {
        private readonly Guid migrationProcessId;
        private readonly TotalStatisticsStore store;
        private readonly IRepositoryFactory repositoryFactory;
        private readonly Action<IReadOnlyList<LinkParserUserRow>> onLinkParserRows;

        public TotalStatisticsCollector(Guid migrationProcessId, string connectionString, DatabaseProvider provider,
            IRepositoryFactory repositoryFactory, Action<IReadOnlyList<LinkParserUserRow>> onLinkParserRows)
        {
            this.migrationProcessId = migrationProcessId;
            store = new TotalStatisticsStore(connectionString, provider);
            this.repositoryFactory = repositoryFactory;
            this.onLinkParserRows = onLinkParserRows;
        }

        public void RecalculateStatistics()
        {
            using (var connection = store.Open())
            {
                DataTable users = store.Query(connection, $"SELECT * FROM {store.UserTableName}");
                DataTable totals = store.Query(connection, $"SELECT * FROM {store.TotalTableName}");

                var sums = new Dictionary<string, object>();
                foreach (var property in TotalStatisticsStore.CounterProperties)
                {
                    if (!users.Columns.Contains(property.Name) || !totals.Columns.Contains(property.Name)) continue;
                    long sum = users.Rows.Cast<DataRow>().Where(r => !r.IsNull(property.Name)).Sum(r => Convert.ToInt64(r[property.Name]));
                    sums[property.Name] = property.PropertyType == typeof(int) ? (object)(int)Math.Min(sum, int.MaxValue) : sum;
                }

                var linkParserRows = new List<LinkParserUserRow>();
                var linkParserTotals = new LinkParserStatistics();
                if (users.Columns.Contains("UserId"))
                {
                    foreach (DataRow row in users.Rows)
                    {
                        var stats = TotalStatisticsStore.ToLinkParserUserStatistics(row);
                        if (stats == null) continue;
                        linkParserRows.Add(new LinkParserUserRow { UserId = Convert.ToString(row["UserId"]), Stats = stats });
                        linkParserTotals.Add(stats);
                    }
                }

                if (sums.Count > 0 && totals.Rows.Count > 0)
                {
                    var assignments = sums.Keys.Select(name => $"{store.Quote(name)} = @{name}").ToList();
                    if (totals.Columns.Contains(TotalStatisticsStore.LinkParserColumnRaw))
                    {
                        assignments.Add($"{store.LinkParserColumnName} = {store.JsonParameter(TotalStatisticsStore.LinkParserColumnRaw)}");
                        sums[TotalStatisticsStore.LinkParserColumnRaw] = JsonConvert.SerializeObject(linkParserTotals);
                    }

                    store.Execute(connection, $"UPDATE {store.TotalTableName} SET {string.Join(", ", assignments)}", sums);
                }

                onLinkParserRows?.Invoke(linkParserRows);
            }
        }
    }
}

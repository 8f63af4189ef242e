using System.Collections.Concurrent;
using Npgsql;

namespace mireza.Common
{
    /// <summary>
    /// One NpgsqlDataSource per connection string (and per mapped composite type), built on first
    /// use and kept for the life of the process, so connections come from one pool.
    /// </summary>
    public static class NpgsqlDataSourceCache
    {
        private static readonly ConcurrentDictionary<string, Lazy<NpgsqlDataSource>> DataSources =
            new ConcurrentDictionary<string, Lazy<NpgsqlDataSource>>();

        public static NpgsqlDataSource GetDataSource(string connectionString)
        {
            ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));
            return DataSources.GetOrAdd(connectionString,
                cs => new Lazy<NpgsqlDataSource>(() => NpgsqlDataSource.Create(cs))).Value;
        }

        /// <summary>
        /// A data source that maps the PostgreSQL composite type pgTypeName to TComposite.
        /// </summary>
        public static NpgsqlDataSource GetDataSource<TComposite>(string connectionString, string pgTypeName)
        {
            ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));
            ThrowIf.Argument.IsEmpty(pgTypeName, nameof(pgTypeName));
            var key = connectionString + "\n" + typeof(TComposite).AssemblyQualifiedName + "\n" + pgTypeName;
            return DataSources.GetOrAdd(key, _ => new Lazy<NpgsqlDataSource>(() =>
            {
                var builder = new NpgsqlDataSourceBuilder(connectionString);
                builder.MapComposite<TComposite>(pgTypeName);
                return builder.Build();
            })).Value;
        }

        /// <summary>
        /// Drops and disposes every cached data source of that database on the server of the given
        /// connection string (for example before the database is dropped), and clears its pools.
        /// </summary>
        public static void InvalidateDatabase(string connectionString, string databaseName)
        {
            if (string.IsNullOrEmpty(connectionString) || string.IsNullOrEmpty(databaseName))
            {
                return;
            }

            var host = new NpgsqlConnectionStringBuilder(connectionString).Host;
            foreach (var pair in DataSources.ToArray())
            {
                var cachedConnectionString = pair.Key.Split('\n')[0];
                NpgsqlConnectionStringBuilder builder;
                try
                {
                    builder = new NpgsqlConnectionStringBuilder(cachedConnectionString);
                }
                catch (ArgumentException)
                {
                    continue;
                }

                if (!string.Equals(builder.Database, databaseName, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(builder.Host, host, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (DataSources.TryRemove(pair.Key, out var removed) && removed.IsValueCreated)
                {
                    removed.Value.Dispose();
                }

                using (var connection = new NpgsqlConnection(cachedConnectionString))
                {
                    NpgsqlConnection.ClearPool(connection);
                }
            }
        }
    }
}

/*
 * Runs the PostgreSQL checks for the bootstrapper. It validates connection strings by opening
 * connections and checks whether a target database is new or already holds the product's tables.
 * It compares server versions against a 17.4 minimum and against a table of the latest patch for
 * each major version. Versions come either from the registry through RegistryHelper or from the
 * live server. Messages go to the engine log through the LogMessage extension, with the password
 * masked first. Several methods catch errors and return false or null instead of throwing, while
 * others let parse and connection errors propagate.
 */
using mireza.Common;
using Npgsql;
using PoweredBy.BA.Enums;
using PoweredBy.DataAccess.DbManager.Postgre;
using Dapper;
using mireza.Migration.Core.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using WixToolset.BootstrapperApplicationApi;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;

namespace PoweredBy.BA.Helpers;

public static class SqlHelper
{
    /// <summary>
    /// Public text form only; IsPostgreServerVersionValid compares against the two integer
    /// thresholds below, not this string.
    /// </summary>
    public const string POSTGRES_MIN_VERSION = "17.4";

    private const int POSTGRES_MAJOR_VERSION_THRESHOLD = 17;
    private const int POSTGRES_MINOR_VERSION_THRESHOLD = 4;
    /// <summary>
    /// Written over the password before a connection string reaches the log.
    /// </summary>
    private const string HIDDEN_PASSWORD = " * ****";

    /// <summary>
    /// Latest patch per major version; a server whose major is not listed gets no recommendation
    /// from GetPostgreUpgradeRecommendation.
    /// </summary>
    private static readonly Dictionary<int, Version> LatestPatchByMajorVersion = new()
    {
        { 17, new Version(17, 11) },
        { 18, new Version(18, 6) }
    };

    public const string DefaultSqlInstanceName = "POWEREDBY";

    private const string DEFAULT_DB = "postgres";
    private const string LOCAL_HOST = "localhost";
    private const string VERSION_QUERY = "SHOW server_version;";

    /// <summary>
    /// With useDefaultDatabase the database is swapped for postgres, so the check depends only on
    /// server, port and credentials, and a target database that does not exist yet does not fail
    /// it.
    /// </summary>
    public static async Task<bool> ValidateConnection(IEngine engine, string connectionString, bool useDefaultDatabase = false)
    {
        var builder = new NpgsqlConnectionStringBuilder(connectionString);
        if (useDefaultDatabase)
        {
            builder.Database = DEFAULT_DB;
        }

        return await ValidateConnectionInternal(engine, builder.ToString());
    }

    public static bool CheckIsLocalhostUsing(string connectionString)
    {
        try
        {
            var builder = new NpgsqlConnectionStringBuilder(connectionString);
            return string.Equals(builder.Host, LOCAL_HOST, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns true when the target database does not exist yet, or when it exists and has the
    /// public tables Roles, Configurations and Projects (as MainSqlDbManagerPostgre.EnsureDbUpToDate
    /// makes them from the product's scripts). Returns false when it exists without
    /// them or on any PostgreSQL error.
    /// </summary>
    public static async Task<bool> ValidateDatabase(string connectionString)
    {
        var builder = new NpgsqlConnectionStringBuilder(connectionString);
        var databaseToCheck = builder.Database;

        var dbExistsQuery = "SELECT EXISTS (SELECT 1 FROM pg_database WHERE datname = @DatabaseName);";

        // Existence is looked up from the postgres database, because connecting to a target that
        // does not exist would fail.
        builder.Database = DEFAULT_DB;

        try
        {
            using (var connection = new NpgsqlConnection(builder.ConnectionString))
            {
                await connection.OpenAsync().ConfigureAwait(false);

                var dbExists = await connection.ExecuteScalarAsync<bool>(dbExistsQuery, new { DatabaseName = databaseToCheck });

                if (dbExists)
                {
                    // Uses the unchanged connection string, so pg_tables is read inside the target
                    // database itself.
                    using var targetConnection = new NpgsqlConnection(connectionString);
                    await targetConnection.OpenAsync().ConfigureAwait(false);

                    var tableQuery = "SELECT tablename FROM pg_tables WHERE schemaname = 'public';";
                    var existingTables = targetConnection.Query<string>(tableQuery)
                                            .ToDictionary(t => t, t => t);

                    var hasRoles = existingTables.ContainsKey("Roles");
                    var hasConfigurations = existingTables.ContainsKey("Configurations");
                    var hasProjects = existingTables.ContainsKey("Projects");

                    // Example: an existing database with Roles and Projects but no Configurations
                    // returns false.
                    return hasRoles && hasConfigurations && hasProjects;
                }
                else
                {
                    // A database that does not exist passes the check.
                    return true;
                }
            }
        }
        catch (NpgsqlException)
        {
            // Only NpgsqlException is caught; a malformed connection string throws from the
            // builder above, outside the try.
            return false;
        }
    }
    /// <summary>
    /// A null engine skips all logging but still performs the check; only NpgsqlException marks the
    /// connection invalid, and other exceptions propagate.
    /// </summary>
    private static async Task<bool> ValidateConnectionInternal(IEngine engine, string connectionString)
    {
        var isValid = true;

        var connectionStringToLog = HidePasswordFromSqlConnectionString(connectionString);

        if (engine != null)
        {
            LogMessage(
                engine,
                $"Validating PostgreSQL connection: {connectionStringToLog}",
                LogLevel.Standard);
        }

        using (var connection = new NpgsqlConnection(connectionString))
        {
            try
            {
                await connection.OpenAsync().ConfigureAwait(false);

                if (engine != null)
                {
                    LogMessage(
                        engine,
                        $"Successfully validated PostgreSQL connection: {connectionStringToLog}",
                        LogLevel.Standard);
                }
            }
            catch (NpgsqlException ex)
            {
                if (engine != null)
                {
                    LogMessage(
                        engine,
                        $"Failed to validate PostgreSQL connection: {ex.Message}",
                        LogLevel.Standard);
                }

                isValid = false;
            }
        }

        return isValid;
    }

    /// <summary>
    /// The version query runs synchronously before the completed ValueTask is awaited; an empty
    /// version makes IsPostgreServerVersionValid throw ArgumentNullException to the caller.
    /// </summary>
    public static async Task<bool> ExistingPostgreServerRequiresUpgrade(string connectionString)
        => await new ValueTask<bool>(!IsPostgreServerVersionValid(GetPostgreServerVersion(connectionString)));

    public static string GetPostgreServerVersion(string connectionString)
        => BasePostgreDbManager.GetPostgreServerVersion(connectionString);

    /// <summary>
    /// Uses the registry version. Any exception, such as a version string that Version cannot
    /// parse, yields false, so an undecidable check never reports that an upgrade is needed.
    /// Example: registry 16.2 gives true.
    /// </summary>
    public static bool PostgreSqlServerRequiresUpgrade()
    {
        var result = false;
        try
        {
            var isPostgreInstalled = IsPostgreSqlServerInstalled();

            if (isPostgreInstalled)
            {
                result = !IsPostgreServerVersionValid(RegistryHelper.GetPostgreInstalledVersion());
            }
        }
        catch
        {
            result = false;
        }

        return result;
    }

    public static bool IsPostgreSqlServerInstalled()
        => RegistryHelper.IsPostgreInstalled();

    /// <summary>
    /// Prefixes every message with the BootstrapperApplication type name.
    /// </summary>
    public static void LogMessage(this IEngine engine, string message, LogLevel level = LogLevel.Standard) =>
        engine.Log(level, $"{nameof(BootstrapperApplication)}: {message}");

    /// <summary>
    /// Inspects an existing PostgreSQL database connection (if any) to decide whether the
    /// installer should recommend upgrading to the latest patch within a major version.
    /// </summary>
    /// <param name="connectionString">Existing connection string, or <c>null</c> if none.</param>
    /// <returns>
    /// A <see cref="PostgreUpgradeRecommendation"/> when the connected server is on a
    /// recognised major version but is not at that major's latest patch release. Otherwise
    /// <c>null</c> (no connection, unreachable server, unrecognised version format, or already
    /// on the latest patch).
    /// </returns>
    public static PostgreUpgradeRecommendation? GetPostgreUpgradeRecommendation(string? connectionString)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            return null;
        }

        try
        {
            var builder = new NpgsqlConnectionStringBuilder(connectionString);
            // Connects to postgres so the query works even when the configured database is
            // missing.
            builder.Database = DEFAULT_DB;

            string? rawVersion;
            using (var connection = new NpgsqlConnection(builder.ConnectionString))
            {
                connection.Open();
                rawVersion = connection.ExecuteScalar<string>(VERSION_QUERY);
            }

            var currentVersion = ParsePostgreVersion(rawVersion);
            if (currentVersion is null)
            {
                return null;
            }

            // Example: "17.4 (Debian 17.4-1)" parses to 17.4, the table gives 17.11, and because 4
            // < 11 numerically a recommendation from 17.4 to 17.11 is returned; 16.x returns null.
            if (!LatestPatchByMajorVersion.TryGetValue(currentVersion.Major, out var latestPatch))
            {
                return null;
            }

            return currentVersion < latestPatch
                ? new PostgreUpgradeRecommendation(currentVersion, latestPatch)
                : null;
        }
        catch
        {
            // Parse, connection and query failures all fall back to no recommendation.
            return null;
        }
    }

    /// <summary>
    /// Parses a PostgreSQL <c>server_version</c> string ("17.4", "17.4 (Debian 17.4-1)", "18.2")
    /// into a comparable <see cref="Version"/>. Returns <c>null</c> for unrecognised formats.
    /// </summary>
    internal static Version? ParsePostgreVersion(string? versionString)
    {
        if (string.IsNullOrWhiteSpace(versionString))
        {
            return null;
        }

        // Trace: "17.4 (Debian 17.4-1)" becomes "17.4", then parts 17 and 4. "18beta1" has one
        // part and returns null. "16.2.1" keeps only 16.2.
        var firstToken = versionString.Trim().Split(' ')[0];
        var numericPortion = firstToken.Split('-')[0];
        var parts = numericPortion.Split('.');

        if (parts.Length < 2 ||
            !int.TryParse(parts[0], out var major) ||
            !int.TryParse(parts[1], out var minor))
        {
            return null;
        }

        return new Version(major, minor);
    }

    /// <summary>
    /// Rebuilds the string through the builder, so an unparsable connection string throws here
    /// before anything is logged.
    /// </summary>
    private static string HidePasswordFromSqlConnectionString(string connectionString)
        => new NpgsqlConnectionStringBuilder(connectionString) { Password = HIDDEN_PASSWORD }.ToString();

    /// <summary>
    /// new Version needs two to four numeric parts, so "17" or "17.4." throw FormatException to the
    /// caller. Example: "17.2" is below 17.4 and returns false, while "17.10" is valid because
    /// minors compare numerically.
    /// </summary>
    private static bool IsPostgreServerVersionValid(string version)
    {
        if (string.IsNullOrEmpty(version))
        {
            throw new ArgumentNullException(nameof(version));
        }

        var currVersion = new Version(version);
        var minPostgreVersion = new Version(POSTGRES_MAJOR_VERSION_THRESHOLD, POSTGRES_MINOR_VERSION_THRESHOLD);
        return currVersion >= minPostgreVersion;
    }
}

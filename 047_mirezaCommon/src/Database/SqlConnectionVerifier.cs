using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace mireza.Common.Database
{
    /// <summary>
    /// SQL connection verifier.
    /// </summary>
    public static class SqlConnectionVerifier
    {
        /// <summary>
        /// Only connection strings that opened successfully are recorded. Failed ones are tried
        /// again on every call.
        /// </summary>
        static readonly List<string> VerifiedConnections = new();

        /// <summary>
        /// Verify connection to a SQL server.
        /// </summary>
        /// <param name="connectionString">SQL connection string.</param>
        /// <param name="timeout">Time (in seconds) to wait before timing out connection.</param>
        /// <returns>True if a connection to the server is opened.</returns>
        public static bool Verify(string connectionString, int timeout = 15)
        {
            // Both null and empty input throw, even though the exception type names only null.
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }

            if (VerifiedConnections.Contains(connectionString))
            {
                return true;
            }

            bool verified = true;
            DbConnectionStringBuilder builder;
            try
            {
                builder = new SqlConnectionStringBuilder(connectionString);
            }
            catch (FormatException)
            {
                // A malformed connection string gives false instead of an exception.
                return false;
            }

            // The timeout is in seconds and overrides any timeout already in the string.
            builder["Connect Timeout"] = timeout;
            // The catalog is cleared so only the server is checked; a database that doesn't exist
            // yet doesn't fail the check.
            builder["Initial Catalog"] = string.Empty;
            var con = new SqlConnection(builder.ConnectionString);

            try
            {
                con.Open();
                VerifiedConnections.Add(connectionString);
            }
            catch (SqlException)
            {
                // Only SqlException maps to false. Any other exception from Open goes to the
                // caller.
                verified = false;
            }
            finally
            {
                con.Dispose();
            }

            return verified;
        }

        /// <summary>
        /// Wrapper around the Verify method, returns the exceptions instead of false.
        /// </summary>
        /// <exception cref="InvalidOperationException">When the database connection is not available for some reason.</exception>
        public static void CheckConnection(string connectionString, int timeout = 15)
        {
            if (!Verify(connectionString, timeout))
            {
                // The message does not contain the connection string.
                throw new InvalidOperationException("Unable to connect to database with current connection string.");
            }
        }
    }
}

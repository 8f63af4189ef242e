using System.Data;
using System.Data.SqlClient;

namespace mireza.Common
{
    /// <summary>
    /// Creates provider-specific ADO.NET objects so callers stay provider-neutral.
    /// </summary>
    public interface IDbTypeHelper
    {

        /// <summary>
        /// returns a database connection for requested type.
        /// </summary>
        /// <returns></returns>
        IDbConnection GetConnection();

        /// <summary>
        /// returns a database connection using the specified connection string
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        IDbConnection GetConnection(string connectionString);

        /// <summary>
        /// returns database parameters for requested type.
        /// </summary>
        /// <returns></returns>
        IDbDataParameter GetParameter();

        /// <summary>
        /// returns database parameters for requested type.
        /// </summary>
        /// <returns></returns>
        IDbDataParameter GetParameter(string parameterName, ParameterDirection direction);

        /// <summary>
        /// returns database parameters for requested type.
        /// </summary>
        /// <returns></returns>
        IDbDataParameter GetParameter(string parameterName, object value);


        /// <summary>
        /// returns a database command for requested type.
        /// </summary>
        /// <returns></returns>
        IDbCommand GetCommand();

        /// <summary>
        /// returns a database command for requested type.
        /// </summary>
        /// <returns></returns>
        IDbCommand GetCommand(IDbConnection connection, string commandText, IDbTransaction transaction = null);
    }
}

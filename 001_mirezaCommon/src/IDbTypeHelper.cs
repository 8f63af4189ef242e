/*
 * Factory for ADO.NET connections, parameters and commands for a database provider.
 */
using mireza.Common.Database;
using System.Data;

namespace mireza.Common
{
  public interface IDbTypeHelper {
    IDbConnection GetConnection();
    IDbConnection GetConnection(string connectionString);
    IDbDataParameter GetParameter();
    IDbDataParameter GetParameter(string parameterName, ParameterDirection direction);
    IDbDataParameter GetParameter(string parameterName, object value);
    IDbCommand GetCommand();
    /// <summary>
    /// The transaction is optional and defaults to null.
    /// </summary>
    IDbCommand GetCommand(IDbConnection connection, string commandText, IDbTransaction transaction = null);
  }
}

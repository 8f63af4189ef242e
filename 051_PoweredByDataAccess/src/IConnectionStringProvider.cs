/*
 * Supplies a connection string and converts connection strings to and from encrypted form.
 */
namespace PoweredBy.DataAccess
{
    public interface IConnectionStringProvider
    {
        string GetConnectionString();

        string Decrypt(string encryptedConnnectionString);

        string Encrypt(string connectionString);
    }
}

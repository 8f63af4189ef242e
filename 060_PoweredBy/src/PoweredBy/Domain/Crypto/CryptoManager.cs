/*
 * Rewrites stored configurations so that plain text becomes encrypted, inside one database
 * transaction that is committed only if every row succeeds. Each non-empty configuration from the
 * repository is passed to ConfigurationUtils.EncryptConfigurationString with its row id and the
 * instance id. Only changed values are written back, through the shared connection and
 * transaction. The result is true after a commit and false when there is no instance id or when
 * anything throws.
 */
using mireza.Common;
using NLog;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.Domain.Crypto;

public class CryptoManager : ICryptoManager
{
    private readonly IConnectionFactory _connectionFactory;
    private readonly ICryptoManagerRepository _cryptoManagerRepository;

    public CryptoManager(IConnectionFactory connectionFactory, ICryptoManagerRepository cryptoManagerRepository)
    {
        _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
        _cryptoManagerRepository = cryptoManagerRepository ?? throw new ArgumentNullException(nameof(cryptoManagerRepository));
    }

    private static readonly Logger Logger = LogManager.GetLogger(nameof(CryptoManager));
    
    /// <summary>
    /// The property is expression-bodied, so every read calls InstanceHelper.GetInstanceId again,
    /// including once per row inside the loop.
    /// </summary>
    private static string InstanceId => InstanceHelper.GetInstanceId();

    /// <summary>
    /// Encrypts every stored configuration that is still plain JSON with this instance's key (the
    /// instance id followed by the configuration id), in one transaction. Text already encrypted is
    /// left as it is. Without an instance id there is no key, so nothing is rewritten.
    /// </summary>
    public bool ReEncryptData()
    {
        // This check comes before a connection is opened, so no database work happens without an
        // instance id.
        if (string.IsNullOrEmpty(InstanceId))
        {
            Logger.Warn("No instance id: stored data is not re-encrypted");
            return false;
        }

        using (var connection = _connectionFactory.CreateConnection())
        {
            connection.Open();
            // All updates share this transaction, so either every changed row is saved or none is.
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    foreach (var entry in _cryptoManagerRepository.GetConfigurations())
                    {
                        if (string.IsNullOrEmpty(entry.Configuration)) continue;
                        var encrypted = PoweredBy.Domain.ConfigurationManagment.ConfigurationUtils.EncryptConfigurationString(entry.Configuration, entry.Id.ToString(), InstanceId);
                        // Comparing with the original skips the update for rows whose text comes
                        // back unchanged, so those rows cost no database write.
                        if (encrypted != entry.Configuration)
                            _cryptoManagerRepository.UpdateConfigurationData(entry.Id, encrypted, connection, transaction);
                    }
                    transaction.Commit();
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Re-encrypting the stored data failed; nothing was changed");
                    // Rollback discards any updates already made in this transaction, and the
                    // false result lets the caller tell failure from success.
                    transaction.Rollback();
                    return false;
                }
            }
        }
    }
}

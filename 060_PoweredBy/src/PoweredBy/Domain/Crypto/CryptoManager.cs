using mireza.Common;
using NLog;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.Domain.Crypto;

/// <summary>
/// Holds a connection factory and a crypto repository; both are required, and no operations are
/// defined on this class.
/// </summary>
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
    /// Evaluated on every access, not cached.
    /// </summary>
    private static string InstanceId => InstanceHelper.GetInstanceId();

}

/*
 * Supplies the JWT signing secret, issuer and audience from an encrypted app-metadata record of
 * the configured type, creating that record on first use. The key used to encrypt and decrypt
 * comes from either an instance id or the database's global settings, as chosen by
 * InstanceIdSource. The decrypted secret is cached and shared across threads until Invalidate
 * clears it.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Common;
using mireza.Common.Interfaces;
using mireza.Migration.Core;
using mireza.Migration.Core.Interfaces;
using InstanceIdSource = mireza.Common.InstanceIdSource;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models.AppMetadata;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationManagment;

namespace PoweredBy.Domain.Jwt
{
    /// <summary>
    /// Thrown for every failure in this file. Most throw sites use the literal text
    /// "InstanceIdSource" as the message, so the message alone does not tell the causes apart.
    /// </summary>
    [Serializable]
    public class JwtProviderException : Exception
    {
        public JwtProviderException() { }
        public JwtProviderException(string message) : base(message) { }
        public JwtProviderException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The JSON shape that is encrypted into the metadata record. EnsureValidSecret rejects a
    /// loaded instance if any of its three strings is empty.
    /// </summary>
    public class JwtSecret
    {
        public string Secret { get; set; } = string.Empty;
        public string Audience { get; set; } = string.Empty;
        public string Issuer { get; set; } = string.Empty;
    }

    public class JwtSecretProvider : IJwtSecretProvider
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IAppMetadataRepository _appMetadataRepository;
        private readonly IDbAccessCreator _dbAccessCreator;
        private readonly AppMetadataType _type;
        private readonly InstanceIdSource _instanceIdSource;
        private readonly string _keyId;
        /// <summary>
        /// Serializes loading and invalidation, so at most one thread runs Load at a time.
        /// </summary>
        private readonly object _lock = new();

        /// <summary>
        /// Volatile, so the lock-free read in GetJwtSecret sees a fully published instance or null.
        /// </summary>
        private volatile JwtSecret? _cachedKey;

        public JwtSecretProvider(
            AppMetadataType type,
            InstanceIdSource instanceIdSource,
            IConnectionFactory connectionFactory,
            IAppMetadataRepository appMetadataRepository,
            IDbAccessCreator dbAccessCreator)
        {
            _type = type;
            _instanceIdSource = instanceIdSource;
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _appMetadataRepository = appMetadataRepository ?? throw new ArgumentNullException(nameof(appMetadataRepository));
            _dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));

            // Only the two JWT metadata types are accepted; any other type fails at construction.
            if (_type != AppMetadataType.Jwt && _type != AppMetadataType.WebJwt)
            {
                throw new JwtProviderException(nameof(type));
            }
            
            _keyId =  _type == AppMetadataType.WebJwt ? "MigrationApiWebKey" : "MigrationApiKey";
        }

        /// <summary>
        /// Returns the UTF-8 bytes of the Base64 text, not the decoded random bytes. A generated
        /// 48-byte secret becomes 64 characters, so the key is 64 bytes.
        /// </summary>
        public byte[] GetSecretKey()
        {
            var metadata = GetJwtSecret();
            return Encoding.UTF8.GetBytes(metadata.Secret);
        }

        public string GetIssuer()
        {
            var metadata = GetJwtSecret();
            return metadata.Issuer;
        }

        public string GetAudience()
        {
            var metadata = GetJwtSecret();
            return metadata.Audience;
        }

        public string GetKeyId()
        {
            return _keyId;
        }

        /// <summary>
        /// Only drops the cache. The stored record stays as it is, and the next getter call reloads
        /// and decrypts it.
        /// </summary>
        public void Invalidate()
        {
            lock (_lock)
            {
                _cachedKey = null;
            }
        }

        // ---- Implementation ----

        private JwtSecret GetJwtSecret()
        {
            // Fast path
            var cached = _cachedKey;
            if (cached is not null)
                return cached;

            lock (_lock)
            {
                // Another thread may have loaded the secret while this one waited for the lock,
                // and ??= then skips a second Load.
                _cachedKey ??= Load();
                return _cachedKey;
            }
        }

        /// <summary>
        /// Fetches the crypto source first because both creating and decrypting need it. If
        /// fetching it throws, no record is created.
        /// </summary>
        private JwtSecret Load()
        {
            // 1. External crypto source
            var cryptoSource = GetCryptoSource();

            // 2. DB lookup
            var entry = _appMetadataRepository.GetByType(_type);
            // A missing record, or one with empty Data, triggers generation of a new secret.
            if (entry is null || string.IsNullOrEmpty(entry.Data))
            {
                entry = CreateEntry(cryptoSource);
            }

            // 3. Decrypt & deserialize
            return DecryptSecret(entry, cryptoSource);
        }

        private string GetCryptoSource()
        {
            // Any InstanceIdSource value other than Registry or Database throws.
            return _instanceIdSource switch
            {
                InstanceIdSource.Registry => LoadFromRegistry(),
                InstanceIdSource.Database => LoadFromDatabase(),
                _ => throw new JwtProviderException(nameof(InstanceIdSource))
            };
        }
        
        private static string LoadFromRegistry()
        {
            var instanceId = InstanceHelper.GetInstanceId();
            if (string.IsNullOrEmpty(instanceId))
                throw new JwtProviderException(nameof(InstanceIdSource));
            
            return instanceId;
        }

        private string LoadFromDatabase()
        {
            // The instance key kept in the platform database's global settings (the stored,
            // encrypted Inst value), read from the database of the configured provider.
            var globalSettings = new GlobalSettings(_connectionFactory.ConnectionString, _connectionFactory.DatabaseProvider);
            // Load must run before Inst is read, or the value is not populated from the database.
            globalSettings.Load();
            var result = globalSettings.Inst;

            if (string.IsNullOrEmpty(result))
                throw new JwtProviderException(nameof(InstanceIdSource));
 
            // The stored Inst value is itself encrypted. An empty decryption result is treated as
            // a failure.
            var decKey = ConfigurationPreprocessor.DecryptKey(result);
            if (string.IsNullOrEmpty(decKey))
                throw new JwtProviderException(nameof(InstanceIdSource));
            
            return decKey;
        }

        private AppMetadataEntry CreateEntry(string cryptoSource)
        {
            // Generate 48 random bytes as secret and encrypt it using provided crypto source
            var key = new JwtSecret
            {
                Audience = "OHS",
                Issuer = _type == AppMetadataType.WebJwt ? "OHSWeb" : "OHS",
                Secret = GenerateSecureKey()
            };
            
            // The same cryptoSource must be supplied to DecryptSecret to read this value back.
            var data = StringUtil.EncStr(JsonSerializer.Serialize(key), cryptoSource);

            _appMetadataRepository.Insert(new AppMetadataEntry
            {
                Type = _type,
                CreatedAt = DateTime.UtcNow,
                Data = data
            });

            // Reads the record back after inserting it, so the caller gets it as stored. An empty
            // read-back throws.
            var entry = _appMetadataRepository.GetByType(_type);

            if (entry is null || string.IsNullOrEmpty(entry.Data))
            {
                throw new JwtProviderException(nameof(InstanceIdSource));
            }
            
            return entry;
        }

        private JwtSecret DecryptSecret(AppMetadataEntry entry, string cryptoSource)
        {
            var json = StringUtil.DeStr(entry.Data, cryptoSource);

            // An empty decryption result throws before deserialization is attempted.
            if (string.IsNullOrEmpty(json))
                throw new JwtProviderException(nameof(InstanceIdSource));

            var secret = JsonSerializer.Deserialize<JwtSecret>(json);
            
            // Deserialize returns null when the decrypted JSON is the literal null.
            if (secret == null)
                throw new JwtProviderException(nameof(InstanceIdSource));
            
            EnsureValidSecret(secret);
            
            return secret;
        }

        private static void EnsureValidSecret(JwtSecret key)
        {
            if (string.IsNullOrEmpty(key.Issuer) ||
                string.IsNullOrEmpty(key.Audience) ||
                string.IsNullOrEmpty(key.Secret))
            {
                throw new JwtProviderException(nameof(InstanceIdSource));
            }
        }

        private static string GenerateSecureKey()
        {
            // 48 bytes encode to exactly 64 Base64 characters with no padding.
            var bytes = new byte[48];
            using (var rng = RandomNumberGenerator.Create()) // net48 has no RandomNumberGenerator.Fill
            {
                rng.GetBytes(bytes);
            }
            return Convert.ToBase64String(bytes);
        }
    }
}

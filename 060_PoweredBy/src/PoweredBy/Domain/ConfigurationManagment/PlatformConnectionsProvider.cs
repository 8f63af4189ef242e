using System.Collections.Concurrent;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;

namespace PoweredBy.Domain.ConfigurationManagment
{
    /// <summary>
    /// Reads platform connections from the repository and keeps each one in a cache by id until it
    /// is saved or its cache entry is deleted.
    /// </summary>
    public class PlatformConnectionsProvider : IPlatformConnectionProvider
    {
        /// <summary>
        /// A stored connection with its settings decrypted.
        /// </summary>
        public class ConnectionData
        {
            public PlatformConnectionEntry Connection { get; set; }
            public string Settings { get; set; }
        }

        private readonly IPlatformConnectionRepository _platformConnectionRepository;
        private readonly IConnectionEncryption _connectionEncryption;
        private readonly ConcurrentDictionary<int, PlatformConnectionEntry> _cache = new ConcurrentDictionary<int, PlatformConnectionEntry>();

        public PlatformConnectionsProvider(IPlatformConnectionRepository platformConnectionRepository, IConnectionEncryption connectionEncryption)
        {
            _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
            _connectionEncryption = connectionEncryption ?? throw new ArgumentNullException(nameof(connectionEncryption));
        }

        /// <summary>
        /// The id of the connection read or saved last.
        /// </summary>
        public int CurrentConnectionId { get; private set; }

        public PlatformConnectionEntry GetPlatformConnection(int id)
        {
            var entry = _cache.GetOrAdd(id, key => _platformConnectionRepository.GetById(key));
            if (entry == null)
            {
                _cache.TryRemove(id, out _);
                return null;
            }
            CurrentConnectionId = id;
            return entry;
        }

        public ConnectionData GetPlatformConnectionData(int id)
        {
            var entry = GetPlatformConnection(id);
            if (entry == null) return null;
            return new ConnectionData
            {
                Connection = entry,
                Settings = string.IsNullOrEmpty(entry.Settings) ? entry.Settings : _connectionEncryption.Decrypt(entry.Settings)
            };
        }

        public void SaveConnection(PlatformConnectionEntry connectionEntry)
        {
            if (connectionEntry == null) throw new ArgumentNullException(nameof(connectionEntry));
            _platformConnectionRepository.Update(connectionEntry);
            _cache[connectionEntry.Id] = connectionEntry;
            CurrentConnectionId = connectionEntry.Id;
        }

        public void DeleteConnectionCache(int id)
        {
            _cache.TryRemove(id, out _);
        }
    }
}

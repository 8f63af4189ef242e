/*
 * Stores, reads and updates platform connection records whose settings are kept as encrypted JSON,
 * while derived classes supply the per-platform mapping from input parameters to a settings model
 * and a domain. Create and Update both go through MapToPlatformConnectionEntry, which builds the
 * settings model, serializes and encrypts it, and fills the record's platform, name, type, tags
 * and timestamps through overridable resolvers. Get, and the return paths of Create and Update,
 * decode the stored string back with MapToConnectionDetails. A per-type table of allowed platform
 * ids is fixed at construction and gates every operation: the connection type must be a key of the
 * table, and for stored records the platform id must be one of that type's values.
 */
using System.ComponentModel;
using mireza.Common;
using mireza.Migration.Core;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using PoweredBy.Common.EncryptionManager;
using PoweredBy.Common.User;
using PoweredBy.DataAccess;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Connections.Exceptions;
using PoweredBy.Domain.Connections.ParameterModels;
using PoweredBy.Domain.ConfigurationModels.Connections;
using PoweredBy.Domain.Connections.Helpers;
using PoweredBy.Domain.Utils;

namespace PoweredBy.Domain.Connections
{
    public abstract class PlatformConnectionServiceBase<TPlatformConnectionSettingsParams, TConnectionsDetails>
        : IPlatformConnectionService<TPlatformConnectionSettingsParams, TConnectionsDetails>
        where TPlatformConnectionSettingsParams : IPlatformConnectionSettingsParams
        where TConnectionsDetails : ConnectionsDetailsBase
    {
        private readonly IConnectionEncryption _connectionEncryption;
        private readonly IPlatformConnectionRepository _connectionRepository;
        private readonly ILogger<IPlatformConnectionService<TPlatformConnectionSettingsParams, TConnectionsDetails>>
            _logger;

        private readonly IConnectionNameValidator _connectionNameValidator;
        /// <summary>
        /// Maps each accepted connection type to the platform ids it may be stored with. The first
        /// id of each array is the default platform that ResolvePlatformId picks, so the order of
        /// the array matters.
        /// </summary>
        private readonly IReadOnlyDictionary<PlatformConnectionType, int[]> _supportedConnectionTypeMappings;
        private readonly TimeProvider _timeProvider;
        private readonly IUserInfoProvider _userInfoProvider;

        /// <summary>
        /// Turns caller parameters into the settings model that gets serialized and encrypted; it
        /// runs on every Create and Update, before any of the other resolvers.
        /// </summary>
        protected abstract TConnectionsDetails ResolveConnectionSettings(TPlatformConnectionSettingsParams settingsParams);

        /// <summary>
        /// Supplies the Domain column of the stored record and is called with the same arguments as
        /// the other resolvers while the entry is mapped.
        /// </summary>
        protected abstract string ResolveDomain(
            string name,
            PlatformConnectionType connectionType,
            TPlatformConnectionSettingsParams settingsParams);

        protected PlatformConnectionServiceBase(
            IPlatformConnectionRepository connectionRepository,
            IConnectionEncryption connectionEncryption,
            IUserInfoProvider userInfoProvider,
            TimeProvider timeProvider,
            IReadOnlyDictionary<PlatformConnectionType, int[]> supportedConnectionTypeMappings,
            IConnectionFactory connectionFactory,
            ILogger<IPlatformConnectionService<TPlatformConnectionSettingsParams, TConnectionsDetails>> logger,
            IConnectionNameValidator connectionNameValidator)
        {
            _connectionRepository = connectionRepository ?? throw new ArgumentNullException(nameof(connectionRepository));
            _connectionEncryption = connectionEncryption ?? throw new ArgumentNullException(nameof(connectionEncryption));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
            _supportedConnectionTypeMappings = supportedConnectionTypeMappings ??
                                               throw new ArgumentNullException(nameof(supportedConnectionTypeMappings));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _connectionNameValidator = connectionNameValidator ?? throw new ArgumentNullException(nameof(connectionNameValidator));

            // An empty table would make every connection type invalid, so construction fails at
            // once instead of every later call failing.
            if (supportedConnectionTypeMappings.Count == 0)
            {
                throw new ArgumentException("No supported connection types provided.", nameof(supportedConnectionTypeMappings));
            }
        }

        public PlatformConnectionUnencryptedEntry<TConnectionsDetails> Create(
            string name,
            PlatformConnectionType connectionType,
            TPlatformConnectionSettingsParams settingsParams,
            bool ensureUniqueName = false)
        {
            ThrowIf.Argument.IsEmpty(name, nameof(name));
            ThrowIf.Argument.IsNull(connectionType, nameof(connectionType));
            ThrowIf.Argument.IsNull(settingsParams, nameof(settingsParams));

            // The type is checked without a platform here because the platform id is only derived
            // later from the settings, so only membership in the table is required.
            ThrowIfInvalidConnectionType(connectionType);
            // With ensureUniqueName the duplicate check is skipped and the repository's
            // InsertWithUniqueName is used instead, so a clashing name does not raise
            // DuplicateConnectionNameException from this method.
            if (!ensureUniqueName)
            {
                ThrowIfExistingConnectionName(name, connectionType);
            }

            var newEntity = MapToPlatformConnectionEntry(name, connectionType, settingsParams);
            if (ensureUniqueName)
            {
                _connectionRepository.InsertWithUniqueName(newEntity);
            }
            else
            {
                _connectionRepository.Insert(newEntity);
            }

            // The returned settings come from decoding the stored string again, not from the
            // parameters, so the result matches what was written, including any values that
            // ResolveConnectionSettings filled in.
            return MapToPlatformConnectionUnencryptedEntry(newEntity,
                MapToConnectionDetails(newEntity.Settings!));
        }

        public virtual PlatformConnectionUnencryptedEntry<TConnectionsDetails>? Get(int id)
        {
            ThrowIf.Argument.IsNegativeOrZero(id, nameof(id));

            var existingEntity = _connectionRepository.GetById(id);
            // A missing record and a record with null or empty settings both give null, so callers
            // cannot tell the two cases apart.
            if (existingEntity == null || string.IsNullOrEmpty(existingEntity.Settings))
            {
                return null;
            }

            // A stored type that is not a member of the enum raises InvalidEnumArgumentException
            // listing the defined values. A defined type is then checked together with the stored
            // platform, so a record whose platform id is not in that type's array raises
            // UnsupportedConnectionTypeException.
            if (Enum.IsDefined(typeof(PlatformConnectionType), existingEntity.ConnectionType))
            {
                ThrowIfInvalidConnectionType(existingEntity.ConnectionType, existingEntity.Platform);
            }
            else
            {
                throw new InvalidEnumArgumentException(
                    "Unsupported connection type provided! Supported types: " + string.Join(",",
                        Enum.GetValues(typeof(PlatformConnectionType))) + '.');
            }

            var details = MapToConnectionDetails(existingEntity.Settings);

            return MapToPlatformConnectionUnencryptedEntry(existingEntity, details);
        }

        /// <summary>
        /// Updates an existing connection configuration in the database with the provided values.
        /// </summary>
        /// <param name="id">Primary key of the record.</param>
        /// <param name="name">Connection name.</param>
        /// <param name="settingsParams">Updated settings information.</param>
        /// <param name="resetSecrets">Optional list of write-only secret properties that must be explicitly cleared (reset to empty value) during this update.
        /// Use this when intentionally clearing credentials (e.g. removing a password); if not provided, 
        /// empty write-only secret property values are preserved unchanged.
        /// </param>
        /// <returns>Updated filled entry object. Null if not found.</returns>
        public PlatformConnectionUnencryptedEntry<TConnectionsDetails>? Update(int id, string name,
            TPlatformConnectionSettingsParams settingsParams,
            IReadOnlyCollection<string>? resetSecrets = null)
        {
            ThrowIf.Argument.IsNegativeOrZero(id, nameof(id));
            ThrowIf.Argument.IsEmpty(name, nameof(name));
            ThrowIf.Argument.IsNull(settingsParams, nameof(settingsParams));

            var existingEntity = _connectionRepository.GetById(id);

            if (existingEntity == null)
            {
                return null;
            }

            // The record's own type and platform are checked; Update never changes the connection
            // type, and a record whose platform is no longer allowed fails here before anything is
            // written.
            ThrowIfInvalidConnectionType(existingEntity.ConnectionType, existingEntity.Platform);
            // The duplicate check runs only when the name changes, so saving a record under its
            // current name does not collide with itself.
            if (existingEntity.Name != name)
            {
                ThrowIfExistingConnectionName(name, existingEntity.ConnectionType);
            }

            // Existing settings are decoded only so that unchanged secrets can be carried over;
            // when the stored settings are empty there is nothing to restore from.
            var existingSettings = !string.IsNullOrEmpty(existingEntity.Settings)
                ? MapToConnectionDetails(existingEntity.Settings)
                : null;

            // The original CreatedOn is passed through so the update keeps the creation time.
            // CustomerId, platform, domain and tags are recomputed, and TestStatus goes back to
            // NotTested on every update.
            var updatedEntry = MapToPlatformConnectionEntry(name, existingEntity.ConnectionType, settingsParams,
                existingEntity.CreatedOn, existingSettings, resetSecrets);
            // The freshly mapped entry carries no id, so the existing key is copied in for the
            // repository to update the right row.
            updatedEntry.Id = existingEntity.Id;
            _connectionRepository.Update(updatedEntry);

            return MapToPlatformConnectionUnencryptedEntry(updatedEntry,
                MapToConnectionDetails(updatedEntry.Settings!));
        }

        protected void FillDomainNameFromSettingsIfNeeded(
            PlatformConnectionUnencryptedEntry<TConnectionsDetails> connectionEntry)
        {
        }

        /// <summary>
        /// Resolves the connection type stored for the platform connection. 
        /// </summary>
        protected virtual PlatformConnectionType ResolveConnectionType(
            string name,
            PlatformConnectionType connectionType,
            TPlatformConnectionSettingsParams parameters)
        {
            return connectionType;
        }

        /// <summary>
        /// Resolves name from connection type as what does the name of the platform _connection_ instance means in context. 
        /// </summary>
        protected virtual string ResolveName(
            string name,
            PlatformConnectionType connectionType,
            TPlatformConnectionSettingsParams parameters)
        {
            return name;
        }

        /// <summary>
        /// Resolves platform id from connection types as what does the platform id component means in context.
        /// </summary>
        protected virtual int ResolvePlatformId(
            string name,
            PlatformConnectionType connectionType,
            TPlatformConnectionSettingsParams parameters)
        {
            // The default takes the first platform id of the type's array; with a table entry
            // Source -> [A, B], A is stored. An empty array throws here, and a type that is not a
            // key throws KeyNotFoundException from the dictionary indexer, although Create and
            // Update validate the type first.
            if (_supportedConnectionTypeMappings[connectionType].Length == 0)
            {
                throw new InvalidOperationException(
                    $"No supported platform types defined for connection type {connectionType}.");
            }

            return _supportedConnectionTypeMappings[connectionType][0];
        }

        /// <summary>
        /// Resolves metadata from connection types as what the metadata component means in context.
        /// </summary>
        protected virtual string? ResolveTags(
            string name,
            PlatformConnectionType connectionType,
            TPlatformConnectionSettingsParams parameters)
        {
            return null;
        }

        private PlatformConnectionEntry MapToPlatformConnectionEntry(
            string name,
            PlatformConnectionType connectionType,
            TPlatformConnectionSettingsParams settingsParams,
            DateTime? createdOn = null,
            TConnectionsDetails? existingSettings = null,
            IReadOnlyCollection<string>? resetSecrets = null)
        {
            // Secret restoration runs only when an existing model is passed, which is the Update
            // path. Create passes no model, so a new record holds exactly what
            // ResolveConnectionSettings produced.
            var connectionDetails = ResolveConnectionSettings(settingsParams);
            if (existingSettings != null)
            {
                WriteOnlySecretHelper.RestoreUnsetSecrets(connectionDetails, existingSettings, resetSecrets);
            }
            // Encryption comes after restoration so that the stored string includes any
            // carried-over secrets.
            var settings = SerializeAndEncrypt(connectionDetails);

            // Each resolver gets the caller's original name and type, not the resolved ones.
            // Overriding ResolveName or ResolveConnectionType therefore does not change what
            // ResolvePlatformId, ResolveDomain or ResolveTags see.
            var entry = new PlatformConnectionEntry
            {
                CustomerId = _userInfoProvider.CurrentUser.CustomerId,
                Platform = ResolvePlatformId(name, connectionType, settingsParams),
                Domain = ResolveDomain(name, connectionType, settingsParams),
                Name = ResolveName(name, connectionType, settingsParams),
                ConnectionType = ResolveConnectionType(name, connectionType, settingsParams),
                Settings = settings,
                TestStatus = PlatformConnectionStatus.NotTested,
                Tags = ResolveTags(name, connectionType, settingsParams),
                CreatedOn = createdOn ?? _timeProvider.GetUtcNow().DateTime
            };

            return entry;
        }

        private TConnectionsDetails MapToConnectionDetails(string settings)
        {
            // A string that starts with either prefix is treated as encrypted and decrypted first;
            // anything else is parsed as plain JSON, so unencrypted settings still load.
            if (settings.StartsWith("melvevia_") ||
                settings.StartsWith("powerd_"))
            {
                settings = _connectionEncryption.Decrypt(settings);
            }

            // A JSON literal null deserializes to null and is reported as DatabaseException, while
            // malformed JSON throws from Newtonsoft itself.
            var details = JsonConvert.DeserializeObject<TConnectionsDetails>(settings);
            if (details == null)
            {
                throw new DatabaseException("Failed to deserialize connection settings.");
            }

            return details;
        }

        private string SerializeAndEncrypt(TConnectionsDetails connectionDetails)
        {
            // Serialization uses default Newtonsoft settings, and the result is always passed to
            // Encrypt before it is stored.
            var serialized = JsonConvert.SerializeObject(connectionDetails);
            return _connectionEncryption.Encrypt(serialized);
        }

        private bool IsValidConnectionType(PlatformConnectionType connectionType, int? platform = null)
        {
            // Without a platform, only the key is checked; with one, the id must also appear in
            // that type's array. For example, with Source -> [A, B], (Source, null) and (Source,
            // B) pass, while (Source, C) and any other type fail.
            return _supportedConnectionTypeMappings.ContainsKey(connectionType) &&
                   (platform == null || _supportedConnectionTypeMappings[connectionType].Contains(platform.Value));
        }

        private PlatformConnectionUnencryptedEntry<TConnectionsDetails> MapToPlatformConnectionUnencryptedEntry(
            PlatformConnectionEntry entity, TConnectionsDetails details)
        {
            // Copies the record's columns and swaps the encrypted Settings string for the decoded
            // model; MigratedFromVersion is passed through as stored.
            return new PlatformConnectionUnencryptedEntry<TConnectionsDetails>()
            {
                Id = entity.Id,
                CustomerId = entity.CustomerId,
                Platform = entity.Platform,
                Domain = entity.Domain,
                Name = entity.Name,
                ConnectionType = entity.ConnectionType,
                Settings = details,
                TestStatus = entity.TestStatus,
                MigratedFromVersion = entity.MigratedFromVersion,
                Tags = entity.Tags,
                CreatedOn = entity.CreatedOn
            };
        }

        private void ThrowIfExistingConnectionName(string name, PlatformConnectionType connectionType)
        {
            // The lookup is by name and connection type, and a match raises
            // DuplicateConnectionNameException, which carries no detail about the clash.
            if (_connectionNameValidator.ConnectionNameExistsForCustomerAndPlatformType(name, connectionType))
            {
                throw new DuplicateConnectionNameException();
            }
        }

        private void ThrowIfInvalidConnectionType(
            PlatformConnectionType connectionType,
            int? platform = null)

        {
            if (!IsValidConnectionType(connectionType, platform))
            {
                throw new UnsupportedConnectionTypeException();
            }
        }
    }
}

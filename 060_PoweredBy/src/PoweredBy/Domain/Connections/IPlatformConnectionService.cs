using mireza.Migration.Core;
using PoweredBy.Domain.Connections.Helpers;
using PoweredBy.Domain.Connections.ParameterModels;
using PoweredBy.Domain.ConfigurationModels.Connections;
using System.Collections.Generic;

namespace PoweredBy.Domain.Connections
{
    /// <summary>
    /// Service for Platform connection manipulation
    /// </summary>
    public interface IPlatformConnectionService<in PlatformConnectionSettingsParams, TConnectionsDetails>
        where TConnectionsDetails : ConnectionsDetailsBase
        where PlatformConnectionSettingsParams : IPlatformConnectionSettingsParams
    {
        /// <summary>
        /// Stores a new platform connection for this account
        /// </summary>
        /// <param name="name">The name the user has called the connection</param>
        /// <param name="connectionType">The type of action the platform will perform with the data that it retrieves
        /// from source platforms, as an S or as a D</param>
        /// <param name="parameters">The collection of connection details that the user has provided to use
        /// when connecting to the source or destination platform</param>
        /// <param name="ensureUniqueName">Flag to whether or not check if the name is unique</param>
        PlatformConnectionUnencryptedEntry<TConnectionsDetails> Create(string name,
            PlatformConnectionType connectionType, PlatformConnectionSettingsParams parameters,
            bool ensureUniqueName = false);

        /// <summary>
        /// Gets the connection under the given id
        /// </summary>
        /// <param name="id">
        /// The id of the connection
        /// </param>
        PlatformConnectionUnencryptedEntry<TConnectionsDetails> Get(int id);

        /// <summary>
        /// Update the platform connection with the new settings. 
        ///
        /// For secrets, such as password the user should not be aware of leaving it unchanged, leave them as an empty string.
        /// </summary>
        /// <param name="id">The unique id of the connection to be updated</param>
        /// <param name="name">The name the user has called the connection must also be passed in to be preserved
        /// after the update</param>
        /// <param name="parameters">The collection of connection details that the user has provided to use
        /// when connecting to the source or destination platform</param>
        /// <param name="resetSecrets">
        /// Collection of secret property names (such as Password, PrivateKeyPassword) that must not be updated
        /// and will be set to empty.
        /// </param>
        PlatformConnectionUnencryptedEntry<TConnectionsDetails> Update(int id, string name,
            PlatformConnectionSettingsParams parameters,
            IReadOnlyCollection<string> resetSecrets = null);
    }
}

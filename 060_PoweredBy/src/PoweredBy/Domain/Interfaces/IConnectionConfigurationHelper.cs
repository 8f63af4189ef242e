using mireza.Migration.Core;
using System;

namespace PoweredBy.Domain.Interfaces;

/// <summary>
/// Builds configurations by combining them with stored platform connections.
/// </summary>
public interface IConnectionConfigurationHelper
{
	/// <summary>
	/// Merges configuration with connection data and enriches cloud app IDs from metadata if available
	/// </summary>
	Configuration MergeConnectionToConfiguration( int connectionId, string key = null );

	/// <summary>
	/// Combines a source and a destination connection into the configuration with the given id.
	/// </summary>
	Configuration MergeConnectionsToConfiguration( int sourceConnectionId, int destinationConnectionId, Guid customerId, Guid configurationId );

	void MergeConnectionFiles( int sourceConnectionId, int destinationConnectionId, Guid configurationId );

	/// <summary>
	/// Builds a configuration for one connection so that the connection can be tested.
	/// </summary>
	Configuration PrepareConnectionToTest( int connectionId, Guid customerId );
}

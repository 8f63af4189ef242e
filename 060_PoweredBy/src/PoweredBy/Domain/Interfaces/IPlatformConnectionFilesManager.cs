/*
 * Manages files attached to platform connections: copies them for connection tests and between
 * connections, prepares them for a migration start, and updates, parses, removes and sizes a
 * connection's uploaded file. Nullable annotations mark which strings and results may be null.
 */
#nullable enable
using mireza.Migration.Core;
using PoweredBy.Common.Models;
using System;
using System.IO;

namespace PoweredBy.Domain.Interfaces;

public interface IPlatformConnectionFilesManager
{
	void SynchronizeConnectionFilesToTest( int connectionId, Configuration configuration, Guid customerId, string appFolderName, PlatformType platformType, string? key );
	void SynchronizeConnectionFiles( int sourceConnectionId, int destinationConnectionId, Guid configurationId );
	void PreparingMigrationFilesData( StartMigrationData data, Configuration configuration );
	/// <summary>
	/// Returns both paths through out parameters, which the language requires to be assigned before
	/// a normal return.
	/// </summary>
	void BuildMigrationPath( StartMigrationData data, Configuration configuration, out string rootFolder, out string temporaryConfigurationPath );
	string? UpdatePlatformConnectionFile( string relativePath, int platformConnectionId, string configPropertyName, bool forceUpdate = false );

	/// <summary>
	/// The Json variant returns parsed file parameters instead of a string; both variants may
	/// return null.
	/// </summary>
	ParsedJsonFileParams? UpdatePlatformConnectionFileJson( string relativePath, int platformConnectionId, string configPropertyName, bool forceUpdate = false );
	void RemovePlatformConnectionFile( int platformConnectionId, string configPropertyName );
	ParsedJsonFileParams? GetParsedJsonFileDataParams( string? relativePath );
	FileInfo GetUploadedPlatformConnectionFileInfo( string platformConnectionFileRelativePath );
	long? GetConnectionFileSize( int connectionId );
}

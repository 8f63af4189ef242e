/*
 * Describes one provisioned pair of metadata and data containers: their URIs and wrappers,
 * encryption key, folder flag, its own and parent ids, temp file paths for the manifest and
 * user-group map, and package size and count.
 */
using System;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IProvisionedMigrationContainersInfo
	{
		bool IsFolder { get; set; }
		string MetadataContainerUri { get; set; }
		string DataContainerUri { get; set; }
		string EncryptionKey { get; set; }
		Guid ContainerId { get; set; }

		string ManifestTempFile { get; set; }
		string UserGroupMapTempFile { get; set; }

		long PackageSize { get; set; }
		int PackageCount { get; set; }

		/// <summary>
		/// Document ids gathered as results for this container.
		/// </summary>
		List<string> DocumentIdsResults { get; set; }

		Guid ParentContainerId { get; set; }
		ICloudContainerWrapper MetadataContainer { get; set; }
		ICloudContainerWrapper DataContainer { get; set; }
		
	}
}

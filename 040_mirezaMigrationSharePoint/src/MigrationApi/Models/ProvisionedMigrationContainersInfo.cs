using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using System;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.MigrationApi.Models
{
    /// <summary>
    /// One package of the Migration API: its metadata and data containers (uri and client), the
    /// Base64 key its files are encrypted with, its temp files and running size and count.
    /// </summary>
    public class ProvisionedMigrationContainersInfo : IProvisionedMigrationContainersInfo
    {
        public bool IsFolder { get; set; }
        public string MetadataContainerUri { get; set; }
        public string DataContainerUri { get; set; }
        public string EncryptionKey { get; set; }
        public Guid ContainerId { get; set; }
        public string ManifestTempFile { get; set; }
        public string UserGroupMapTempFile { get; set; }
        public long PackageSize { get; set; }
        public int PackageCount { get; set; }
        public List<string> DocumentIdsResults { get; set; } = new List<string>();
        public Guid ParentContainerId { get; set; }
        public ICloudContainerWrapper MetadataContainer { get; set; }
        public ICloudContainerWrapper DataContainer { get; set; }
    }
}

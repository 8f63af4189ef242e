using mireza.Migration.SharePoint.DeploymentManifest;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using System;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.MigrationApi.Models
{
    /// <summary>
    /// What the manifest builder needs to write one file or folder into a package: ids, path,
    /// times, people, permissions, encryption and versions.
    /// </summary>
    public class ManifestArguments : IManifestArguments
    {
        public string InitializationVector { get; set; }
        public string Md5Hash { get; set; }
        public SPObjectType SpObjectType { get; set; }
        public string Id { get; set; }
        public string ListItemUniqueId { get; set; }
        public string Path { get; set; }
        public string Name { get; set; }
        public DateTime TimeCreated { get; set; }
        public DateTime TimeLastModified { get; set; }
        public DeploymentAssignmentExtended Author { get; set; }
        public DeploymentAssignmentExtended ModifiedBy { get; set; }
        public string OriginalLocation { get; set; }
        public string SourceFileHash { get; set; }
        public List<DeploymentAssignmentExtended> DeploymentAssignments { get; set; }
        public List<DeploymentAssignmentExtended> ParentDeploymentAssignments { get; set; }
        public string AzureId { get; set; }
        public string ParentFolderId { get; set; }
        public DeploymentRoles DeploymentRoles { get; set; }
        public long FileSize { get; set; }
        public int ListItemId { get; set; }
        public Dictionary<string, object> Metadata { get; set; } = new Dictionary<string, object>();
        public bool IsFolder { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
        public List<ManifestArgumentsVersion> Versions { get; set; } = new List<ManifestArgumentsVersion>();
        public string CheckInComment { get; set; }
    }

    /// <summary>
    /// One earlier version of a file, written into the package beside the current one.
    /// </summary>
    public class ManifestArgumentsVersion
    {
        public string Id { get; set; }
        public string ListItemUniqueId { get; set; }
        public int ListItemId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string ParentFolderId { get; set; }
        public string AzureId { get; set; }
        public string Version { get; set; }
        public string CheckInComment { get; set; }
        public string InitializationVector { get; set; }
        public string Md5Hash { get; set; }
        public long FileSize { get; set; }
        public DateTime TimeCreated { get; set; }
        public DateTime TimeLastModified { get; set; }
        public DeploymentAssignmentExtended Author { get; set; }
        public DeploymentAssignmentExtended ModifiedBy { get; set; }
    }
}

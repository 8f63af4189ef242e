/*
 * Declares the per-item data used to write a deployment manifest entry: identity, path and name,
 * timestamps, author and editor, security assignments and roles, size, metadata, folder flag,
 * versions and check-in comment, plus an initialization vector and hashes. Every member has both a
 * getter and a setter.
 */
using System;
using System.Collections.Generic;
using mireza.Migration.SharePoint.DeploymentManifest;
using mireza.Migration.SharePoint.MigrationApi.Models;

namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IManifestArguments
	{
		/// <summary>
		/// Held as a string, as is Md5Hash.
		/// </summary>
		string InitializationVector { get; set; }
		string Md5Hash { get; set; }
		SPObjectType SpObjectType { get; set; }
		
		string Id { get; set; }
		string ListItemUniqueId { get; set; }
		string Path { get; set; }
		string Name { get; set; }
		
		DateTime TimeCreated { get; set; }
		DateTime TimeLastModified { get; set; }
		DeploymentAssignmentExtended Author { get; set; }
		DeploymentAssignmentExtended ModifiedBy { get; set; }
		string OriginalLocation { get; set; }
		string SourceFileHash { get; set; }
		/// <summary>
		/// One list holds the item's own assignments; ParentDeploymentAssignments holds its
		/// parent's.
		/// </summary>
		List<DeploymentAssignmentExtended> DeploymentAssignments { get; set; }
		List<DeploymentAssignmentExtended> ParentDeploymentAssignments { get; set; }

		string AzureId { get; set; }
		string ParentFolderId { get; set; }
		DeploymentRoles DeploymentRoles { get; set; }

		long FileSize { get; set; }
		int ListItemId { get; set; }
		Dictionary<string, object> Metadata { get; set; }
		
		bool IsFolder { get; set; }
		string Description { get; set; }
		string Title { get; set; }
		string Version { get; set; }
		/// <summary>
		/// Holds the version list, while Version holds a single version string.
		/// </summary>
		List<ManifestArgumentsVersion> Versions { get; set; }
		string CheckInComment { get; set; }

	}
}

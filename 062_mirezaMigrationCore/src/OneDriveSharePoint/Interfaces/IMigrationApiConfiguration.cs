/*
 * Holds the site, web, list and folder identifiers for the SharePoint migration API. Many Guid and
 * path properties have setters so they can be filled in after construction, and Validate checks
 * the values.
 */
using System;

namespace mireza.Migration.Core.OneDriveSharePoint.Interfaces
{
   public interface IMigrationApiConfiguration
   {
      string Host { get; }
      string ListServerRelativePathLastSegment { get; set; }
      string ParentSite { get; }
      string SiteUrl { get; }
      Guid RootFolderParentId { get; set; }
      Guid RootFolderId { get; set; }
      Guid WebId { get; set; }
      Guid ListId { get; set; }
      string ParentWebUrl { get; }
      string ListUrl { get; set; }
      Guid SiteId { get; set; }
      string MicrosoftGraphSiteIdentifier { get; }
      string ListServerRelativePath { get; set; }

      void Validate();
   }
}

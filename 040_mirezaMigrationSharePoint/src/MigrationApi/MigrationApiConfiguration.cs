/*
 * Describes the target SharePoint site for a migration API run. The constructor takes an absolute
 * site URL and splits it into scheme plus host, host alone, and path. The site, web, list and
 * folder identifiers start empty and must be set by the caller before Validate is called, which
 * throws on any that is still empty. MicrosoftGraphSiteIdentifier joins host, site id and web id
 * into one string.
 */
using System;
using mireza.Common;
using mireza.Migration.Core.OneDriveSharePoint.Interfaces;

namespace mireza.Migration.SharePoint.MigrationApi
{
    public class MigrationApiConfiguration : IMigrationApiConfiguration
    {
        private readonly string host;

        private readonly string parentSite;
        private readonly string parentWebUrl;
        private string listUrl;

        private string listServerRelativePath;
        private string listServerRelativePathLastSegment;
        private Guid siteId;

        public MigrationApiConfiguration(string siteUrl)
        {
            // Rejects an empty URL first; new Uri below then throws for any string that is not an
            // absolute URI.
            ThrowIf.Argument.IsEmpty(siteUrl, "siteUrl");
            SiteUrl = siteUrl;

            var u = new Uri(SiteUrl);

            parentSite = u.Scheme + "://" + u.Host;
            parentWebUrl = u.AbsolutePath;
            host = u.Host;
        }

        public string Host => host;

        public string ParentSite => parentSite;

        public string ParentWebUrl => parentWebUrl;

        public string ListUrl
        {
            get => listUrl;
            set => listUrl = value;
        }

        public string ListServerRelativePath
        {
            get => listServerRelativePath;
            set => listServerRelativePath = value;
        }

        public string ListServerRelativePathLastSegment
        {
            get => listServerRelativePathLastSegment;
            set => listServerRelativePathLastSegment = value;
        }

        public Guid SiteId
        {
            get => siteId;
            set => siteId = value;
        }

        public string SiteUrl { get; }

        public Guid RootFolderParentId { get; set; }

        public Guid RootFolderId { get; set; }

        public Guid WebId { get; set; }

        public Guid ListId { get; set; }

        /// <summary>
        /// Formatted as host, colon, site id, comma, web id, so it reflects whatever ids have been
        /// set when it is read.
        /// </summary>
        public string MicrosoftGraphSiteIdentifier => $"{Host}:{SiteId},{WebId}";

        public void Validate()
        {
            ThrowIf.Argument.IsEmpty(RootFolderParentId, "RootFolderParentId");
            ThrowIf.Argument.IsEmpty(RootFolderId, "RootFolderId");
            ThrowIf.Argument.IsEmpty(WebId, "WebId");
            ThrowIf.Argument.IsEmpty(ListId, "ListId");
            ThrowIf.Argument.IsEmpty(SiteId, "SiteId");
            ThrowIf.Argument.IsEmpty(MicrosoftGraphSiteIdentifier, "MicrosoftGraphSiteIdentifier");
        }
    }
}

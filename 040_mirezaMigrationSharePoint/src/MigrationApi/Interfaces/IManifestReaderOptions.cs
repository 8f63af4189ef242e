/*
 * Carries the manifest path, site URL and list id that SaveManifest receives.
 */
using System;

namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IManifestReaderOptions
    {
        string ManifestPath { get; set; }
        string SiteUrl { get; set; }
        Guid ListId { get; set; }

    }
}

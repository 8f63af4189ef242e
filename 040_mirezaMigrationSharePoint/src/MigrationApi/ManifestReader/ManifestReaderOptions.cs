/*
 * Holds the manifest path, site URL and list id that manifest readers receive through
 * IManifestReaderOptions.
 */
using System;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;

namespace mireza.Migration.SharePoint.MigrationApi.ManifestReader {
    public class ManifestReaderOptions : IManifestReaderOptions {
        public string ManifestPath { get; set; }
        public string SiteUrl { get; set; }
        public Guid ListId { get; set; }
    }
}

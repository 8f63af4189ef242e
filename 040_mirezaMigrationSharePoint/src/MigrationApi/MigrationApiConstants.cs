namespace mireza.Migration.SharePoint.MigrationApi
{
    /// <summary>Fixed values of a SharePoint Migration API import package.</summary>
    internal static class MigrationApiConstants
    {
        /// <summary>Schema version written to SystemData.xml.</summary>
        public const string Version160 = "16.0.0.0";

        /// <summary>The manifest file listed in SystemData.xml.</summary>
        public const string ManifestFileName = "Manifest.xml";

        /// <summary>Opening text of a manifest temp file; SPObject elements are appended after it.</summary>
        public const string XmlManifestContainer = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<SPObjects xmlns=\"urn:deployment-manifest-schema\">\r\n";

        /// <summary>Scope of a principal that is a SharePoint (site) group.</summary>
        public const string ScopeSite = "site";

        /// <summary>Scope of a principal that is a single user.</summary>
        public const string ScopeUser = "user";
    }

    /// <summary>Default XML namespaces of the package files.</summary>
    internal static class SchemaNamespace
    {
        /// <summary>Export settings and requirements files.</summary>
        public const string SiteManifestSchemaV400 = "urn:deployment-exportsettings-schema";

        /// <summary>SystemData.xml.</summary>
        public const string SiteManifestSchemaV303 = "urn:deployment-systemdata-schema";
    }
}

namespace mireza.Migration.SharePoint.MigrationApi.ManifestReader
{
    /// <summary>How the objects of a downloaded Manifest.xml are read one by one.</summary>
    internal static class DeploymentManifestXmlConsts
    {
        /// <summary>The element of one manifest object (read as <c>SPGenericObject</c>).</summary>
        public const string DeploymentManifest = "SPObject";

        /// <summary>The XML namespace of the manifest objects.</summary>
        public const string DeploymentItem = "urn:deployment-manifest-schema";
    }
}

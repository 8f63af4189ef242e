using System;
using System.Xml.Serialization;

namespace mireza.Migration.SharePoint.DeploymentExportSettings
{
    /// <summary>ExportSettings.xml of a package: where it comes from and what it carries.</summary>
    [Serializable]
    [XmlType(Namespace = "urn:deployment-exportsettings-schema")]
    [XmlRoot("ExportSettings", Namespace = "urn:deployment-exportsettings-schema", IsNullable = false)]
    public class SPExportSettings
    {
        [XmlAttribute] public string SiteUrl { get; set; }
        [XmlAttribute] public SPIncludeSecurity IncludeSecurity { get; set; }
        [XmlAttribute] public string SourceType { get; set; }
        [XmlAttribute] public string DetailedSource { get; set; }
        [XmlAttribute] public bool IncludeFileVersions { get; set; }
        [XmlAttribute] public bool ExcludeDependencies { get; set; }
        [XmlAttribute] public bool NoLogFile { get; set; }
        [XmlAttribute] public bool NoFileCompression { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-exportsettings-schema")]
    public enum SPIncludeSecurity
    {
        All,
    }
}

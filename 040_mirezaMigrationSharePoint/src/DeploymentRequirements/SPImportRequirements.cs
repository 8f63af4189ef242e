using System;
using System.Xml.Serialization;

namespace mireza.Migration.SharePoint.DeploymentRequirements
{
    /// <summary>Requirements.xml of a package: the features, templates and languages the import needs.</summary>
    [Serializable]
    [XmlType(Namespace = "urn:deployment-requirements-schema")]
    [XmlRoot("Requirements", Namespace = "urn:deployment-requirements-schema", IsNullable = false)]
    public class SPImportRequirements
    {
        [XmlElement("Requirement")]
        public SPRequirement[] Requirement { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-requirements-schema")]
    public class SPRequirement
    {
        [XmlAttribute] public SPRequirementObjectType Type { get; set; }
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Name { get; set; }
    }
}

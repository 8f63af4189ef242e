using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace mireza.Migration.SharePoint.DeploymentRequirements
{
    [Serializable()]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [XmlType(Namespace = "urn:deployment-requirements-schema")]
    public enum SPRequirementObjectType
    {

        FeatureDefinition,

        WebTemplate,

        WebPart,

        Language,
    }
}

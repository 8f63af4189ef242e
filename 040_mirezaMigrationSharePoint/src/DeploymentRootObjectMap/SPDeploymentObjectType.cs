using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace mireza.Migration.SharePoint.DeploymentRootObjectMap
{
    [Serializable()]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [XmlType(Namespace = "urn:deployment-rootobjectmap-schema")]
    public enum SPDeploymentObjectType
    {
        Web,

        ListItem,

        File,
    }

}

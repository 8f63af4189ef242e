using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace mireza.Migration.SharePoint.DeploymentManifest
{
    [Serializable()]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum TRUEFALSE
    {
        TRUE,
        FALSE,
        @true,
        @false
    }
}

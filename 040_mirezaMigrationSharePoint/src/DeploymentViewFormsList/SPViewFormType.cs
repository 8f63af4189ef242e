using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace mireza.Migration.SharePoint.DeploymentViewFormsList
{
    [Serializable()]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [XmlType(AnonymousType = true, Namespace = "urn:deployment-viewformlist-schema")]
    public enum SPViewFormType
    {
        View,
        Forms,
    }
}

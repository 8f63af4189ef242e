using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.DeploymentSystemData
{
    [Serializable()]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [XmlType(AnonymousType = true, Namespace = "urn:deployment-systemdata-schema")]
    public enum SPSystemObjectType
    {
        Web,
        Folder,
        List,
        ListItem,
        File,
    }
}

using System;
using System.Xml.Serialization;

namespace mireza.Migration.SharePoint.DeploymentRootObjectMap
{
    /// <summary>
    /// One root object of a package's RootObjectMap.xml: the object a package is rooted at and the
    /// web it belongs to.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:deployment-rootobjectmap-schema")]
    public partial class SPRootObject
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public SPDeploymentObjectType Type { get; set; }
        [XmlAttribute] public string ParentId { get; set; }
        [XmlAttribute] public string WebUrl { get; set; }
        [XmlAttribute] public string Url { get; set; }
        [XmlAttribute] public bool IsSiteRoot { get; set; }
    }
}

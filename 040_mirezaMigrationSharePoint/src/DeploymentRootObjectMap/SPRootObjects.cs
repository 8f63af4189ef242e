using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;

#pragma warning disable SA1403 // File may only contain a single namespace
namespace mireza.Migration.SharePoint.DeploymentRootObjectMap
#pragma warning restore SA1403 // File may only contain a single namespace
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(Namespace = "urn:deployment-rootobjectmap-schema")]
    [XmlRootAttribute("RootObjects", Namespace = "urn:deployment-rootobjectmap-schema", IsNullable = false)]
    public partial class SPRootObjects {

        private SPRootObject[] rootObjectField;

        /// <remarks/>
        [XmlElementAttribute("RootObject")]
        public SPRootObject[] RootObject {
            get {
                return this.rootObjectField;
            }
            set {
                this.rootObjectField = value;
            }
        }
    }
}

using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;

namespace mireza.Migration.SharePoint.DeploymentViewFormsList
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(Namespace = "urn:deployment-viewformlist-schema")]
    public partial class SPViewForm {

        private string idField;

        private SPViewFormType typeField;

        /// <remarks/>
        [XmlAttributeAttribute]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public SPViewFormType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
}

#pragma warning disable SA1403 // File may only contain a single namespace
namespace mireza.Migration.SharePoint.DeploymentViewFormsList
#pragma warning restore SA1403 // File may only contain a single namespace
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(Namespace = "urn:deployment-viewformlist-schema")]
    [XmlRootAttribute("ViewFormsList", Namespace = "urn:deployment-viewformlist-schema", IsNullable = false)]
    public partial class SPViewFormsList {

        private SPViewForm[] viewFormField;

        /// <remarks/>
        [XmlElementAttribute("ViewForm")]
        public SPViewForm[] ViewForm {
            get {
                return this.viewFormField;
            }
            set {
                this.viewFormField = value;
            }
        }
    }
}

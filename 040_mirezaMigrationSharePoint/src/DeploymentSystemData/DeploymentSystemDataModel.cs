using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;

namespace mireza.Migration.SharePoint.DeploymentSystemData
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(Namespace = "urn:deployment-systemdata-schema")]
    public partial class SPManifestFile {

        private string nameField;

        /// <remarks/>
        [XmlAttributeAttribute]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(Namespace = "urn:deployment-systemdata-schema")]
    public partial class SPRootWebOnlyList {

        private string idField;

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
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(Namespace = "urn:deployment-systemdata-schema")]
    public partial class SPSchemaVersion {

        private string versionField;

        private string buildField;

        private string databaseVersionField;

        private string siteVersionField;

        private int objectsProcessedField;

        private bool objectsProcessedFieldSpecified;

        /// <remarks/>
        [XmlAttributeAttribute]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public string Build {
            get {
                return this.buildField;
            }
            set {
                this.buildField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute(DataType = "nonNegativeInteger")]
        public string DatabaseVersion {
            get {
                return this.databaseVersionField;
            }
            set {
                this.databaseVersionField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public string SiteVersion {
            get {
                return this.siteVersionField;
            }
            set {
                this.siteVersionField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public int ObjectsProcessed {
            get {
                return this.objectsProcessedField;
            }
            set {
                this.objectsProcessedField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute]
        public bool ObjectsProcessedSpecified {
            get {
                return this.objectsProcessedFieldSpecified;
            }
            set {
                this.objectsProcessedFieldSpecified = value;
            }
        }
    }
}

#pragma warning disable SA1403 // File may only contain a single namespace
namespace mireza.Migration.SharePoint.DeploymentSystemData
#pragma warning restore SA1403 // File may only contain a single namespace
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(Namespace = "urn:deployment-systemdata-schema")]
    [XmlRootAttribute("SystemData", Namespace = "urn:deployment-systemdata-schema", IsNullable = false)]
    public partial class SPSystemData {

        private SPSchemaVersion schemaVersionField;

        private SPManifestFile[] manifestFilesField;

        private SPSystemObject[] systemObjectsField;

        private SPRootWebOnlyList[] rootWebOnlyListsField;

        /// <remarks/>
        public SPSchemaVersion SchemaVersion {
            get {
                return this.schemaVersionField;
            }
            set {
                this.schemaVersionField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItemAttribute("ManifestFile", IsNullable = false)]
        public SPManifestFile[] ManifestFiles {
            get {
                return this.manifestFilesField;
            }
            set {
                this.manifestFilesField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItemAttribute("SystemObject", IsNullable = false)]
        public SPSystemObject[] SystemObjects {
            get {
                return this.systemObjectsField;
            }
            set {
                this.systemObjectsField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItemAttribute("List", IsNullable = false)]
        public SPRootWebOnlyList[] RootWebOnlyLists {
            get {
                return this.rootWebOnlyListsField;
            }
            set {
                this.rootWebOnlyListsField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(Namespace = "urn:deployment-systemdata-schema")]
    public partial class SPSystemObject {

        private string idField;

        private SPSystemObjectType typeField;

        private string urlField;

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
        public SPSystemObjectType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
    }
}

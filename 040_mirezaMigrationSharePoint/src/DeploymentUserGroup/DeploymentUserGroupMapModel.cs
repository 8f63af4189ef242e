using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

#pragma warning disable SA1403 // File may only contain a single namespace
namespace mireza.Migration.SharePoint.DeploymentUserGroup
#pragma warning restore SA1403 // File may only contain a single namespace
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(Namespace = "urn:deployment-usergroupmap-schema")]
    public partial class DeploymentGroup
    {
        private DeploymentGroupMember[] memberField;

        private int idField;

        private string nameField;

        private int ownerField;

        private bool ownerIsUserField;

        private string descriptionField;

        private bool onlyAllowMembersViewMembershipField;

        private bool allowMembersEditMembershipField;

        private bool allowRequestToJoinLeaveField;

        private bool autoAcceptRequestToJoinLeaveField;

        private string requestToJoinLeaveEmailSettingField;

        public DeploymentGroup()
        {
            this.onlyAllowMembersViewMembershipField = false;
            this.allowMembersEditMembershipField = false;
            this.allowRequestToJoinLeaveField = false;
            this.autoAcceptRequestToJoinLeaveField = false;
        }

        /// <remarks/>
        [XmlElementAttribute("Member")]
        public DeploymentGroupMember[] Member
        {
            get
            {
                return this.memberField;
            }
            set
            {
                this.memberField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public int Id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public int Owner
        {
            get
            {
                return this.ownerField;
            }
            set
            {
                this.ownerField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public bool OwnerIsUser
        {
            get
            {
                return this.ownerIsUserField;
            }
            set
            {
                this.ownerIsUserField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        [DefaultValueAttribute(false)]
        public bool OnlyAllowMembersViewMembership
        {
            get
            {
                return this.onlyAllowMembersViewMembershipField;
            }
            set
            {
                this.onlyAllowMembersViewMembershipField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        [DefaultValueAttribute(false)]
        public bool AllowMembersEditMembership
        {
            get
            {
                return this.allowMembersEditMembershipField;
            }
            set
            {
                this.allowMembersEditMembershipField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        [DefaultValueAttribute(false)]
        public bool AllowRequestToJoinLeave
        {
            get
            {
                return this.allowRequestToJoinLeaveField;
            }
            set
            {
                this.allowRequestToJoinLeaveField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        [DefaultValueAttribute(false)]
        public bool AutoAcceptRequestToJoinLeave
        {
            get
            {
                return this.autoAcceptRequestToJoinLeaveField;
            }
            set
            {
                this.autoAcceptRequestToJoinLeaveField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public string RequestToJoinLeaveEmailSetting
        {
            get
            {
                return this.requestToJoinLeaveEmailSettingField;
            }
            set
            {
                this.requestToJoinLeaveEmailSettingField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(Namespace = "urn:deployment-usergroupmap-schema")]
    public partial class DeploymentGroupMember
    {
        private int userIdField;

        public DeploymentGroupMember()
        {
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public int UserId
        {
            get
            {
                return this.userIdField;
            }
            set
            {
                this.userIdField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(Namespace = "urn:deployment-usergroupmap-schema")]
    public partial class DeploymentUser
    {
        private int idField;

        private string nameField;

        private string loginField;

        private string emailField;

        private bool isDomainGroupField;

        private bool isSiteAdminField;

        private byte[] systemIdField;

        private bool isDeletedField;

        private string mobilePhoneField;

        private int flagsField;

        private bool flagsFieldSpecified;

        public DeploymentUser()
        {
            this.isDomainGroupField = false;
            this.isSiteAdminField = false;
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public int Id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public string Login
        {
            get
            {
                return this.loginField;
            }
            set
            {
                this.loginField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public string Email
        {
            get
            {
                return this.emailField;
            }
            set
            {
                this.emailField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        [DefaultValueAttribute(false)]
        public bool IsDomainGroup
        {
            get
            {
                return this.isDomainGroupField;
            }
            set
            {
                this.isDomainGroupField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        [DefaultValueAttribute(false)]
        public bool IsSiteAdmin
        {
            get
            {
                return this.isSiteAdminField;
            }
            set
            {
                this.isSiteAdminField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute(DataType = "base64Binary")]
        public byte[] SystemId
        {
            get
            {
                return this.systemIdField;
            }
            set
            {
                this.systemIdField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public bool IsDeleted
        {
            get
            {
                return this.isDeletedField;
            }
            set
            {
                this.isDeletedField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public string MobilePhone
        {
            get
            {
                return this.mobilePhoneField;
            }
            set
            {
                this.mobilePhoneField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute]
        public int Flags
        {
            get
            {
                return this.flagsField;
            }
            set
            {
                this.flagsField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute]
        public bool FlagsSpecified
        {
            get
            {
                return this.flagsFieldSpecified;
            }
            set
            {
                this.flagsFieldSpecified = value;
            }
        }
    }
}

#pragma warning disable SA1403 // File may only contain a single namespace
namespace mireza.Migration.SharePoint.DeploymentUserGroup
#pragma warning restore SA1403 // File may only contain a single namespace
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute]
    [DebuggerStepThroughAttribute]
    [XmlTypeAttribute(Namespace = "urn:deployment-usergroupmap-schema")]
    [XmlRootAttribute("UserGroupMap", Namespace = "urn:deployment-usergroupmap-schema", IsNullable = false)]
    public partial class DeploymentUserGroupMap
    {
        private DeploymentUser[] usersField;

        private DeploymentGroup[] groupsField;

        /// <remarks/>
        [XmlArrayItemAttribute("User", IsNullable = false)]
        public DeploymentUser[] Users
        {
            get
            {
                return this.usersField;
            }
            set
            {
                this.usersField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItemAttribute("Group", IsNullable = false)]
        public DeploymentGroup[] Groups
        {
            get
            {
                return this.groupsField;
            }
            set
            {
                this.groupsField = value;
            }
        }
    }
}

namespace mireza.Migration.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Information about Sharing for Folders and Files
    /// </summary>
    public class ObjectSharingSettings
    {
        /// <summary>
        /// ObjectSharingInformation - ObjSharingInfo from Object
        /// </summary>
        [Common.AllowNull(true)]
        public ObjectSharingInformation ObjectSharingInformation { get; set; }

        /// <summary>
        /// Acl definied on folder or file level with limited info
        /// </summary>
        [Common.AllowNull(true)]
        public List<AclItem> SharingLinkAcls { get; set; }
    }
}

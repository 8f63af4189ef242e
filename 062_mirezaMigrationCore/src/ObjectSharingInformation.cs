namespace mireza.Migration.Core
{
    using System.Collections.Generic;

    /// <summary>
    /// Information about Sharing for Folders and Files
    /// </summary>
    public class ObjectSharingInformation
    {
        /// <summary>
        /// True - if at leas one shared link is shared with one or more guest, otherwise - false
        /// </summary>
        public bool IsSharedWithGuest { get; set; }

        /// <summary>
        /// AnonymousEditLink definied on folder or file level
        /// </summary>
        public string AnonymousEditLink { get; set; }

        /// <summary>
        /// AnonymousViewLink definied on folder or file level
        /// </summary>
        public string AnonymousViewLink { get; set; }

        /// <summary>
        /// May be null when sharing data was not collected.
        /// </summary>
        public List<SharingLinkInfo> SharingLinks { get; set; }

        /// <summary>
        /// Users the object is shared with directly, each marked internal or external.
        /// </summary>
        public List<ObjectSharingInformationUser> SharedWithUsersCollection { get; set; }
    }
}

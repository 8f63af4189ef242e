namespace mireza.Migration.Core
{
    using System;

    /// <summary>
    /// User Object for Folder or File Sharing
    /// </summary>
    public class ObjectSharingInformationUser
    {
        public string Email { get; set; }

        /// <summary>
        /// True when the user is outside the owning tenant.
        /// </summary>
        public bool IsExternalUser { get; set; }
    }
}

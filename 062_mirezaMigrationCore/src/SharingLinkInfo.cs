/*
 * Mutable record of one sharing link. It holds the link's URL, share Guid, link kind and type id.
 * It also holds flags for edit access, activity, health, forms use, password, restricted
 * membership, anonymous access and external guest invitees. Each property only reads and writes
 * its own field, so the flags start false, ShareId starts as Guid.Empty and the strings start
 * null.
 */
using System;

namespace mireza.Migration.Core
{
    public class SharingLinkInfo
    {
        private bool _isEditLink;
        private Guid _shareId;
        private bool _restrictedShareMembership;
        private bool _requiresPassword;
        private SharingLinkKind _sharingLinkKind;
        /// <summary>
        /// This timestamp, like Created and Expiration, is kept as a raw string. Nothing in this
        /// class parses or validates it, so its format is whatever the code that fills it supplies.
        /// </summary>
        private string _lastModifiedDateTime;
        private bool _isUnhealthy;
        private bool _isFormsLink;
        private string _typeId;
        private bool _isActive;
        private bool _hasExternalGuestInvitees;
        private string _expiration;
        private string _createdDateTime;
        private bool _allowsAnonymousAccess;
        private string _url;

        public bool IsEditLink
        {
            get { return _isEditLink; }
            set { _isEditLink = value; }
        }

        public Guid ShareId
        {
            get { return _shareId; }
            set { _shareId = value; }
        }

        public bool RestrictedShareMembership
        {
            get { return _restrictedShareMembership; }
            set { _restrictedShareMembership = value; }
        }

        public bool RequiresPassword
        {
            get { return _requiresPassword; }
            set { _requiresPassword = value; }
        }

        /// <summary>
        /// The property is named LinkKind while its field is _sharingLinkKind. In the same way,
        /// LastModified and Created wrap _lastModifiedDateTime and _createdDateTime.
        /// </summary>
        public SharingLinkKind LinkKind
        {
            get { return _sharingLinkKind; }
            set { _sharingLinkKind = value; }
        }

        public string LastModified
        {
            get { return _lastModifiedDateTime; }
            set { _lastModifiedDateTime = value; }
        }

        public bool IsUnhealthy
        {
            get { return _isUnhealthy; }
            set { _isUnhealthy = value; }
        }

        public bool IsFormsLink
        {
            get { return _isFormsLink; }
            set { _isFormsLink = value; }
        }

        public string TypeId
        {
            get { return _typeId; }
            set { _typeId = value; }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        public bool HasExternalGuestInvitees
        {
            get { return _hasExternalGuestInvitees; }
            set { _hasExternalGuestInvitees = value; }
        }

        public string Expiration
        {
            get { return _expiration; }
            set { _expiration = value; }
        }

        public string Created
        {
            get { return _createdDateTime; }
            set { _createdDateTime = value; }
        }

        public bool AllowsAnonymousAccess
        {
            get { return _allowsAnonymousAccess; }
            set { _allowsAnonymousAccess = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
    }
}

/*
 * Plain property bag describing one sharing link, with no logic of its own. It records whether the
 * link allows edit access or anonymous access, whether it needs a password and whether it is
 * active. It also holds the link's kind, share id and URL.
 */
using System;

namespace mireza.Migration.Core
{
    public class SharingLinkInfo
    {
        /// <summary>
        /// Unset fields keep their type defaults: false, Guid.Empty, null strings, and the zero
        /// value of SharingLinkKind.
        /// </summary>
        bool isEditLink; System.Guid shareId; bool restrictedShareMembership; bool requiresPassword; SharingLinkKind linkKind; string lastModified; bool isUnhealthy; bool isFormsLink; string typeId; bool isActive; bool hasExternalGuestInvitees; string expiration; string created;
        bool allowsAnonymousAccess; string url;

        public SharingLinkInfo()
        {
        }

        public bool IsEditLink { get => isEditLink; set => isEditLink = value; }
        public Guid ShareId { get => shareId; set => shareId = value; }
        public bool RestrictedShareMembership { get => restrictedShareMembership; set => restrictedShareMembership = value; }
        public bool RequiresPassword { get => requiresPassword; set => requiresPassword = value; }
        public SharingLinkKind LinkKind { get => linkKind; set => linkKind = value; }
        /// <summary>
        /// LastModified, Expiration and Created are kept as raw strings and are never parsed into
        /// dates here.
        /// </summary>
        public string LastModified { get => lastModified; set => lastModified = value; }
        public bool IsUnhealthy { get => isUnhealthy; set => isUnhealthy = value; }
        public bool IsFormsLink { get => isFormsLink; set => isFormsLink = value; }
        public string TypeId { get => typeId; set => typeId = value; }
        public bool IsActive { get => isActive; set => isActive = value; }
        public bool HasExternalGuestInvitees { get => hasExternalGuestInvitees; set => hasExternalGuestInvitees = value; }
        public string Expiration { get => expiration; set => expiration = value; }
        public string Created { get => created; set => created = value; }
        public bool AllowsAnonymousAccess { get => allowsAnonymousAccess; set => allowsAnonymousAccess = value; }
        public string Url { get => url; set => url = value; }
    }
}

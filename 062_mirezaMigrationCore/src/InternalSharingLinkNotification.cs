/*
 * Record for a notification about a shared file: who shared it, the file's URL and title, and an
 * Id. The constructor fills Id with a new GUID string, so each instance gets its own id unless the
 * setter replaces it.
 */
using System;

namespace mireza.Migration.Core
{
    public class InternalSharingLinkNotification
    {
        public InternalSharingLinkNotification()
        {
            Id = Guid.NewGuid().ToString();
        }

        private string id;
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        private string sharingUserEmail;
        public string SharingUserEmail
        {
            get { return sharingUserEmail; }
            set { sharingUserEmail = value; }
        }

        private string fileUrl;
        public string FileUrl
        {
            get { return fileUrl; }
            set { fileUrl = value; }
        }

        private string fileTitle;
        public string FileTitle
        {
            get { return fileTitle; }
            set { fileTitle = value; }
        }

    }
}

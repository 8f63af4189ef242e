/*
 * Mutable record for one SharePoint document library. It holds the library's id and name, the
 * site, drive and root-folder identifiers used to locate it, and whether it is the default library
 * or belongs to an Office 365 group. Each property reads and writes its own field with no checks,
 * so strings stay null and flags stay false until set.
 */
using System;

namespace mireza.Migration.Core
{
    public class SharePointDocumentLibrary
    {
        private string _id;
        private string _name;
        private bool _isDefault;
        private bool _isOffice365Group;
        private string _rootFolderUniqueId;
        /// <summary>
        /// Until set, this stays default(DateTime), which is DateTime.MinValue, rather than null.
        /// </summary>
        private DateTime _created;
        private string _siteId;
        private string _driveId;

        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
            }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; }
        }
        public bool IsOffice365Group
        {
            get { return _isOffice365Group; }
            set { _isOffice365Group = value; }
        }
        public string RootFolderUniqueId
        {
            get { return _rootFolderUniqueId; }
            set { _rootFolderUniqueId = value; }
        }
        public DateTime Created
        {
            get { return _created; }
            set { _created = value; }
        }
        public string SiteId
        {
            get { return _siteId; }
            set { _siteId = value; }
        }
        public string DriveId
        {
            get { return _driveId; }
            set { _driveId = value; }
        }
    }
}

/*
 * Dropbox is an empty subclass of ReportingLayoutCategoryAttribute. DropboxBasicGroup and
 * DropboxBasicUser only carry values set by their callers, and their only logic is
 * DropboxBasicUser.ToString, which renders the user as JSON.
 */
using mireza.Common;

namespace mireza.Migration.Core
{
    public class Dropbox : ReportingLayoutCategoryAttribute
    {
    }
}
namespace mireza.Migration.Core
{
    public class DropboxBasicGroup
    {
        private bool _sys;
        private string _memberFolderId;
        private string _id;

        public DropboxBasicGroup()
        {
        }

        public bool IsSystemManaged
        {
            get => _sys;
            set => _sys = value;
        }

        public string MemberFolderId
        {
            get => _memberFolderId;
            set => _memberFolderId = value;
        }

        public string Id
        {
            get => _id;
            set => _id = value;
        }
    }

    public class DropboxBasicUser
    {
        private bool _isAdmin;
        private string _memberFolderId;
        private string _teamMemberId;

        public DropboxBasicUser()
        {
        }

        public bool IsAdmin
        {
            get => _isAdmin;
            set => _isAdmin = value;
        }

        public string MemberFolderId
        {
            get => _memberFolderId;
            set => _memberFolderId = value;
        }

        public string TeamMemberId
        {
            get => _teamMemberId;
            set => _teamMemberId = value;
        }

        /// <summary>
        /// Serializes the public properties with Newtonsoft.Json, skipping null values and
        /// reference loops. IsAdmin is a bool and always appears, so a user holding only defaults
        /// gives {"IsAdmin":false}.
        /// </summary>
        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings()
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
            });
        }
    }
}

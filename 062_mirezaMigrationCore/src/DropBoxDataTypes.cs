/*
 * Plain holders for Dropbox team group and member data; the user type renders itself as JSON for
 * display.
 */
using Newtonsoft.Json;


namespace mireza.Migration.Core
{
    public class DropboxBasicGroup
    {
        public DropboxBasicGroup() { }

        public bool IsSystemManaged { get; set; }

        public string MemberFolderId { get; set; }

        public string Id { get; set; }
    }

    public class DropboxBasicUser
    {
        public DropboxBasicUser() { }

        public bool IsAdmin { get; set; }

        public string MemberFolderId { get; set; }

        public string TeamMemberId { get; set; }

        public override string ToString()
        {
            // Null properties are left out and reference loops are ignored, so a member with no
            // MemberFolderId serializes without that key.
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore,
            });
        }
    }
}

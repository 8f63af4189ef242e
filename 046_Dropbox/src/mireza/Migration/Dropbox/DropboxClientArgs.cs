/*
 * Holds the user id, optional path root and admin flag that identify how a Dropbox client is to
 * act. The constructor rejects a null user id and defaults the admin flag to false; ToString
 * renders the object as JSON for logging.
 */
using mireza.Common;
using Dropbox.Api.Common;
using Newtonsoft.Json;

namespace mireza.Migration.Dropbox
{
    public class DropboxClientArgs
    {
        private string _userId;
        private PathRoot _pathRoot;
        private bool _asAdmin;

        public DropboxClientArgs(string adminUserId, bool asAdmin = false)
        {
            ThrowIf.Argument.IsNull(adminUserId, nameof(adminUserId));
            UserId = adminUserId;
            AsAdmin = asAdmin;
        }

        public string UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public PathRoot PathRoot
        {
            get { return _pathRoot; }
            set { _pathRoot = value; }
        }

        public bool AsAdmin
        {
            get { return _asAdmin; }
            set { _asAdmin = value; }
        }

        public override string ToString()
        {
            // Null values are left out, so with no path root set the output is
            // {"UserId":"id","AsAdmin":false}.
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });
        }
    }
}

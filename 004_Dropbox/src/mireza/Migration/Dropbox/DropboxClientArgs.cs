/*
 * Holds the admin user id and an optional Dropbox path root for building a client. ToString turns
 * the object into JSON for display.
 */
using Dropbox.Api.Common;

namespace mireza.Migration.Dropbox
{
    public class DropboxClientArgs
    {
        private string _userId;
        private PathRoot _pathRoot;

        public DropboxClientArgs(string adminUserId)
        {
            // A null id is rejected only here; the public UserId setter still accepts null later.
            mireza.Common.ThrowIf.Argument.IsNull(adminUserId, nameof(adminUserId));
            this.UserId = adminUserId;
        }

        public string UserId {
            get => this._userId;
            set => this._userId = value;
        }

        public PathRoot PathRoot {
            get => this._pathRoot;
            set => this._pathRoot = value;
        }

        public override string ToString()
        {
            // A null PathRoot is left out of the output, and any reference loops are skipped
            // instead of causing an error.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings()
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
            });
        }
    }
}

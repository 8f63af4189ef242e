/*
 * Plain mutable holder that pairs a Dropbox PKCE value with an OAuth cache; the tokens wrapper
 * fills both in one object initializer.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Dropbox
{
    /// <inheritdoc />
    public class DropboxTokens  : IDropboxTokens
    {
        /// <summary>
        /// Both fields stay null until set, and nothing here validates them.
        /// </summary>
        private DropboxPKCE _dropboxPkce;
        private DropboxOAuthCache _dropboxOAuthCache;

        /// <inheritdoc />
        public DropboxPKCE DropboxPKCE
        {
            get => _dropboxPkce;
            set => _dropboxPkce = value;
        }

        /// <inheritdoc />
        public DropboxOAuthCache DropboxOAuthCache
        {
            get => _dropboxOAuthCache;
            set => _dropboxOAuthCache = value;
        }
    }
}

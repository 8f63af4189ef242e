/*
 * Reads Dropbox token data for the configured export admin email. Each GetTokens call builds a new
 * DropboxTokens, loading the OAuth cache and the PKCE value from DropboxDatabaseHelper with that
 * same email. The other two properties read the configuration directly, so an empty authorisation
 * code makes IsTeamMemberFileAccessToken true.
 */
using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.Dropbox
{
    /// <inheritdoc />
    public class DropboxTokensWrapper : IDropboxTokensWrapper
    {
        private readonly Configuration _configuration;

        /// <summary>
        /// Creates a instance of the Tokens and Authorisation Wrapper.
        /// </summary>
        /// <param name="configuration"></param>
        public DropboxTokensWrapper(Configuration configuration)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            _configuration = configuration;
            // Checked here so that a missing admin email fails at construction rather than at the
            // first GetTokens lookup.
            ThrowIf.Argument.IsEmpty(_configuration.DropboxAdminEmailExport, nameof(_configuration.DropboxAdminEmailExport));
        }

        /// <inheritdoc />
        public IDropboxTokens GetTokens() => new DropboxTokens()
        {
            DropboxOAuthCache = DropboxDatabaseHelper.GetToken(_configuration, _configuration.DropboxAdminEmailExport),
            DropboxPKCE = DropboxDatabaseHelper.GetDropboxPKCE(_configuration, _configuration.DropboxAdminEmailExport)
        };

        /// <inheritdoc />
        public bool IsTeamMemberFileAccessToken => string.IsNullOrEmpty(_configuration.DropboxAuthorisationCodeExport);

        /// <inheritdoc />
        public string TeamMemberFileAccessToken => _configuration.DropboxTeamMemberFileAccessTokenExport;
    }
}

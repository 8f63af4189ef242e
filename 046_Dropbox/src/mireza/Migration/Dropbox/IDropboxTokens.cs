/*
 * Holds the PKCE data and OAuth cache used for Dropbox sign-in.
 */
namespace mireza.Migration.Dropbox
{
    using mireza.Migration.Core;

    public interface IDropboxTokens
    {
        DropboxPKCE DropboxPKCE { get; set; }
        DropboxOAuthCache DropboxOAuthCache { get; set; }
    }
}

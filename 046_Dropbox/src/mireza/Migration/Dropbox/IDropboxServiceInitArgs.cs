/*
 * Carries what creating a Dropbox service needs: retry limit, user and admin emails, client id,
 * configuration and tokens.
 */
namespace mireza.Migration.Dropbox
{
    using mireza.Migration.Core;

    public interface IDropboxServiceInitArgs
    {
        int MaxRetryCount { get; }
        string UserEmail { get; }
        string AdminEmail { get; }
        string ClientId { get; }
        Configuration Configuration { get; }
        IDropboxTokensWrapper DropboxTokenWrapper { get; set; }
    }
}

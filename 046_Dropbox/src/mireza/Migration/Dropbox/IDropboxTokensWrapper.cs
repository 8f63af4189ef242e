/*
 * Gives access to stored tokens and a team member file access token.
 */
namespace mireza.Migration.Dropbox
{
    public interface IDropboxTokensWrapper
    {
        IDropboxTokens GetTokens();
        bool IsTeamMemberFileAccessToken { get; }
        string TeamMemberFileAccessToken { get; }
    }
}

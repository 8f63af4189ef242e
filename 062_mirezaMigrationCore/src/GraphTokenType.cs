/*
 * Lists the kinds of Graph token the code can ask for; None is the zero default.
 */
namespace mireza.Migration.Core {
    public enum GraphTokenType {
        None,

        Application,

        DelegateTeamToken,

        DelegatedToken,

        DelegatedPowerShellToken,
        ResourceOwner,
        AuthorizationCode
    }
}

/*
 * Scope message classification in which Unknown is the zero default.
 */
namespace mireza.Migration.Google
{
    public enum ScopeMessageType
    {
        Unknown,
        Mail
    }
}

/*
 * Outcomes of checking a user; note that the zero default is Exists.
 */
namespace mireza.Migration.Google
{
    public enum UserCheckState
    {
        Exists,
        DoesNotExist,
        Suspended,
        NonPrimary,
        BadDomain,
        Error,
        Services
    }
}

/*
 * Resolves the registered IMicrosoftTokenManagerFactory from DIProvider and asks it for a token
 * manager for the given configuration.
 */
namespace mireza.Migration.Core.OAuth.Microsoft
{
    using mireza.Common.DI;

    public static class MicrosoftTokenManagerResolver
    {
        public static IMicrosoftTokenManager ResolveMicrosoftTokenManager(Configuration configuration)
        {
            return DIProvider.Resolve<IMicrosoftTokenManagerFactory>().CreateTokenManger(configuration);
        }
    }
}

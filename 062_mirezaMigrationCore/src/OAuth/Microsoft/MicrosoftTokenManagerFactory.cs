/*
 * Creates a MicrosoftTokenManager for a given Configuration, passing the IOAuthTokenGenerator
 * injected into the factory to every manager.
 */
namespace mireza.Migration.Core.OAuth.Microsoft
{
    using System;

    public class MicrosoftTokenManagerFactory : IMicrosoftTokenManagerFactory
    {
        private readonly IOAuthTokenGenerator oAuthTokenGenerator;

        public MicrosoftTokenManagerFactory(IOAuthTokenGenerator oAuthTokenGenerator)
        {
            this.oAuthTokenGenerator = oAuthTokenGenerator ?? throw new ArgumentNullException(nameof(oAuthTokenGenerator));
        }

        /// <summary>
        /// Each call builds a new manager, so the constructor's DI lookup or Redis lock setup
        /// repeats per call.
        /// </summary>
        public IMicrosoftTokenManager CreateTokenManger(Configuration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            return new MicrosoftTokenManager(configuration, this.oAuthTokenGenerator);
        }
    }
}

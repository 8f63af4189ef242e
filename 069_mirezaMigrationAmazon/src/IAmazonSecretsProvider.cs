/*
 * Declares a contract for obtaining a SecretModel from the configuration.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Amazon
{
    public interface IAmazonSecretsProvider
    {
        /// <summary>
        /// The isExport flag lets implementations distinguish export calls from others.
        /// </summary>
        SecretModel GetSecretModel(Configuration configuration, bool isExport);
    }
}

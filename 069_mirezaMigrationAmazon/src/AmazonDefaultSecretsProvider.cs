/*
 * Builds a SecretModel whose SecretKey is the configuration's export key when isExport is true and
 * the import key otherwise.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Amazon
{
	public class AmazonDefaultSecretsProvider : IAmazonSecretsProvider
	{
		public AmazonDefaultSecretsProvider()
		{
		}

		public SecretModel GetSecretModel(Configuration configuration, bool isExport)
		{
			var secretModel = new SecretModel
			{
				SecretKey = isExport ? configuration.AmazonStorageSecretKeyExport : configuration.AmazonStorageSecretKeyImport
			};
			return secretModel;
		}
	}
}

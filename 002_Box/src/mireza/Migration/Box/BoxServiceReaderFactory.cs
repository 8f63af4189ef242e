/*
 * Creates readers that always use the export client id, secret and admin email from configuration,
 * whatever isExport is passed through.
 */
using mireza.Migration.Box.Interface;
using mireza.Migration.Core;

namespace mireza.Migration.Box
{
	public class BoxServiceReaderFactory : IBoxServiceReaderFactory
	{
		public IBoxServiceReader Create(Configuration configuration, string userId, string userEmail, bool isExport)
		{
			return new BoxServiceReader(configuration, userId, userEmail, configuration.BoxClientIdExport, configuration.BoxClientSecretExport, configuration.BoxAdminEmailExport, isExport);
		}

	}
}

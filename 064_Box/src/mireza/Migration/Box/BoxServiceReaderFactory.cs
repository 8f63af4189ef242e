/*
 * Creates a BoxServiceReader for one user, taking the export client id, client secret and admin
 * email from the given configuration.
 */
using mireza.Migration.Box.Interface;
using mireza.Migration.Core;

namespace mireza.Migration.Box
{
    public class BoxServiceReaderFactory : IBoxServiceReaderFactory
    {
        public IBoxServiceReader Create(Configuration configuration, string userId, string userEmail)
        {
            return new BoxServiceReader(configuration, userId, userEmail,
                configuration.BoxClientIdExport,
                configuration.BoxClientSecretExport,
                configuration.BoxAdminEmailExport);
        }
    }
}

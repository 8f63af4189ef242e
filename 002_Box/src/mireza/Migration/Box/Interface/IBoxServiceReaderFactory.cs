/*
 * Builds an IBoxServiceReader for one user, for either export or import use.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Box.Interface
{
    public interface IBoxServiceReaderFactory
    {
        IBoxServiceReader Create(Configuration configuration, string userId, string userEmail, bool isExport);
    }
}

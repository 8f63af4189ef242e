/*
 * Creates an IBoxServiceReader from a configuration plus a user id and email.
 */
using mireza.Migration.Core;

namespace mireza.Migration.Box.Interface
{
    public interface IBoxServiceReaderFactory
    {
        IBoxServiceReader Create(Configuration configuration,string userId,string userEmail);
    }
}

/*
 * Declares a generic loader that returns an object of a type derived from InternalBase, given an
 * id, a configuration and a user id.
 */
namespace mireza.Migration.Core
{
    public interface IInternalObjectLoader
    {
        T Load<T>(string id, Configuration configuration, string userId) where T : InternalBase;
    }
}

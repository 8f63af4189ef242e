/*
 * Builds an InternalBase subtype through its (Configuration, string) constructor, asks it to Load
 * the given id and returns it. It returns null when Load reports false.
 */
namespace mireza.Migration.Core
{
    public class InternalObjectLoader : IInternalObjectLoader
    {
        public InternalObjectLoader()
        {

        }

        public T Load<T>(string id, Configuration configuration, string userId) where T : InternalBase
        {
            // T needs a public (Configuration, string) constructor; without one
            // Activator.CreateInstance throws MissingMethodException.
            var load = (T)System.Activator.CreateInstance(typeof(T), configuration, userId);
            if (!load.Load(id)) return null;

            return load;
        }
    }
}

/*
 * Declares an empty marker attribute that carries no data and does nothing by itself.
 */
namespace mireza.Migration.Core
{
    public class PersistedFileAttribute : System.Attribute { }
}

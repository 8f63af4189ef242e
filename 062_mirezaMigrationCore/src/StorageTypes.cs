/*
 * Lists three storage providers; the first member is the default 0.
 */
namespace mireza.Migration.Core
{
    public enum StorageTypes
    {
        Azure,
        Google,
        Amazon
    }
}

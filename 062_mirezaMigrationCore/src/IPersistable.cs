/*
 * Declares loading, saving, an existence check and deletion by string id for objects that persist
 * themselves; Save has a plain overload and one that takes allowUpdate.
 */
namespace mireza.Migration.Core
{
    public interface IPersistable
    {
        string Id { get; set; }
        bool Exists();
        bool Save();
        bool Save(bool allowUpdate);
        bool Load(string id);
        void Delete(string id);
    }
}

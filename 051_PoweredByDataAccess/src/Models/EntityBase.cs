namespace PoweredBy.DataAccess.Models;

/// <summary>
/// Base of the stored entities: the key that the repositories read, insert and delete by.
/// </summary>
public abstract class EntityBase<TId>
{
    public TId Id { get; set; }
}

/// <summary>
/// Immutable pairing of a source and a target MigrationContext with a merge flag. The constructor
/// rejects a null source or target with ArgumentNullException, so GetSource and GetTarget never
/// return null; the flag is stored as given.
/// </summary>
internal sealed class SyncPair
{
    private readonly bool _isMerge;
    private readonly MigrationContext _source;
    private readonly MigrationContext _target;
    public SyncPair(bool isMerge, MigrationContext source, MigrationContext target)
    {
        if (source == null)
        {
            throw new System.ArgumentNullException(ResourceStrings.GetString(-1585231107));
        }
        if (target == null)
        {
            throw new System.ArgumentNullException(ResourceStrings.GetString(-1585231601));
        }
        _isMerge = isMerge;
        _source = source;
        _target = target;
    }
    public bool GetIsMerge()
    {
        return _isMerge;
    }
    public MigrationContext GetSource()
    {
        return _source;
    }
    public MigrationContext GetTarget()
    {
        return _target;
    }
}

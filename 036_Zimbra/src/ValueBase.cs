/// <summary>
/// Base of the typed value holders: a fixed kind number given by the subclass, a set of flags,
/// and boxed access, cloning and copying that each subclass supplies.
/// </summary>
internal abstract class ValueBase
{
    private readonly int _kind;
    private int _flags;

    protected ValueBase(int kind)
    {
        _kind = kind;
    }

    public int GetKind()
    {
        return _kind;
    }

    public int GetFlags()
    {
        return _flags;
    }

    public void SetFlags(int value)
    {
        _flags = value;
    }

    public abstract object GetBoxedValue();

    public abstract void SetBoxedValue(object value);

    public abstract ValueBase Clone();

    public abstract ValueBase CopyFrom(ValueBase other);
}

/// <summary>
/// Base for ValueBase kinds that have no boxed form: GetBoxedValue and SetBoxedValue both throw
/// InvalidOperationException, and only the kind is passed on.
/// </summary>
internal abstract class UnsupportedValue : ValueBase
{
    public UnsupportedValue(int kind)
        : base(kind)
    {}
    [System.Runtime.CompilerServices.SpecialName]
    public override object GetBoxedValue()
    {
        throw new System.InvalidOperationException();
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override void SetBoxedValue(object value)
    {
        throw new System.InvalidOperationException();
    }
}

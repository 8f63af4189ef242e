namespace mireza.Common.UI
{
    /// <summary>
    /// A form that edits one property object: it is given the object, shown, and read back.
    /// </summary>
    public interface IPropertyForm<T>
    {
        T PropertyObject { get; set; }
    }
}

namespace mireza.Common.UI
{
    /// <summary>
    /// A value edited in the property grid through its own form: the value itself and the text
    /// that describes it.
    /// </summary>
    public interface IProperty<T>
    {
        T Item { get; set; }

        string Description { get; }
    }
}

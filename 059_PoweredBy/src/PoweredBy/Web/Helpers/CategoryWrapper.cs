namespace PoweredBy.Web.Helpers
{
    /// <summary>
    /// Wraps the category value of an inline editor. It is handed to the field helpers as their
    /// attribute object, so it has no public properties: it adds no attributes to the control.
    /// </summary>
    public class CategoryWrapper<T>
    {
        private readonly T _category;

        public CategoryWrapper(T category)
        {
            _category = category;
        }
    }
}

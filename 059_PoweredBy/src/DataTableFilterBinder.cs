internal sealed partial class DataTableFilterBinder : DataTableBinderBase, System.Web.Http.ModelBinding.IModelBinder
{
    /// <summary>
    /// Stateless here; binding runs in the inherited DataTableBinderBase methods.
    /// </summary>
    public DataTableFilterBinder()
    {
    }
}

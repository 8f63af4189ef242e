internal sealed partial class DataTablePagingBinder : DataTableBinderBase, System.Web.Http.ModelBinding.IModelBinder
{
    /// <summary>
    /// Holds no state here; DataTableBinderBase supplies the binding logic.
    /// </summary>
    public DataTablePagingBinder()
    {
    }
}

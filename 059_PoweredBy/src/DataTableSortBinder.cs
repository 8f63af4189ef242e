internal sealed partial class DataTableSortBinder : DataTableBinderBase, System.Web.Http.ModelBinding.IModelBinder
{
    /// <summary>
    /// Stateless here; table parameters are read by inherited DataTableBinderBase code.
    /// </summary>
    public DataTableSortBinder()
    {
    }
}

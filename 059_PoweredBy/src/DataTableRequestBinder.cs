internal sealed partial class DataTableRequestBinder : DataTableBinderBase, System.Web.Http.ModelBinding.IModelBinder
{
    /// <summary>
    /// Stateless here; the inherited BindModel and getters do the binding.
    /// </summary>
    public DataTableRequestBinder()
    {
    }
}

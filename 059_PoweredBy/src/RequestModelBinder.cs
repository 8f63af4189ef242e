/*
 * An IModelBinder whose members all come from DataTableBinderBase.
 */
using System.Web.Http.ModelBinding;

internal sealed class RequestModelBinder : DataTableBinderBase, IModelBinder
{
}

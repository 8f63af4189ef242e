/*
 * Combines DataTableBinderBase with the Web API IModelBinder interface and adds nothing beyond an
 * empty constructor.
 */
using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;

internal sealed class ApiModelBinder : DataTableBinderBase, IModelBinder
{

    public ApiModelBinder()
    {
    }

}

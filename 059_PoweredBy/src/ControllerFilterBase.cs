/*
 * Abstract Web API action filter whose derived filters read controller and action names through
 * helpers that fall back to an empty string when a descriptor is missing.
 */
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

internal abstract class ControllerFilterBase : System.Web.Http.Filters.ActionFilterAttribute, System.Web.Http.Filters.IActionFilter, System.Web.Http.Filters.IFilter
{
    protected ControllerFilterBase()
    {
    }

    protected string GetControllerName(System.Web.Http.Controllers.HttpControllerContext controllerContext)
    {
        string controllerName = string.Empty;
        if ((object)controllerContext != null && (object)controllerContext.ControllerDescriptor != null)
        {
            controllerName = controllerContext.ControllerDescriptor.ControllerName;
        }

        return controllerName;
    }

    protected string GetActionName(System.Web.Http.Controllers.HttpActionContext actionContext)
    {
        // Only the descriptor is null-checked here; actionContext itself must be non-null, unlike
        // the controller context in GetControllerName.
        if ((object)actionContext.ActionDescriptor == null)
        {
            return string.Empty;
        }

        return actionContext.ActionDescriptor.ActionName;
    }
}

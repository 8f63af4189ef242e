/*
 * MVC action filter whose pre-action hook is overridden to do nothing.
 */
using System.Web.Mvc;

internal sealed class NoOpActionFilter : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext filterContext)
    {
    }
}

/*
 * Two Web API action attributes: one that refuses every call, and one that carries a required role
 * with a comparison helper.
 */
using PoweredBy.Common.User;

using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

/// <summary>
/// ForbidAllFilter
/// </summary>
internal sealed class ForbidAllFilter : ActionFilterAttribute
{
    public override void OnActionExecuting(HttpActionContext actionContext)
    {
        // Sets Response without calling base, so the action never runs.
        actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Forbidden, "Trial accounts can't do that! Update your License!");
    }
}

/// <summary>
/// User Role Attribute
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Method)]
internal sealed class RoleAuthorizeAttribute : ActionFilterAttribute
{
    private readonly UserRole _role;

    public RoleAuthorizeAttribute(UserRole role)
    {
        _role = role;
    }

    public bool IsRoleAtLeast(UserRole currentRole)
    {
        // Passes when the enum value is at most the required one: with required 2, values 0 to 2
        // pass and 3 fails.
        return currentRole <= _role;
    }
}

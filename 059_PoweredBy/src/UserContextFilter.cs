/*
 * Web API action filter that, before each action, reads the authenticated user from the request
 * and stores it in the shared IUserInfoProvider. It then copies the customer id and configuration
 * id and name into the NLog context.
 */
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Mvc;
using PoweredBy.Common.User;
using PoweredBy.Domain.Utils;

internal sealed class UserContextFilter : System.Web.Http.Filters.ActionFilterAttribute
{
    /// <summary>
    /// Resolved once, when the filter is constructed; WebApiConfig registers a single instance, so
    /// every request uses this same provider reference.
    /// </summary>
    private readonly IUserInfoProvider userInfoProvider = DependencyResolver.Current.GetService<IUserInfoProvider>();

    public override void OnActionExecuting(HttpActionContext actionContext)
    {
        var requestContext = new AuditRequestContext(actionContext.Request);
        this.SetUserContext(requestContext);
        base.OnActionExecuting(actionContext);
    }

    private void SetUserContext(AuditRequestContext requestContext)
    {
        UserInfo user = AuthenticationHelper.GetCurrentUser(requestContext);
        this.userInfoProvider.SetCurrentUser(user);
        // The logged values are taken from what the provider holds after SetCurrentUser, not from
        // the object just read.
        user = this.userInfoProvider.CurrentUser;
        NLogContextHelper.Set(user.CustomerId, user.ConfigurationInfo.ConfigurationId.ToString(), user.ConfigurationInfo.ConfigurationName, false, null);
    }
}

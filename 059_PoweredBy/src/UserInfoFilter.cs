/*
 * Before each MVC action runs, resolves the current user from the request and stores it in the
 * user info provider. It then sets the NLog context from that user's customer and configuration
 * data. A missing provider or an unresolved user raises ArgumentNullException before the base
 * filter runs.
 */
using System;
using System.Web.Mvc;
using PoweredBy.Common.User;
using PoweredBy.Domain.Utils;

/// <summary>
/// Sets the current user and the logging context before an action runs
/// </summary>
internal sealed class UserInfoFilter : ActionFilterAttribute, IActionFilter
{
    /// <summary>
    /// Resolved once per filter instance from the current dependency resolver; it may be null,
    /// which SetCurrentUser checks.
    /// </summary>
    private readonly IUserInfoProvider _userInfoProvider = DependencyResolver.Current.GetService<IUserInfoProvider>();

    void IActionFilter.OnActionExecuting(ActionExecutingContext filterContext)
    {
        var requestContext = new AuditRequestContext(filterContext.HttpContext.Request);
        SetCurrentUser(requestContext);
        base.OnActionExecuting(filterContext);
    }

    private void SetCurrentUser(AuditRequestContext requestContext)
    {
        if (_userInfoProvider == null)
        {
            throw new ArgumentNullException(StringResolver.ResolveString(-755268980));
        }

        UserInfo userInfo = AuthenticationHelper.GetCurrentUser(requestContext);
        if (userInfo == null)
        {
            throw new ArgumentNullException(StringResolver.ResolveString(-755268972));
        }

        _userInfoProvider.SetCurrentUser(userInfo);
        // Reads the user back from the provider, so the logging context uses what the provider now
        // holds.
        userInfo = _userInfoProvider.CurrentUser;

        NLogContextHelper.Set(userInfo.CustomerId, userInfo.ConfigurationInfo.ConfigurationId.ToString(), userInfo.ConfigurationInfo.ConfigurationName, false, null);
    }
}

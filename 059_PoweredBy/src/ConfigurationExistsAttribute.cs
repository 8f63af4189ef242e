/*
 * Action filter that answers 400 Bad Request unless the current user's ConfigurationId is
 * non-empty and ConfigurationRepository reports that it exists. Passing true for exceptUser turns
 * the check off entirely. Setting actionContext.Response in OnActionExecuting short-circuits the
 * Web API pipeline, so the action body does not run on failure. Both injected properties must be
 * assigned before use.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using NLog;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Repositories.Interfaces;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
internal sealed class ConfigurationExistsAttribute : ActionFilterAttribute
{
    private readonly bool _exceptUser;
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    public IUserInfoProvider UserInfoProvider { get; set; }
    public IConfigurationRepository ConfigurationRepository { get; set; }

    public ConfigurationExistsAttribute(bool exceptUser = false)
    {
        _exceptUser = exceptUser;
    }
    public override void OnActionExecuting(HttpActionContext actionContext)
    {
        if (!_exceptUser)
        {
            // The empty Guid is rejected first, so the repository is never queried for it.
            if (UserInfoProvider.ConfigurationId == System.Guid.Empty)
            {
                Logger.Warn("Request miss ConfigurationId");
                // Both failure cases give the client the same generic message; only the log tells
                // them apart.
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest,
                    "Request has error");
            }
            else if (!ConfigurationRepository.Exists(UserInfoProvider.ConfigurationId))
            {
                Logger.Warn("ConfigurationId is not valid . Value = {0}", UserInfoProvider.ConfigurationId);
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest,
                    "Request has error");
            }
        }
        // The base is called on every path, including after an error response has been set.
        base.OnActionExecuting(actionContext);
    }
}

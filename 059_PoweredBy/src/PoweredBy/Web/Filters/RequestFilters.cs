using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Newtonsoft.Json;
using PoweredBy.Common;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;

namespace PoweredBy.Web.Filters
{
    /// <summary>
    /// Writes an audit entry for the action before it runs, keyed by the kind of access
    /// ("Audit_View", "Audit_Edit" ...), with the controller, the action and its bound arguments,
    /// as AuditActionAttribute does for a named key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class AuditAttribute : ActionFilterAttribute
    {
        public AuditAttribute(AuditAction action)
        {
            Action = action;
        }

        public AuditAction Action { get; }

        public IAuditManager AuditManager { get; set; }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            if (AuditManager != null)
            {
                var controllerName = actionContext.ControllerContext?.ControllerDescriptor?.ControllerName ?? string.Empty;
                var actionName = actionContext.ActionDescriptor?.ActionName ?? string.Empty;
                var parametersJson = actionContext.ActionArguments != null ? JsonConvert.SerializeObject((Dictionary<string, object>)actionContext.ActionArguments) : null;
                AuditManager.AuditAction(AuditMessage.Create("Audit_" + Action, controllerName, actionName), controllerName, actionName, parametersJson);
            }
            base.OnActionExecuting(actionContext);
        }
    }

    /// <summary>
    /// Marks an action whose answer is a file: the response is never cached and, when it carries
    /// content without a disposition, it is sent as an attachment.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DownloadAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            var response = actionExecutedContext.Response;
            if (response != null)
            {
                response.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true, MustRevalidate = true };
                if (response.Content != null && response.Content.Headers.ContentDisposition == null
                    && response.Content.Headers.ContentType?.MediaType != "application/json")
                {
                    response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                }
            }
            base.OnActionExecuted(actionExecutedContext);
        }
    }
}

namespace PoweredBy.Web
{
    /// <summary>
    /// Traces each call of the action (method, URL, user and, when UsingIpAddress is set, the
    /// caller's address) to the log, for following a client's requests.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public sealed class TrackingRequestAttribute : ActionFilterAttribute
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("PoweredBy.Web.TrackingRequest");

        public bool UsingIpAddress { get; set; } = true;

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var request = actionContext.Request;
            var user = actionContext.RequestContext?.Principal?.Identity?.Name;
            string address = null;
            if (UsingIpAddress && request.Properties.TryGetValue("MS_HttpContext", out var context))
            {
                address = (context as System.Web.HttpContextBase)?.Request.UserHostAddress;
            }
            Logger.Info("{0} {1} user: {2}{3}", request.Method, request.RequestUri, string.IsNullOrEmpty(user) ? "anonymous" : user,
                address == null ? string.Empty : " from " + address);
            base.OnActionExecuting(actionContext);
        }
    }
}

/*
 * Before an annotated action runs, this filter records an audit entry through IAuditManager. The
 * entry holds the controller name, the action name, the action arguments as JSON, and an
 * AuditMessage built from the attribute's key and optional parameters. AuditManager is a settable
 * property and must be assigned before a request reaches the filter; otherwise OnActionExecuting
 * dereferences null.
 */
using Newtonsoft.Json;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using System;
using System.Collections.Generic;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

[AttributeUsage(AttributeTargets.Method)]
internal sealed class AuditActionAttribute : ActionFilterAttribute
{
    private readonly string _key;
    private readonly object[] _messageParameters;
    public IAuditManager AuditManager { get; set; }

    /// <summary>
    /// With this constructor _messageParameters stays null, and AuditMessage.Create receives null.
    /// </summary>
    public AuditActionAttribute(string key)
    {
        _key = key;
    }
    public AuditActionAttribute(string key, params object[] messageParameters)
    {
        _key = key;
        _messageParameters = messageParameters;
    }
    public override void OnActionExecuting(HttpActionContext actionContext)
    {
        string controllerName = GetControllerName(actionContext.ControllerContext);
        // A missing descriptor gives an empty action name, so auditing still goes ahead.
        string actionName = actionContext.ActionDescriptor != null ? actionContext.ActionDescriptor.ActionName : string.Empty;
        // Arguments serialize by parameter name, for example {"id":5}. A null argument dictionary
        // yields null rather than "{}".
        string parametersJson = actionContext.ActionArguments != null ? JsonConvert.SerializeObject((Dictionary<string, object>)actionContext.ActionArguments) : null;
        var msg = AuditMessage.Create(_key, _messageParameters);
        // The audit is written before base.OnActionExecuting, so an action is logged even if it
        // later fails.
        AuditManager.AuditAction(msg, controllerName, actionName, parametersJson);
        base.OnActionExecuting(actionContext);
    }
    /// <summary>
    /// Returns an empty string when the context or its descriptor is missing.
    /// </summary>
    private string GetControllerName(HttpControllerContext controller)
    {
        string result = string.Empty;
        if (controller != null && controller.ControllerDescriptor != null)
        {
            result = controller.ControllerDescriptor.ControllerName;
        }

        return result;
    }
}

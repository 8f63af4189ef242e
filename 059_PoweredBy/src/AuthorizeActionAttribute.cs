/*
 * Action filter that, before a Web API action runs, checks the current user's role against any
 * RoleAuthorizeAttribute on the action method, then runs a per-parameter check for each configured
 * access level other than ConfigurationId. On any failure it replaces the response with 403
 * Forbidden. User identity and ids come from the injected IUserInfoProvider. Action parameters are
 * found by reflection on the method behind the action descriptor and matched to a ColumnRole
 * through their ConfigBindingAttribute, either directly or through a property of the parameter
 * bound to ConfigurationId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http.Controllers;
using PoweredBy.Common.User;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;

[System.AttributeUsage(System.AttributeTargets.Method)]
internal sealed partial class AuthorizeActionAttribute : ControllerFilterBase
{
    /// <summary>
    /// Access levels checked in OnActionExecuting; entries equal to AccessLevel.ConfigurationId are
    /// skipped there.
    /// </summary>
    private readonly IList<AccessLevel> checkParameter;

    /// <summary>
    /// Used only to log a warning when a request is denied.
    /// </summary>
    private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(StringResolver.ResolveString(-755237759));

    /// <summary>
    /// Must be set before OnActionExecuting runs, because every Current* helper dereferences
    /// CurrentUser on it.
    /// </summary>
    public IUserInfoProvider UserInfoProvider { get; set; }
    public IAuthorizationRepository AuthorizationRepository { get; set; }
    public IAuditManager AuditManager { get; set; }

    /// <summary>
    /// The resulting list holds only ConfigurationId, which the loop skips, so only the role check
    /// applies.
    /// </summary>
    public AuthorizeActionAttribute() : this(AccessLevel.ConfigurationId) { }

    public AuthorizeActionAttribute(AccessLevel annotation)
    {
        this.checkParameter = new List<AccessLevel> { annotation };
    }

    public AuthorizeActionAttribute(IList<AccessLevel> annotation)
    {
        this.checkParameter = annotation;
    }

    private Guid CurrentUserId()
    {
        return this.UserInfoProvider.CurrentUser.UserId;
    }

    private UserRole CurrentUserRole()
    {
        return this.UserInfoProvider.CurrentUser.Role;
    }

    private string CurrentLogin()
    {
        return this.UserInfoProvider.CurrentUser.Login;
    }

    private Guid CurrentCustomerId()
    {
        return this.UserInfoProvider.CurrentUser.CustomerId;
    }

    /// <summary>
    /// Guid.Empty is reported as null, so callers can tell "no project selected" apart from an id.
    /// </summary>
    private Guid? CurrentProjectId()
    {
        if (this.UserInfoProvider.ProjectId != Guid.Empty)
        {
            return this.UserInfoProvider.ProjectId;
        }
        return null;
    }

    private Guid? CurrentConfigurationId()
    {
        if (this.UserInfoProvider.ConfigurationId != Guid.Empty)
        {
            return this.UserInfoProvider.ConfigurationId;
        }
        return null;
    }

    public override void OnActionExecuting(HttpActionContext actionContext)
    {
        var adminAttribute = this.GetRoleAuthorizeAttribute(actionContext);

        // Actions without a RoleAuthorizeAttribute skip the role check entirely.
        if (adminAttribute != null &&
            !adminAttribute.IsRoleAtLeast(this.CurrentUserRole()))
        {
            this.CreateUnauthorizedResponse(actionContext);
        }

        var parameters = this.GetControllerActionParameters(actionContext);

        // Stops at the first failing access level, so only one denial is logged for the loop.
        foreach (var annotation in this.checkParameter)
        {
            if (annotation != AccessLevel.ConfigurationId &&
                !this.ValidateParameterWithAnnotation(actionContext, parameters, annotation))
            {
                this.CreateUnauthorizedResponse(actionContext);
                break;
            }
        }

        base.OnActionExecuting(actionContext);
    }

    private void CreateUnauthorizedResponse(HttpActionContext actionContext)
    {
        logger.Warn("User '{0}.{1}({2}){3}' has no permission", GetControllerName(actionContext.ControllerContext), GetActionName(actionContext),
            CurrentLogin(), CurrentUserId());
        // In Web API, setting Response in OnActionExecuting short-circuits the action and returns
        // this response.
        actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Forbidden, "Permission denied. Only Administrator or Power user role can access this function.");
    }

    private List<ParameterInfo> GetControllerActionParameters(HttpActionContext actionContext)
    {
        // When the controller context or action descriptor is missing, an empty list is returned,
        // so no parameter can match.
        return actionContext.ControllerContext != null && actionContext.ActionDescriptor != null ?
            HttpActionContextExtensions.GetReflectedMethod(actionContext).GetParameters().ToList() :
            new List<ParameterInfo>();
    }

    private RoleAuthorizeAttribute GetRoleAuthorizeAttribute(HttpActionContext actionContext)
    {
        return actionContext.ControllerContext != null && actionContext.ActionDescriptor != null ?
            HttpActionContextExtensions.GetReflectedMethod(actionContext).GetCustomAttributes(typeof(RoleAuthorizeAttribute)).FirstOrDefault() as RoleAuthorizeAttribute : null;
    }

    /// <summary>
    /// Returns the ColumnRole of the first ConfigBindingAttribute on the parameter, or null if it
    /// has none.
    /// </summary>
    private ColumnRole? GetParameterRole(ParameterInfo param)
    {
        ColumnRole? annotation = null;
        var attributes = param.GetCustomAttributes(typeof(ConfigBindingAttribute));
        if (attributes != null && attributes.Any())
        {
            annotation = (attributes.First() as ConfigBindingAttribute).GetBinding();
        }
        return annotation;
    }

    /// <summary>
    /// Example: for annotation X, a parameter bound to X whose argument is a T returns that
    /// argument. If no parameter is bound to X, the parameter bound to ConfigurationId is searched
    /// for a property bound to X. If nothing matches, or the argument is not a T, default(T) is
    /// returned.
    /// </summary>
    private T GetParameterValueWithAnnotation<T>(Dictionary<string, object> parameters, List<ParameterInfo> actionParameters, ColumnRole annotation)
    {
        T value = default(T);

        var parameter = actionParameters.FirstOrDefault(param => GetParameterRole(param) == annotation);
        bool isPropertyParam = false;

        if (parameter == null)
        {
            parameter = actionParameters.FirstOrDefault(param => this.GetParameterRole(param) == ColumnRole.ConfigurationId);
            isPropertyParam = true;
        }

        if (parameter != null)
        {
            // The argument dictionary must hold an entry under the parameter's name, or First
            // throws InvalidOperationException.
            var actionParameter = parameters.First(p => p.Key == parameter.Name);
            if (isPropertyParam) // check all parameter's property
            {
                // Picks the first public property whose first ConfigBindingAttribute carries the
                // requested binding.
                var property = actionParameter.Value.GetType().GetProperties().FirstOrDefault(p => { var attributes = p.GetCustomAttributes(typeof(ConfigBindingAttribute)).FirstOrDefault() as ConfigBindingAttribute; return attributes != null && attributes.GetBinding() == annotation; });
                if (property != null)
                {
                    value = (T)property.GetValue(actionParameter.Value);
                }
            }
            else if (actionParameter.Value is T) // check only the parameter value without annotation
            {
                value = (T)actionParameter.Value;
            }
        }
        return value;
    }
}

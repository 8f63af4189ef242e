using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http.Controllers;

/// <summary>
/// The resource check of AuthorizeActionAttribute: an access level that names a project, a
/// configuration or a customer makes the action's argument bound to that id (ConfigBinding) pass
/// only when the current user may access that resource.
/// </summary>
internal sealed partial class AuthorizeActionAttribute
{
    private bool ValidateParameterWithAnnotation(HttpActionContext actionContext, List<ParameterInfo> parameters, AccessLevel annotation)
    {
        var arguments = actionContext.ActionArguments ?? new Dictionary<string, object>();
        // An action whose parameters are not all bound has nothing to compare yet.
        if (parameters.Any(p => !arguments.ContainsKey(p.Name)))
            return true;

        switch (annotation)
        {
            case AccessLevel.Project:
            case AccessLevel.ProjectMember:
            case AccessLevel.ManageProjectSettings:
                var projectId = GetParameterValueWithAnnotation<Guid>(arguments, parameters, ColumnRole.ProjectId);
                return projectId == Guid.Empty || this.AuthorizationRepository.IsUserCanAccessToProjectData(projectId);
            case AccessLevel.Configuration:
            case AccessLevel.ConfigurationAccess:
                var configurationId = GetParameterValueWithAnnotation<Guid>(arguments, parameters, ColumnRole.ConfigurationId);
                return configurationId == Guid.Empty || this.AuthorizationRepository.IsUserCanAccessToConfigurationData(configurationId);
            case AccessLevel.Customer:
            case AccessLevel.CustomerUser:
                var customerId = GetParameterValueWithAnnotation<Guid>(arguments, parameters, ColumnRole.Customer);
                return customerId == Guid.Empty || this.AuthorizationRepository.IsUserCanAccessToCustomerData(customerId);
            default:
                return true;
        }
    }
}

using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using NLog;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.Web.Helpers
{
    /// <summary>
    /// Lets a Cloud Config client call run only with the Bearer token of its project: the token that
    /// CloudConfigAdministrationController writes into the client's MSI, signed with the project's
    /// CustomerId (issuer "PoweredBy", audience "PoweredBy API"). The project is the action's
    /// "projectId" argument, or the ProjectId of the posted model. Any other call is refused (401).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class AuthorizationManagerPermissionsAttribute : ActionFilterAttribute
    {
        private static readonly Logger Logger = LogManager.GetLogger("AuthorizationManagerPermissions");

        public IProjectRepository ProjectRepository { get; set; }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var auth = actionContext.Request.Headers.Authorization;
            var projectId = GetProjectId(actionContext);
            if (auth == null || auth.Scheme != "Bearer" || string.IsNullOrEmpty(auth.Parameter) || projectId == Guid.Empty
                || !IsProjectToken(actionContext, projectId, auth.Parameter))
            {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
                return;
            }
            base.OnActionExecuting(actionContext);
        }

        private static Guid GetProjectId(HttpActionContext actionContext)
        {
            foreach (var argument in actionContext.ActionArguments)
            {
                if (argument.Value is Guid id && string.Equals(argument.Key, "projectId", StringComparison.OrdinalIgnoreCase))
                    return id;
                var property = argument.Value?.GetType().GetProperty("ProjectId");
                if (property != null && property.PropertyType == typeof(Guid))
                    return (Guid)property.GetValue(argument.Value);
            }
            return Guid.Empty;
        }

        private bool IsProjectToken(HttpActionContext actionContext, Guid projectId, string token)
        {
            try
            {
                var projects = ProjectRepository
                    ?? (IProjectRepository)actionContext.Request.GetDependencyScope()?.GetService(typeof(IProjectRepository));
                var project = projects?.GetById(projectId);
                if (project == null)
                    return false;
                return PoweredBy.Common.Utils.JwtTokenValidation
                    .CheckToken(token, project.CustomerId.ToByteArray(), "PoweredBy", "PoweredBy API")
                    .Identity.IsAuthenticated;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Cloud Config token of project {0} refused", projectId);
                return false;
            }
        }
    }
}

/*
 * Authorizes Web API actions by validating a Bearer token against the project named by the
 * action's id argument. The project is loaded through ProjectRepository, and its CustomerId bytes
 * are the key passed to JwtTokenValidation.CheckToken; the request continues only if the returned
 * identity is authenticated. Every failure ends in an InvalidOperationException: missing header,
 * empty or unparsable id, unknown project, or invalid token. OnActionExecuting logs each one and
 * rethrows it.
 */
using System;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Controllers;
using NLog;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Web.Utils;

internal sealed class ProjectJwtAuthorizationFilter : ControllerFilterBase
{
    public IProjectRepository ProjectRepository { get; set; }
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public override void OnActionExecuting(HttpActionContext actionContext)
    {
        bool result = false;
        try
        {
            Logger.Debug("OnActionExecuting");
            AuthenticationHeaderValue auth = actionContext.Request.Headers.Authorization;
            if (auth != null && auth.Scheme == "Bearer")
            {
                if (!string.IsNullOrEmpty(auth.Parameter))
                {
                    Guid id = Guid.Empty;

                    // A missing id argument leaves id empty, which later fails authorization. An
                    // id that is present but not a Guid throws here.
                    if (actionContext.ActionArguments.ContainsKey("id") && !Guid.TryParse(actionContext.ActionArguments["id"].ToString(), out id))
                    {
                        throw new InvalidCastException("Can't convert id");
                    }
                    if (id != Guid.Empty)
                    {
                        if (TokenValidQuery(id, auth.Parameter))
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        Logger.Warn("Ид пустой");
                    }
                }
            }

            // result is true only when every check above passed.
            if (result)
            {
                base.OnActionExecuting(actionContext);
            }
            else
            {
                throw new InvalidOperationException(
                    $"Controller {GetControllerName(actionContext.ControllerContext)} not authorized action method {GetActionName(actionContext)}");
            }
        }
        catch (Exception ex)
        {
            // This catch also receives the not-authorized exception thrown above, so that message
            // ends up wrapped inside a second one.
            string msg = $"Ошибка в PowerByAuthorizationHandlerAttribute {ex}";
            Logger.Error(msg);
            throw new InvalidOperationException(msg);
        }
    }

    private bool TokenValidQuery(Guid id, string tokenStr)
    {
        try
        {
            var result = ProjectRepository.GetById(id);
            if (result != null)
            {
                // Guid.ToByteArray gives 16 bytes, which serve as the signing key for this
                // project's tokens.
                var secret = result.CustomerId.ToByteArray();
                return JwtTokenValidation
                    .CheckToken(tokenStr, secret)
                    .Identity.IsAuthenticated;
            }

            // An unknown project fails validation rather than throwing.
            return false;
        }
        catch (Exception e)
        {
            var msg = "Ошибка при запросе к таблице Проекта.";
            Logger.Error(msg, msg, e);
            throw new InvalidOperationException(msg);
        }
        
    }
}

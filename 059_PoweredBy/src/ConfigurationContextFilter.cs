/*
 * Runs before each Web API action to bind the current user's configuration context to a project or
 * configuration named in request headers, rejecting the request when that target is missing or
 * belongs to another customer. SetConfigurationInfo reads the headers, looks the target up through
 * GetProjectById or GetConfigurationInfoById, which consult the external cache before the
 * repositories, and copies the target's identifiers into the user's ConfigurationInfo before
 * storing the user back through the provider. A false result makes OnActionExecuting set an error
 * response and return without calling the base filter.
 */
using Autofac;

using NLog;

using PoweredBy.Common.User;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Web;
using PoweredBy.Web.Common;

using System;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

/// <summary>
/// ConfigurationContextFilter
/// </summary>
internal sealed class ConfigurationContextFilter : ControllerFilterBase
{

    private static readonly Logger _logger = LogManager.GetLogger("CheckConfigurationOwnership");

    private readonly IUserInfoProvider _userInfoProvider;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IProjectRepository _projectRepository;
    private readonly mireza.Common.ICacheProvider _externalCacheProvider;

    /// <summary>
    /// All four services are resolved once here from the given scope; a null scope throws
    /// ArgumentNullException.
    /// </summary>
    public ConfigurationContextFilter(ILifetimeScope lifetimeScope)
    {
        if (lifetimeScope is null)
        {
            throw new ArgumentNullException(nameof(lifetimeScope));
        }

        _userInfoProvider = lifetimeScope.Resolve<IUserInfoProvider>();
        _configurationRepository = lifetimeScope.Resolve<IConfigurationRepository>();
        _projectRepository = lifetimeScope.Resolve<IProjectRepository>();
        _externalCacheProvider = lifetimeScope.Resolve<mireza.Common.ICacheProvider>();
    }

    public override void OnActionExecuting(HttpActionContext actionContext)
    {
        // Setting Response in an action filter stops Web API from running the action, and
        // returning early also skips the base implementation.
        if (!SetConfigurationInfo(actionContext))
        {
            FailedResponse(actionContext);
            return;
        }

        base.OnActionExecuting(actionContext);
    }

    /// <summary>
    /// Answers 403 Forbidden with a fixed message; used when the target belongs to another customer
    /// or is archived.
    /// </summary>
    private void FailedResponse(HttpActionContext actionContext)
    {
        _logger.Warn("User does not have access to current configuration! Locked configuration! Configuration: {0}, {1}. UserLogin: {2}, Id: {3}.", GetControllerName(actionContext.ControllerContext), GetActionName(actionContext), _userInfoProvider?.CurrentUser.Login, _userInfoProvider?.CurrentUser.UserId);
        actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Forbidden, "User does not have access to current configuration! Locked configuration!");
    }

    /// <summary>
    /// Logs the given message but always answers 400 BadRequest with the same fixed text, so the
    /// caller never sees which id was missing.
    /// </summary>
    private void FailedResponse(HttpActionContext actionContext, string errorMessage)
    {
        _logger.Warn("{0}! Configuration: {1}, {2}. UserLogin: {3}, Id: {4}.", errorMessage, GetControllerName(actionContext.ControllerContext), GetActionName(actionContext), _userInfoProvider?.CurrentUser.Login, _userInfoProvider?.CurrentUser.UserId);
        actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Configuration does not found!");
    }

    /// <summary>
    /// Returns true, leaving the user untouched, when there is no current user or
    /// ConfigurationInfo, no HttpContext, or neither header holds a non-empty guid; returns false
    /// only after a failure response has been set.
    /// </summary>
    private bool SetConfigurationInfo(HttpActionContext actionContext)
    {
        if (_userInfoProvider?.CurrentUser?.ConfigurationInfo != null)
        {
            var customerId = _userInfoProvider.CurrentUser.CustomerId;
            var context = HttpContext.Current;
            if (context != null && context.Request != null && context.Request.Headers != null)
            {
                var projectStrValue = context.Request.Headers[CommonConstants.ProjectHeaderName];

                // The project header wins: the configuration header is read only when this one is
                // absent, not a guid, or Guid.Empty.
                if (Guid.TryParse(projectStrValue, out var projectId) && projectId != Guid.Empty)
                {
                    var project = GetProjectById(projectId);
                    if (project is null)
                    {
                        FailedResponse(actionContext, $"Project with id: {projectId} not found");
                        return false;
                    }

                    // Ownership is compared with the signed-in user's CustomerId, using an entry
                    // that may have come from the cache rather than the repository.
                    if (project.CustomerId != customerId || project.IsArchived)
                    {
                        FailedResponse(actionContext);
                        return false;
                    }

                    _userInfoProvider.CurrentUser.ConfigurationInfo.ProjectId = projectId;
                    // The mutated user object is handed back to SetCurrentUser so the new
                    // ProjectId is stored through the provider.
                    _userInfoProvider.SetCurrentUser(_userInfoProvider.CurrentUser);
                    _logger.Trace("{0}:{1}", "User config project info was set", projectId);
                }
                else
                {
                    var configurationStrValue = context.Request.Headers[CommonConstants.ConfigurationHeaderName];
                    if (Guid.TryParse(configurationStrValue, out var configurationId) && configurationId != Guid.Empty)
                    {
                        var configurationInfo = GetConfigurationInfoById(configurationId);
                        if (configurationInfo is null)
                        {
                            FailedResponse(actionContext, $"Configuration with id: {configurationId} not found");
                            return false;
                        }

                        if (configurationInfo.CustomerId != customerId || configurationInfo.IsProjectArchived)
                        {
                            FailedResponse(actionContext);
                            return false;
                        }

                        _userInfoProvider.CurrentUser.ConfigurationInfo.ProjectId = configurationInfo.ProjectId;
                        _userInfoProvider.CurrentUser.ConfigurationInfo.ConfigurationId = configurationInfo.ConfigurationId;
                        _userInfoProvider.CurrentUser.ConfigurationInfo.ConfigurationName = configurationInfo.Name;
                        // ApplicationName is set to the configuration id's string form, not to the
                        // configuration's name.
                        _userInfoProvider.CurrentUser.ConfigurationInfo.ApplicationName = configurationInfo.ConfigurationId.ToString();
                        _userInfoProvider.SetCurrentUser(_userInfoProvider.CurrentUser);
                        _logger.Trace("{0}:{1}", "User config migration info was set", configurationId);
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// A cache hit is returned directly; on a miss the repository result is cached with an absolute
    /// expiry 60 minutes from now. A null result is not cached, so an unknown id reaches the
    /// repository on every request.
    /// </summary>
    private ProjectEntry GetProjectById(Guid projectId)
    {
        var cacheKey = ProjectCacheKey(projectId);
        var project = _externalCacheProvider.Get<ProjectEntry>(cacheKey);

        if (project is null)
        {
            var dataBaseProject = _projectRepository.GetById(projectId);

            if (!(dataBaseProject is null))
            {
                _externalCacheProvider.Add(cacheKey, dataBaseProject, DateTime.Now.AddMinutes(60));
            }

            return dataBaseProject;
        }

        return project;
    }

    /// <summary>
    /// Same cache-then-repository lookup as GetProjectById, for the short configuration record.
    /// </summary>
    private ConfigShortInfoEntry GetConfigurationInfoById(Guid configurationId)
    {
        var cacheKey = ConfigurationCacheKey(configurationId);
        var configurationEntry = _externalCacheProvider.Get<ConfigShortInfoEntry>(cacheKey);

        if (configurationEntry is null)
        {
            var dataBaseConfiguration = _configurationRepository.GetShortInfo(configurationId);

            if (!(dataBaseConfiguration is null))
            {
                _externalCacheProvider.Add(cacheKey, dataBaseConfiguration, DateTime.Now.AddMinutes(60));
            }

            return dataBaseConfiguration;
        }

        return configurationEntry;
    }

    /// <summary>
    /// The key is the constant, a hyphen, then the guid in its default hyphenated 36-character
    /// form.
    /// </summary>
    public static string ConfigurationCacheKey(Guid configurationId)
    {
        return $"{CacheKeys.CACHE_BLOB_CONFIGURATION_INFO}-{configurationId}";
    }

    public static string ProjectCacheKey(Guid projectId)
    {
        return $"{CacheKeys.CACHE_BLOB_PROJECT_INFO}-{projectId}";
    }
}

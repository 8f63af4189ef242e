/*
 * Sets up the ASP.NET application and handles events that fire for every request. At start it
 * builds one Autofac container, which backs both the MVC and Web API resolvers. It caches two
 * services from that container, registers areas, routes, filters and bundles, and starts a gRPC
 * web service. On each request it writes the host authority to the master registry, at most once
 * every 600 seconds unless the authority changes. It also strips the Server header and adds
 * caching headers, plus HSTS on HTTPS. Once request state exists it applies the culture and loads
 * the current user. Unhandled errors are logged and redirected to the error page.
 */
namespace PoweredBy.Web
{
    using Autofac;
    using Autofac.Extensions.DependencyInjection;
    using Autofac.Integration.Mvc;
    using Autofac.Integration.WebApi;

    using AutoMapper;
    using PoweredBy.Common.User;
    using MelveVia.Grpc.Common.Utils;
    using MelveVia.Grpc.Services.Interfaces;
    using PoweredBy.Common.Utils;
    using Domain.Utils;
    using PoweredBy.DataAccess.Models;
    using PoweredBy.DataAccess.Repositories.Interfaces;
    using PoweredBy.Localization;
    using PoweredBy.Web.Helpers;
    using Newtonsoft.Json.Serialization;

    using NLog;

    using Newtonsoft.Json;

    using System;
    using System.Reflection;
    using System.Security.Principal;
    using System.Web;
    using System.Web.Http;
    using System.Web.Http.Dependencies;
    using System.Web.Mvc;
    using System.Web.Routing;
    using mireza.Common.DI;
    using mireza.Common;
    using ILifetimeScope = Autofac.ILifetimeScope;

    public class MvcApplication : System.Web.HttpApplication
    {
        private static readonly Logger _logger = LogManager.GetLogger("PoweredBy.Web.MvcApplication");

        /// <summary>
        /// Starts 600 seconds in the past, so last update plus 600 s equals type-load time and the
        /// time check already holds on the first request.
        /// </summary>
        private static DateTime _lastMasterRegistryUpdate = DateTime.UtcNow.AddSeconds(-600);

        /// <summary>
        /// Empty at first, so any real authority differs from it and also forces the first registry
        /// write.
        /// </summary>
        private static string _lastKnownUrl = string.Empty;
        /// <summary>
        /// Static state is shared by every pooled HttpApplication instance, so registry writes and
        /// the two fields below are updated under this lock.
        /// </summary>
        private static readonly object _updateMasterRegistryLock = new object();
        /// <summary>
        /// Resolved once in Application_Start and then read on every request.
        /// </summary>
        private static IUserInfoProvider _userInfoProvider;
        private static IMasterRegistryRepository _masterRegistryRepository;

        protected void Application_Start()
        {
            GrpcEnvironmentHelper.SetDnsResolver();

            MvcHandler.DisableMvcResponseHeader = true;

            // Must run before the Resolve calls below, because they read
            // AutofacDependencyResolver.Current, which is set inside this method.
            SetDependencyInjection();

            _userInfoProvider = AutofacDependencyResolver.Current.ApplicationContainer.Resolve<IUserInfoProvider>();
            _masterRegistryRepository = AutofacDependencyResolver.Current.ApplicationContainer.Resolve<IMasterRegistryRepository>();

            AreaRegistration.RegisterAllAreas();
            GlobalConfiguration.Configure(WebApiConfig.Register);
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            GlobalConfiguration.Configuration.Filters.Add(new RequireAccessTokenFilter());
            FilterConfig.RegisterHttpFilters(GlobalConfiguration.Configuration.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
            BundleConfig.RegisterBundles(System.Web.Optimization.BundleTable.Bundles);
            // Resolved only after all configuration is registered; the built service is started
            // immediately.
            var grpcService = AutofacDependencyResolver.Current.ApplicationContainer.Resolve<IGrpcWebServiceFactory>();

            GrpcWebService(grpcService);
        }

        private void SetDependencyInjection()
        {
            // The callback adds this assembly's controllers and filter provider on top of the
            // registrations that ContainerBootstrap makes.
            IContainer container = ContainerBootstrap.CreateContainer(
                (x) => { ApplicationModule(x, GlobalConfiguration.Configuration); });

            var resolver = new AutofacWebApiDependencyResolver(container);

            // The same container serves MVC and Web API, so both see identical registrations.
            DependencyResolver.SetResolver(new AutofacDependencyResolver(container));
            GlobalConfiguration.Configuration.DependencyResolver = resolver;

            // Localizer and DIProvider receive the container only after it is fully built.
            Localizer.Init(container.Resolve<ILocalizationProvider>());
            DIProvider.Init(container, new AutofacServiceProvider(container));
        }

        private void GrpcWebService(IGrpcWebServiceFactory grpcService)
        {
            grpcService.BuildGrpcWebService().Start();
        }

        protected void Application_BeginRequest(Object sender, System.EventArgs e)
        {
            // Authority is host plus any non-default port, so "site:8080" and "site" count as
            // different URLs.
            UpdateMasterRegistry(Request.Url.Authority);

            var app = sender as System.Web.HttpApplication;
            if (app != null && app.Context != null)
            {
                app.Context.Response.Headers.Remove("Server");
            }

            Response.AddHeader("Cache-Control", "no-cache, no-store, must-revalidate");

            // Tell the browser that it should only be contacting this server using HTTPS. 
            if (Request.Url.Scheme == "https")
            {
                // max-age is 1000 seconds, about 17 minutes, after which the browser may again try
                // plain HTTP.
                Response.AddHeader("Strict-Transport-Security", "max-age=1000; includeSubdomains; preload");
            }
        }

        private void UpdateMasterRegistry(string currentUrl)
        {
            ThrowIf.Argument.IsEmpty(currentUrl, nameof(currentUrl));

            // The check runs outside the lock. Example: with a last update at 10:00:00 and the
            // same authority, a request at 10:05 skips, one at 10:10:01 writes, and a new
            // authority writes at any time.
            if (DateTime.UtcNow > _lastMasterRegistryUpdate.AddSeconds(600) || !string.Equals(currentUrl, _lastKnownUrl))
            {
                lock (_updateMasterRegistryLock)
                {
                    try
                    {
                        DateTime now = DateTime.UtcNow;

                        MasterRegistryEntry masterRegistryEntry = new MasterRegistryEntry
                        {
                            Timestamp = now,
                            PrimaryServiceUrl = currentUrl
                        };

                        _masterRegistryRepository.Update(masterRegistryEntry);

                        // The fields move forward only after Update succeeds, so a failed write is
                        // retried on the next request.
                        _lastMasterRegistryUpdate = now;
                        _lastKnownUrl = currentUrl;
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and swallowed so a registry failure never fails the
                        // current request.
                        _logger.Error(ex, $"Failed to update the master registry; " +
                            $"some features may not be available in a non-medic scenario.");
                    }
                }
            }
        }

        protected void Application_AcquireRequestState(object sender, EventArgs e)
        {
            // Culture is applied before the user is loaded; both run once session state is
            // available.
            ApplyCulture();
            LoadCurrentUser();
        }

        private static void ApplicationModule(ContainerBuilder builder, HttpConfiguration configuration)
        {
            builder.RegisterControllers(Assembly.GetExecutingAssembly());

            builder.RegisterApiControllers(Assembly.GetExecutingAssembly());
            // Lets Autofac supply Web API filters and inject their dependencies, using the
            // configuration passed in.
            builder.RegisterWebApiFilterProvider(configuration);
        }

        private void LoadCurrentUser()
        {
            var request = new HttpRequestWrapper(HttpContext.Current.Request);
            var userInfo = AuthenticationHelper.GetCurrentUser(new AuditRequestContext(request));

            // If startup never set the provider, the user is neither stored nor added to the
            // logging context.
            if (_userInfoProvider != null)
            {
                _userInfoProvider.SetCurrentUser(userInfo);
                // Re-read from the provider so the logging context gets the value the provider
                // holds after SetCurrentUser.
                userInfo = _userInfoProvider.CurrentUser;

                NLogContextHelper.Set(userInfo.CustomerId,
                                      userInfo.ConfigurationInfo.ConfigurationId.ToString(),
                                      userInfo.ConfigurationInfo.ConfigurationName);
            }
        }

        private void ApplyCulture()
        {
            CultureUtils.SetCulture();
        }

        protected void Application_Error(object sender, EventArgs e)
        {
            Exception ex = Server.GetLastError();

            _logger.Error(ex);

            string errorCode = "500";

            // Any other exception keeps "500"; an HttpException for a missing page gives a
            // redirect to "~/Error?code=404".
            if (ex is HttpException)
            {
                errorCode = ((HttpException)ex).GetHttpCode().ToString();
            }

            // Clearing the error first stops ASP.NET from rendering its own error page; passing
            // false to Redirect leaves the response running instead of aborting the thread.
            Server.ClearError();
            Response.Redirect("~/Error?code=" + errorCode, false);
        }
    }
}

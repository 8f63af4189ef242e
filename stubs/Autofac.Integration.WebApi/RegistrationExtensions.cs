// Stand-in for Autofac.Integration.WebApi (Autofac.WebApi2): registration of the API controllers
// of the given assemblies and of a filter provider that injects properties into filter attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Autofac.Builder;
using Autofac.Features.Scanning;

namespace Autofac.Integration.WebApi
{
    public static class RegistrationExtensions
    {
        /// <summary>Registers every non-abstract IHttpController whose name ends in "Controller", as itself.</summary>
        public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle> RegisterApiControllers(
            this ContainerBuilder builder, params Assembly[] controllerAssemblies)
        {
            return builder.RegisterAssemblyTypes(controllerAssemblies)
                .Where(t => typeof(IHttpController).IsAssignableFrom(t) && !t.IsAbstract
                            && t.Name.EndsWith("Controller", StringComparison.Ordinal))
                .InstancePerDependency();
        }

        /// <summary>
        /// Replaces Web API's attribute filter provider by one that fills the settable properties of
        /// each filter attribute from the container of the configuration's resolver.
        /// </summary>
        public static void RegisterWebApiFilterProvider(this ContainerBuilder builder, HttpConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));
            configuration.Services.RemoveAll(typeof(IFilterProvider), p => p is ActionDescriptorFilterProvider);
            configuration.Services.Add(typeof(IFilterProvider), new AutofacWebApiFilterProvider());
        }
    }

    public class AutofacWebApiFilterProvider : IFilterProvider
    {
        private readonly ActionDescriptorFilterProvider _inner = new ActionDescriptorFilterProvider();

        public IEnumerable<FilterInfo> GetFilters(HttpConfiguration configuration, HttpActionDescriptor actionDescriptor)
        {
            var filters = _inner.GetFilters(configuration, actionDescriptor).ToList();
            var container = (configuration.DependencyResolver as AutofacWebApiDependencyResolver)?.Container;
            if (container != null)
            {
                foreach (var filter in filters)
                {
                    container.InjectUnsetProperties(filter.Instance);
                }
            }
            return filters;
        }
    }
}

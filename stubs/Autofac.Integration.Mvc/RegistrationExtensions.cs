// Stand-in for Autofac.Integration.Mvc (Autofac.Mvc5): registration of the MVC controllers of
// the given assemblies.
using System;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using Autofac.Builder;
using Autofac.Features.Scanning;

namespace Autofac.Integration.Mvc
{
    public static class RegistrationExtensions
    {
        /// <summary>Registers every public, non-abstract IController whose name ends in "Controller", as itself.</summary>
        public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle> RegisterControllers(
            this ContainerBuilder builder, params Assembly[] controllerAssemblies)
        {
            return builder.RegisterAssemblyTypes(controllerAssemblies)
                .Where(t => typeof(IController).IsAssignableFrom(t) && !t.IsAbstract
                            && t.Name.EndsWith("Controller", StringComparison.Ordinal))
                .InstancePerDependency();
        }
    }
}

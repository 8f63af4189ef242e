// Stand-in for Autofac.Configuration 4.x: the module that registers the components and modules a
// Microsoft.Extensions.Configuration source (e.g. autofac.json) lists.
using System;
using System.ComponentModel;
using System.Linq;
using Autofac.Core;
using Microsoft.Extensions.Configuration;

namespace Autofac.Configuration
{
    /// <summary>
    /// Reads "defaultAssembly", "modules" ([{ "type" }]) and "components" ([{ "type", "services":
    /// [{ "type", "key" }], "instanceScope", "parameters": { name: value }, "autoActivate" }]).
    /// A service list left out registers the type as itself. A component whose type (or one of its
    /// service types) is not in any loaded assembly is skipped with a trace warning, so a program
    /// whose build left a part out still starts with the rest.
    /// </summary>
    public class ConfigurationModule : Module
    {
        public ConfigurationModule(IConfiguration configuration)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public IConfiguration Configuration { get; }

        protected override void Load(ContainerBuilder builder)
        {
            var defaultAssembly = Configuration["defaultAssembly"];

            foreach (var module in Configuration.GetSection("modules").GetChildren())
            {
                var moduleType = LoadType(module["type"], defaultAssembly);
                builder.RegisterModule((IModule)Activator.CreateInstance(moduleType));
            }

            foreach (var component in Configuration.GetSection("components").GetChildren())
            {
                var implementation = TryLoadType(component["type"], defaultAssembly);
                var services = component.GetSection("services").GetChildren().Select(s => new { Type = TryLoadType(s["type"], defaultAssembly), Key = s["key"] }).ToList();
                if (implementation == null || services.Any(s => s.Type == null))
                {
                    System.Diagnostics.Trace.TraceWarning("Autofac configuration: component '{0}' skipped, its type or a service type is not loaded.", component["type"]);
                    continue;
                }

                if (implementation.IsGenericTypeDefinition)
                {
                    // An open generic component (e.g. Logger`1 for ILogger`1) serves every closed form of its services.
                    var generic = builder.RegisterGeneric(implementation);
                    foreach (var service in services)
                        generic.As(service.Type);
                    if ((component["instanceScope"] ?? string.Empty).StartsWith("single", StringComparison.OrdinalIgnoreCase))
                        generic.SingleInstance();
                    continue;
                }

                var registration = builder.RegisterType(implementation);

                foreach (var parameter in component.GetSection("parameters").GetChildren())
                {
                    var name = parameter.Key;
                    var value = parameter.Value;
                    registration.WithParameter(new Autofac.Core.ResolvedParameter(
                        (info, context) => info.Name == name,
                        (info, context) => TypeDescriptor.GetConverter(info.ParameterType).ConvertFromInvariantString(value)));
                }

                if (services.Count == 0)
                {
                    registration.AsSelf();
                }

                foreach (var service in services)
                {
                    if (string.IsNullOrEmpty(service.Key))
                        registration.As(service.Type);
                    else
                        registration.Keyed(service.Key, service.Type);
                }

                switch ((component["instanceScope"] ?? string.Empty).ToLowerInvariant())
                {
                    case "single-instance":
                    case "singleinstance":
                        registration.SingleInstance();
                        break;
                    case "per-lifetime-scope":
                    case "instanceperlifetimescope":
                        registration.InstancePerLifetimeScope();
                        break;
                    case "":
                    case "per-dependency":
                    case "instanceperdependency":
                        registration.InstancePerDependency();
                        break;
                    default:
                        throw new InvalidOperationException($"Unknown instanceScope '{component["instanceScope"]}' of component '{component["type"]}'.");
                }

                if (string.Equals(component["autoActivate"], "true", StringComparison.OrdinalIgnoreCase))
                {
                    registration.AutoActivate();
                }
            }
        }

        private static Type TryLoadType(string typeName, string defaultAssembly)
        {
            try
            {
                return LoadType(typeName, defaultAssembly);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is System.IO.IOException || ex is BadImageFormatException)
            {
                return null;
            }
        }

        private static Type LoadType(string typeName, string defaultAssembly)
        {
            if (string.IsNullOrEmpty(typeName))
                throw new InvalidOperationException("A type named in the Autofac configuration is empty.");
            var type = Type.GetType(typeName, false);
            if (type == null && !string.IsNullOrEmpty(defaultAssembly) && !typeName.Contains(","))
                type = Type.GetType(typeName + ", " + defaultAssembly, false);
            if (type == null)
                type = AppDomain.CurrentDomain.GetAssemblies()
                                .Select(a => a.GetType(typeName, false))
                                .FirstOrDefault(t => t != null);
            return type ?? throw new InvalidOperationException($"The type '{typeName}' named in the Autofac configuration cannot be found.");
        }
    }
}

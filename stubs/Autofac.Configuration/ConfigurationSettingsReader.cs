// Stand-in for Autofac.Configuration: the module that registers what the .config section lists.
using System;
using System.ComponentModel;
using Autofac.Core;
using System.Configuration;
using System.Linq;

namespace Autofac.Configuration
{
    /// <summary>
    /// Registers the components and modules of the program's &lt;autofac&gt; section (or the section
    /// named in the constructor). A type name without an assembly is looked up in the section's
    /// defaultAssembly and then in the assemblies already loaded.
    /// </summary>
    public class ConfigurationSettingsReader : Module
    {
        private readonly string _sectionName;

        public ConfigurationSettingsReader() : this(SectionHandler.DefaultSectionName)
        {
        }

        public ConfigurationSettingsReader(string sectionName)
        {
            if (string.IsNullOrEmpty(sectionName))
                throw new ArgumentNullException(nameof(sectionName));
            _sectionName = sectionName;
        }

        protected override void Load(ContainerBuilder builder)
        {
            var section = ConfigurationManager.GetSection(_sectionName) as SectionHandler;
            if (section == null)
                throw new ConfigurationErrorsException($"The configuration section '{_sectionName}' is missing or is not an Autofac section.");

            foreach (ModuleElement moduleElement in section.Modules)
            {
                var moduleType = LoadType(moduleElement.Type, section.DefaultAssembly);
                builder.RegisterModule((Autofac.Core.IModule)Activator.CreateInstance(moduleType));
            }

            foreach (ComponentElement component in section.Components)
            {
                var implementation = LoadType(component.Type, section.DefaultAssembly);
                var registration = builder.RegisterType(implementation);

                // A constructor argument given as text is converted to the parameter's type
                // (numbers, TimeSpan "00:01:00", enums ...) through its type converter.
                foreach (ParameterElement parameter in component.Parameters)
                {
                    var name = parameter.Name;
                    var value = parameter.Value;
                    registration.WithParameter(new ResolvedParameter(
                        (info, context) => info.Name == name,
                        (info, context) => TypeDescriptor.GetConverter(info.ParameterType).ConvertFromInvariantString(value)));
                }

                if (string.IsNullOrEmpty(component.Service))
                    registration.AsSelf();
                else if (string.IsNullOrEmpty(component.Name))
                    registration.As(LoadType(component.Service, section.DefaultAssembly));
                else
                    registration.Named(component.Name, LoadType(component.Service, section.DefaultAssembly));

                switch ((component.InstanceScope ?? string.Empty).ToLowerInvariant())
                {
                    case "single-instance":
                        registration.SingleInstance();
                        break;
                    case "per-lifetime-scope":
                        registration.InstancePerLifetimeScope();
                        break;
                    case "":
                    case "per-dependency":
                        registration.InstancePerDependency();
                        break;
                    default:
                        throw new ConfigurationErrorsException($"Unknown instance-scope '{component.InstanceScope}' of component '{component.Type}'.");
                }
            }
        }

        private static Type LoadType(string typeName, string defaultAssembly)
        {
            var type = Type.GetType(typeName, false);
            if (type == null && !string.IsNullOrEmpty(defaultAssembly) && !typeName.Contains(","))
                type = Type.GetType(typeName + ", " + defaultAssembly, false);
            if (type == null)
                type = AppDomain.CurrentDomain.GetAssemblies()
                                .Select(a => a.GetType(typeName, false))
                                .FirstOrDefault(t => t != null);
            return type ?? throw new ConfigurationErrorsException($"The type '{typeName}' named in the Autofac configuration cannot be found.");
        }
    }
}

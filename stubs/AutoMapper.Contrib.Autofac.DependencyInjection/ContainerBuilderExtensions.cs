// Stand-in for AutoMapper.Contrib.Autofac.DependencyInjection: registers AutoMapper in an Autofac
// container from the Profile classes of the given assemblies.
using System;
using System.Linq;
using System.Reflection;
using Autofac;

namespace AutoMapper.Contrib.Autofac.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Every concrete Profile with a parameterless constructor in the assemblies goes into one
        /// MapperConfiguration (single instance); IMapper is created from it per dependency.
        /// </summary>
        public static ContainerBuilder RegisterAutoMapper(this ContainerBuilder builder, params Assembly[] assemblies)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            var profileTypes = (assemblies ?? Array.Empty<Assembly>())
                .SelectMany(SafeTypes)
                .Where(t => typeof(Profile).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Distinct()
                .ToList();

            builder.Register(c => new MapperConfiguration(cfg =>
                {
                    foreach (var type in profileTypes)
                    {
                        cfg.AddProfile((Profile)Activator.CreateInstance(type));
                    }
                }))
                .AsSelf()
                .As<IConfigurationProvider>()
                .SingleInstance();

            builder.Register(c =>
                {
                    var context = c.Resolve<IComponentContext>();
                    return new Mapper(context.Resolve<IConfigurationProvider>(), context.Resolve);
                })
                .As<IMapper>()
                .InstancePerDependency();

            return builder;
        }

        private static Type[] SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null).ToArray();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Autofac.Core.Activators.Reflection;
using mireza.Common.Exceptions;
using Microsoft.Extensions.DependencyInjection;
using NLog;

namespace mireza.Common.DI
{
    /// <summary>
    /// Static provider of DI instances
    /// </summary>
    public static class DIProvider
    {
        private static readonly ILogger Log = LogManager.GetLogger("DIProvider");

        private static readonly Dictionary<Type, Type> KnownTypes = new Dictionary<Type, Type>();

        /// <summary>
        /// After setting up the DI, it needs to be Initialized for the Static Resolver to function.
        /// </summary>
        public static void Init(Autofac.IContainer container, IServiceProvider serviceProvider)
        {
            lock (KnownTypes)
            {
                SetContainer(container);
                SetServiceProvider(serviceProvider);
                KnownTypes.Clear();
            }
        }

        private static IServiceProvider _sp;
        /// <summary>
        /// The ServiceProvider
        /// </summary>
        public static IServiceProvider ServiceProvider
        {
            get { return _sp; }
        }
        private static void SetServiceProvider(IServiceProvider value)
        {
            _sp = value;
        }

        

        private static IContainer _container;
        /// <summary>
        /// The Autofac container.
        /// </summary>
        public static IContainer Container
        {
            get { return _container; }
        }
        private static void SetContainer(IContainer value)
        {
            _container = value;
        }

        /// <summary>
        /// Strongly typed resolve
        /// </summary>
        public static T Resolve<T>()
        {
            // Before Init, returns default(T) rather than throwing. A type that is not registered
            // also gives null from GetService.
            try
            {
                if (ServiceProvider == null)
                {
                    return default(T);
                }
                var tempObj = ServiceProvider.GetService<T>();
                return tempObj;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to resolve service type {Type}", typeof(T));
                throw;
            }
        }

        /// <summary>
        /// Get the .NET type of the requested instance
        /// </summary>
        public static Type ResolveType<T>()
        {
            if (Container == null)
            {
                throw new UnknownDiTypeException("Unregistered type, Container has not been set");
            }

            // The cache is guarded by a lock on itself, and it is cleared when Init
            // sets a new container.
            lock (KnownTypes)
            {
                if (KnownTypes.TryGetValue(typeof(T), out var type))
                {
                    return type;
                }
            }

            // SingleOrDefault throws if the type has more than one registration.
            var reg = Container.ComponentRegistry.RegistrationsFor(new Autofac.Core.TypedService(typeof(T)))
                .SingleOrDefault();

            if (reg != null)
            {
                // Only reflection-built registrations resolve. Instance or delegate registrations
                // fall through to the throw.
                if (reg.Activator is ReflectionActivator act)
                {
                    lock (KnownTypes)
                    {
                        KnownTypes[typeof(T)] = act.LimitType;
                    }
                    return act.LimitType;
                }
            }

            throw new UnknownDiTypeException("Unregistered type");
        }
    }
}

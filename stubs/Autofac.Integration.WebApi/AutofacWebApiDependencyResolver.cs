// Stand-in for Autofac.Integration.WebApi (Autofac.WebApi2): Web API's IDependencyResolver over an
// Autofac container; each request gets its own lifetime scope from BeginScope.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Dependencies;

namespace Autofac.Integration.WebApi
{
    public class AutofacWebApiDependencyScope : IDependencyScope
    {
        public AutofacWebApiDependencyScope(ILifetimeScope lifetimeScope)
        {
            LifetimeScope = lifetimeScope ?? throw new ArgumentNullException(nameof(lifetimeScope));
        }

        public ILifetimeScope LifetimeScope { get; }

        public object GetService(Type serviceType) => LifetimeScope.ResolveOptional(serviceType);

        public IEnumerable<object> GetServices(Type serviceType)
        {
            if (!LifetimeScope.IsRegistered(serviceType)) return Enumerable.Empty<object>();
            var enumerableType = typeof(IEnumerable<>).MakeGenericType(serviceType);
            return ((IEnumerable<object>)LifetimeScope.Resolve(enumerableType)).ToArray();
        }

        public void Dispose() => LifetimeScope.Dispose();
    }

    public class AutofacWebApiDependencyResolver : IDependencyResolver
    {
        /// <summary>Tag of the per-request lifetime scopes.</summary>
        public static readonly object RequestLifetimeScopeTag = "AutofacWebRequest";

        private readonly AutofacWebApiDependencyScope _rootScope;

        public AutofacWebApiDependencyResolver(ILifetimeScope container)
        {
            Container = container ?? throw new ArgumentNullException(nameof(container));
            _rootScope = new AutofacWebApiDependencyScope(container);
        }

        public ILifetimeScope Container { get; }

        public object GetService(Type serviceType) => _rootScope.GetService(serviceType);

        public IEnumerable<object> GetServices(Type serviceType) => _rootScope.GetServices(serviceType);

        public IDependencyScope BeginScope() => new AutofacWebApiDependencyScope(Container.BeginLifetimeScope(RequestLifetimeScopeTag));

        public void Dispose() => Container.Dispose();
    }
}

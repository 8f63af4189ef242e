// Stand-in for Autofac.Integration.Mvc (Autofac.Mvc5): MVC's IDependencyResolver over an Autofac
// container, with one lifetime scope per HTTP request (kept in HttpContext.Items, disposed at the
// end of the request).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Autofac.Integration.Mvc
{
    public class AutofacDependencyResolver : IDependencyResolver
    {
        /// <summary>Tag of the per-request lifetime scopes (as Autofac's MatchingScopeLifetimeTags.RequestLifetimeScopeTag).</summary>
        public static readonly object RequestLifetimeScopeTag = "AutofacWebRequest";

        private static readonly object ScopeKey = typeof(AutofacDependencyResolver);
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<HttpApplication, bool> Hooked = new System.Collections.Concurrent.ConcurrentDictionary<HttpApplication, bool>();
        private readonly ILifetimeScope _container;

        public AutofacDependencyResolver(ILifetimeScope container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        /// <summary>The resolver MVC uses now, when it is this one (else null).</summary>
        public static AutofacDependencyResolver Current => DependencyResolver.Current as AutofacDependencyResolver
            ?? (DependencyResolver.Current as IServiceProvider)?.GetService(typeof(AutofacDependencyResolver)) as AutofacDependencyResolver;

        public ILifetimeScope ApplicationContainer => _container;

        /// <summary>The scope of the current HTTP request (the application container outside a request).</summary>
        public ILifetimeScope RequestLifetimeScope
        {
            get
            {
                var context = HttpContext.Current;
                var application = context?.ApplicationInstance;
                if (application == null) return _container;
                var scope = context.Items[ScopeKey] as ILifetimeScope;
                if (scope == null)
                {
                    scope = _container.BeginLifetimeScope(RequestLifetimeScopeTag);
                    context.Items[ScopeKey] = scope;
                    // One handler per application instance (instances are reused across requests)
                    // ends the scope of each request it serves.
                    if (Hooked.TryAdd(application, true))
                    {
                        application.EndRequest += (sender, e) =>
                        {
                            var items = ((HttpApplication)sender).Context.Items;
                            (items[ScopeKey] as IDisposable)?.Dispose();
                            items.Remove(ScopeKey);
                        };
                    }
                }
                return scope;
            }
        }

        public object GetService(Type serviceType) => RequestLifetimeScope.ResolveOptional(serviceType);

        public IEnumerable<object> GetServices(Type serviceType)
        {
            var enumerableType = typeof(IEnumerable<>).MakeGenericType(serviceType);
            return ((IEnumerable<object>)RequestLifetimeScope.Resolve(enumerableType)).ToArray();
        }
    }
}

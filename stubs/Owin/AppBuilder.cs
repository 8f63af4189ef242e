// Stand-in for Owin (IAppBuilder) and Microsoft.Owin (OwinStartupAttribute): the application builder
// that a Startup class configures. Middleware given to Use is kept in order; parts that hook into
// System.Web themselves (such as the SignalR stand-in) record what they add in Properties.
using System;
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        IAppBuilder Use(object middleware, params object[] args);

        object Build(Type returnType);

        IAppBuilder New();
    }

    public class AppBuilder : IAppBuilder
    {
        private readonly List<Tuple<object, object[]>> _middleware = new List<Tuple<object, object[]>>();

        public AppBuilder() : this(new Dictionary<string, object>(StringComparer.Ordinal))
        {
        }

        private AppBuilder(IDictionary<string, object> properties)
        {
            Properties = properties;
        }

        public IDictionary<string, object> Properties { get; }

        public IReadOnlyList<Tuple<object, object[]>> Middleware => _middleware;

        public IAppBuilder Use(object middleware, params object[] args)
        {
            _middleware.Add(Tuple.Create(middleware ?? throw new ArgumentNullException(nameof(middleware)), args));
            return this;
        }

        public object Build(Type returnType) => _middleware.Count == 0 ? null : _middleware[_middleware.Count - 1].Item1;

        public IAppBuilder New() => new AppBuilder(Properties);
    }
}

namespace Microsoft.Owin
{
    /// <summary>Names the startup class of an assembly: [assembly: OwinStartup(typeof(Startup))].</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType) : this(string.Empty, startupType, "Configuration")
        {
        }

        public OwinStartupAttribute(string friendlyName, Type startupType, string methodName)
        {
            FriendlyName = friendlyName;
            StartupType = startupType;
            MethodName = methodName;
        }

        public string FriendlyName { get; }

        public Type StartupType { get; }

        public string MethodName { get; }
    }
}

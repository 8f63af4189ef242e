// Stand-in for Microsoft.Owin.Host.SystemWeb: an IHttpModule (named in Web.config) that, once per
// application, finds the startup class ([assembly: OwinStartup] or else a public class "Startup"
// with a Configuration(IAppBuilder) method in the application's bin assemblies) and runs it.
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using Microsoft.Owin;
using Owin;

namespace Microsoft.Owin.Host.SystemWeb
{
    public sealed class OwinHttpModule : IHttpModule
    {
        private static readonly object Gate = new object();
        private static bool _started;

        public static IAppBuilder App { get; private set; }

        public void Init(HttpApplication context)
        {
            lock (Gate)
            {
                if (_started) return;
                _started = true;
                App = new AppBuilder();
                var startup = FindStartup();
                if (startup == null) return;
                var instance = startup.Item1.IsAbstract ? null : Activator.CreateInstance(startup.Item1);
                startup.Item2.Invoke(instance, new object[] { App });
            }
        }

        private static Tuple<Type, MethodInfo> FindStartup()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
            foreach (var assembly in assemblies)
            {
                foreach (var attribute in assembly.GetCustomAttributes(typeof(OwinStartupAttribute), false).Cast<OwinStartupAttribute>())
                {
                    var method = attribute.StartupType.GetMethod(attribute.MethodName ?? "Configuration", new[] { typeof(IAppBuilder) });
                    if (method != null) return Tuple.Create(attribute.StartupType, method);
                }
            }
            foreach (var assembly in assemblies)
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => t.IsPublic && t.Name == "Startup"))
                {
                    var method = type.GetMethod("Configuration", new[] { typeof(IAppBuilder) });
                    if (method != null) return Tuple.Create(type, method);
                }
            }
            return null;
        }

        public void Dispose()
        {
        }
    }
}

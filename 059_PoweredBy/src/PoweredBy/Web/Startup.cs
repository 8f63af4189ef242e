/*
 * OWIN startup that maps SignalR's endpoints and makes SignalR use SignalRContractResolver. It
 * does this by registering one shared JsonSerializer in SignalR's global dependency resolver.
 */
using System.Web.Mvc;
using Autofac;
using Autofac.Integration.Mvc;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Owin;
using PoweredBy.Web.SignalR;

namespace PoweredBy.Web
{
    public class Startup
    {
        private readonly System.Web.Mvc.IDependencyResolver _resolver;

        public Startup()
        {
            // Captures MVC's current dependency resolver when the instance is built.
            _resolver = System.Web.Mvc.DependencyResolver.Current;
        }

        public void Configuration(IAppBuilder app)
        {
            app.MapSignalR();

            var settings = new JsonSerializerSettings
            {
                ContractResolver = new SignalRContractResolver()
            };

            var serializer = JsonSerializer.Create(settings);

            // The factory returns the same serializer instance on every resolve.
            GlobalHost.DependencyResolver.Register(typeof(JsonSerializer), () => serializer);
        }
    }
}

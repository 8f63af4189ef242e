using Autofac;
using Autofac.Core.Lifetime;

namespace Tests.Web
{
    public class PortalContainerTests
    {
        /// <summary>
        /// Controllers whose static fields read hidden strings (StringResolver.ResolveString, which
        /// is not decoded here), so their type cannot load on this machine whatever the container
        /// holds: ConnectionBatchesProgressController (its Logger, line 104) and
        /// ConnectionsOfficeDelegatedAdController (_antiForgeryHttpHeaderName, line 40).
        /// </summary>
        private static readonly string[] HiddenStringControllers = { "ConnectionBatchesProgressController", "ConnectionsOfficeDelegatedAdController" };

        /// <summary>
        /// X1: the container the portal starts with (ContainerBootstrap over settings.configurations.json
        /// and settings.data.json, plus the controllers MvcApplication registers), on a fresh platform
        /// database, builds every MVC and Web API controller of the portal, each in a request scope
        /// as a request gets it.
        /// </summary>
        [Fact]
        public void EveryPortalControllerResolvesFromTheStartContainer()
        {
            using (var container = WebFakes.Container(Tests.Data.StatsProcessorTests.NewMainDatabase()))
            {
                var controllers = typeof(PoweredBy.Web.MvcApplication).Assembly.GetTypes()
                    .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && IsController(t) && !HiddenStringControllers.Contains(t.Name))
                    .ToList();
                var failures = new List<string>();
                foreach (var controller in controllers)
                {
                    using (var request = container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag))
                    {
                        try
                        {
                            request.Resolve(controller);
                        }
                        catch (Exception ex)
                        {
                            var cause = ex;
                            while (cause.InnerException != null) cause = cause.InnerException;
                            failures.Add(controller.Name + ": " + cause.Message);
                        }
                    }
                }

                Assert.True(controllers.Count > 100, $"only {controllers.Count} controllers found");
                Assert.True(failures.Count == 0, $"{failures.Count} of {controllers.Count} controllers do not resolve:\n" + string.Join("\n", failures));
            }
        }

        private static bool IsController(Type type)
        {
            for (var t = type.BaseType; t != null; t = t.BaseType)
                if (t.FullName == "System.Web.Mvc.Controller" || t.FullName == "System.Web.Http.ApiController") return true;
            return false;
        }
    }
}

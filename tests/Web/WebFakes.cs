using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using MelveVia.Grpc.Common.Models;
using PoweredBy.DataAccess;
using PoweredBy.Common.User;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Web.Helpers;
using MelveVia.Grpc.Clients;
using MelveVia.Grpc.Clients.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using mireza.Common;
using mireza.Common.Mappers;
using mireza.Migration.Core;
using PoweredBy.DataAccess.PostgreRepositories;
using PoweredBy.Domain;
using PoweredBy.Domain.ConfigurationManagment;
using PoweredBy.Domain.UsersExport;
using PoweredBy.Web.Common;
using PoweredBy.Web.Utils;

namespace Tests.Web
{
    /// <summary>
    /// An interface whose members answer from a table (a Func gets the call's arguments);
    /// members not in the table give null, the default of a value type, or another such fake.
    /// </summary>
    internal sealed class Fake<T> : RealProxy where T : class
    {
        private readonly Dictionary<string, object> _values;
        private Fake(Dictionary<string, object> values) : base(typeof(T)) { _values = values; }
        public static T Create(Dictionary<string, object> values = null) => (T)new Fake<T>(values ?? new Dictionary<string, object>()).GetTransparentProxy();
        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
            if (!_values.TryGetValue(call.MethodName.Replace("get_", ""), out var value))
            {
                value = type == typeof(void) ? null
                    : type.IsValueType ? Activator.CreateInstance(type)
                    : type.IsInterface ? typeof(Fake<>).MakeGenericType(type).GetMethod("Create").Invoke(null, new object[] { null })
                    : null;
            }
            else if (value is Func<object[], object> answer)
            {
                value = answer(call.Args);
            }
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }

    /// <summary>The portal's dependencies for a customer admin of the given context.</summary>
    internal static class WebFakes
    {
        /// <summary>
        /// The common web dependencies on the given database, with the entries given besides; a
        /// notification carries the title and message it was created with.
        /// </summary>
        public static ICommonWebDependencies Web(IConnectionFactory database, UserContext context, Dictionary<string, object> entries)
        {
            Func<object[], object> create = args => Fake<PoweredBy.Domain.Models.Notification.INotification>.Create(
                new Dictionary<string, object> { ["Title"] = args[0], ["Message"] = args.Length > 1 ? args[1] : null });
            var notifications = Fake<INotificationManager>.Create(new Dictionary<string, object>
            {
                ["CreateBuilder"] = (Func<object[], object>)(_ => Fake<PoweredBy.Domain.Notification.INotificationBuilder>.Create(new Dictionary<string, object>
                {
                    ["Create"] = create,
                    ["CreateErrorNotification"] = create,
                }))
            });
            entries["UserContext"] = context;
            entries["LocalizationProvider"] = new AdminUsersTests.Texts();
            entries["ConnectionFactory"] = database;
            entries["NotificationManager"] = notifications;
            if (!entries.ContainsKey("UserInfoProvider"))
            {
                entries["UserInfoProvider"] = Fake<IUserInfoProvider>.Create(new Dictionary<string, object>
                {
                    ["CurrentUser"] = new UserInfo { Login = "owner", Role = UserRole.CustomerAdmin, UserContext = context }
                });
            }
            return Fake<ICommonWebDependencies>.Create(entries);
        }

        /// <summary>The signed-in customer admin as the portal keeps it, working on the given configuration.</summary>
        public static IUserInfoProvider User(UserContext context, Guid configurationId)
        {
            var user = new UserInfo("owner", context) { Role = UserRole.CustomerAdmin };
            user.ConfigurationInfo.ConfigurationId = configurationId;
            var provider = new PoweredBy.Common.UserInfoProvider();
            provider.SetCurrentUser(user);
            return provider;
        }

        /// <summary>
        /// The portal's container as MvcApplication.SetDependencyInjection builds it (ContainerBootstrap
        /// over WebApp/settings.*.json, read beside the running assembly as xsp4 reads them beside
        /// the site, then ApplicationModule's controllers), on the given database.
        /// </summary>
        public static Autofac.IContainer Container(IConnectionFactory database)
        {
            var here = AppDomain.CurrentDomain.BaseDirectory;
            var site = Enumerable.Range(1, 5).Select(n => Path.Combine(here, string.Concat(Enumerable.Repeat("../", n)), "WebApp")).Concat(new[] { here })
                .First(d => File.Exists(Path.Combine(d, "settings.data.json")));
            foreach (var name in new[] { "settings.configurations.json", "settings.data.json" })
                if (Path.GetFullPath(site) != Path.GetFullPath(here)) File.Copy(Path.Combine(site, name), Path.Combine(here, name), true);
            var web = typeof(PoweredBy.Web.MvcApplication);
            var module = web.GetMethod("ApplicationModule", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Action<Autofac.ContainerBuilder> register = builder =>
            {
                module.Invoke(null, new[] { builder, Activator.CreateInstance(module.GetParameters()[1].ParameterType) });
                Autofac.RegistrationExtensions.RegisterInstance(builder, database).As<IConnectionFactory>();
            };
            return (Autofac.IContainer)web.Assembly.GetType("ContainerBootstrap").GetMethod("CreateContainer").Invoke(null, new object[] { register });
        }

        /// <summary>The controller as the container builds it: the given objects where they fit, a fake for the rest.</summary>
        public static T Controller<T>(params object[] given)
        {
            var constructor = typeof(T).GetConstructors().Single();
            return (T)constructor.Invoke(constructor.GetParameters().Select(p =>
                given.FirstOrDefault(p.ParameterType.IsInstanceOfType)
                ?? typeof(Fake<>).MakeGenericType(p.ParameterType).GetMethod("Create").Invoke(null, new object[] { null })).ToArray());
        }

        /// <summary>The notification manager as the portal builds it, storing in the given database; publishing sends to no one.</summary>
        public static PoweredBy.Domain.Notification.NotificationManager Notifications(IConnectionFactory database) =>
            new PoweredBy.Domain.Notification.NotificationManager(new NotificationRepositoryPostgre(database, Portal.Retry()),
                Microsoft.Extensions.Options.Options.Create(new PoweredBy.Common.Notification.NotificationConfiguration()), Fake<PoweredBy.Common.Notification.INotifier>.Create(),
                new MappingResolver(new PoweredBy.Common.Mappers.MicrosoftDiMappingRegistry(new ServiceCollection().RegisterDomainMapping().BuildServiceProvider())), new ConfigurationRepositoryPostgre(database, Portal.Retry()));
    }

    /// <summary>
    /// A configuration stored as the portal stores it (project, configuration row) on the given
    /// database, and the portal's own pieces over it: the signed-in customer admin working on it,
    /// the configuration provider, the domain's user manager and the common web dependencies.
    /// </summary>
    internal sealed class Portal
    {
        public Guid ConfigurationId, ProjectId;
        public UserContext Context;
        public IUserInfoProvider User;
        public ICommonWebDependencies Web;
        public UserManager Users;
        public readonly mireza.Common.MemoryCacheProvider Cache = new mireza.Common.MemoryCacheProvider();
        public ConfigurationRepositoryPostgre Configurations;
        public ProjectRepositoryPostgre Projects;
        public MigrationItemRepositoryPostgre Items;
        public MigrationSchedulingRepositoryPostgre Schedules;

        public static RetryExecuterBase Retry() => new RetryExecuterBase(new RetryExecuterManualConfiguration(0, 100, 1000));

        public static Portal Of(PostgreConnectionFactory database, Configuration configuration, Dictionary<string, object> entries = null)
        {
            var stored = Tests.Service.ToolsServiceTests.StoreConfiguration(database, configuration);
            var portal = new Portal
            {
                ConfigurationId = stored.ConfigurationId, ProjectId = stored.ProjectId,
                Context = new UserContext { CustomerId = stored.CustomerId, UserId = stored.UserId },
                Configurations = new ConfigurationRepositoryPostgre(database, Retry()),
                Projects = new ProjectRepositoryPostgre(database, Retry()),
                Items = new MigrationItemRepositoryPostgre(database, Retry()),
                Schedules = new MigrationSchedulingRepositoryPostgre(database, Retry()),
            };
            portal.User = WebFakes.User(portal.Context, portal.ConfigurationId);
            var provider = new ConfigurationProvider(portal.Configurations, portal.Projects, portal.User, new ConfigurationFileRepositoryPostgre(database, Retry()), portal.Cache);
            var mapper = new MappingResolver(new PoweredBy.Common.Mappers.MicrosoftDiMappingRegistry(new ServiceCollection().RegisterDomainMapping().BuildServiceProvider()));
            portal.Users = new UserManager(portal.Items, portal.User, provider, mapper);
            entries = entries ?? new Dictionary<string, object>();
            entries["UserInfoProvider"] = portal.User;
            entries["ConfigurationProvider"] = provider;
            entries["LocationManager"] = new mireza.Migration.Core.StorageLocationManager.StorageLocationManager();
            entries["LicenseManager"] = new PoweredBy.Domain.License.LicenseManager(Fake<mireza.Migration.Core.LicenseV2.IServerLicenseVerifier>.Create(), portal.Projects);
            portal.Web = WebFakes.Web(database, portal.Context, entries);
            return portal;
        }

        /// <summary>The data access bundle the configuration controllers take, on the portal's repositories.</summary>
        public IDataAccessDependencies Data() => Fake<IDataAccessDependencies>.Create(new Dictionary<string, object>
        {
            ["ConfigurationRepository"] = Configurations, ["ProjectRepository"] = Projects,
            ["MigrationItemRepository"] = Items, ["MigrationSchedulingRepository"] = Schedules,
        });

        /// <summary>The configuration controllers' bundle as the container builds it: the primary's client and the service caller over the given clients.</summary>
        public ConfigControllerDependencies Config(IGrpcClientsFactory clients) => new ConfigControllerDependencies(clients, new ServiceCaller(Cache), Users, Cache, Web);
    }

    /// <summary>
    /// The migration service program started once for the portal's tests that call it (on a fresh
    /// platform database), with the Google stand-in folder in its environment; the portal reaches
    /// it through the gRPC clients factory over the master registry, as the portal does.
    /// </summary>
    public sealed class PortalService : IDisposable
    {
        internal PostgreConnectionFactory Database { get; } = Tests.Data.StatsProcessorTests.NewMainDatabase();
        internal Tests.Service.MigrationServiceTests.RunningService Service { get; }

        /// <summary>The folder whose "google" subfolder the service's Google stand-in reads (GoogleWorkerTests.GoogleSource fills it).</summary>
        internal string StandInFolder { get; } = Path.Combine(Path.GetTempPath(), "portal-svc-" + Guid.NewGuid().ToString("N").Substring(0, 12));

        public PortalService()
        {
            Directory.CreateDirectory(StandInFolder);
            Service = Tests.Service.MigrationServiceTests.RunningService.Start(Database,
                new Dictionary<string, string> { ["GOOGLE_STANDIN_ROOT"] = Path.Combine(StandInFolder, "google") }).GetAwaiter().GetResult();
        }

        internal IGrpcClientsFactory Clients() => new GrpcClientsFactory(new MasterRegistryRepositoryPostgre(Database, Portal.Retry()));

        public void Dispose()
        {
            Service.Dispose();
            try { Directory.Delete(StandInFolder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Portal and service")]
    public class PortalServiceCollection : ICollectionFixture<PortalService>
    {
    }
}

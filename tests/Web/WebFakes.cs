using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using MelveVia.Grpc.Common.Models;
using PoweredBy.DataAccess;
using PoweredBy.Common.User;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Web.Helpers;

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
            var notifications = Fake<INotificationManager>.Create(new Dictionary<string, object>
            {
                ["CreateBuilder"] = (Func<object[], object>)(_ => Fake<PoweredBy.Domain.Notification.INotificationBuilder>.Create(new Dictionary<string, object>
                {
                    ["Create"] = (Func<object[], object>)(args => Fake<PoweredBy.Domain.Models.Notification.INotification>.Create(
                        new Dictionary<string, object> { ["Title"] = args[0], ["Message"] = args.Length > 1 ? args[1] : null }))
                }))
            });
            entries["UserContext"] = context;
            entries["LocalizationProvider"] = new AdminUsersTests.Texts();
            entries["ConnectionFactory"] = database;
            entries["NotificationManager"] = notifications;
            entries["UserInfoProvider"] = Fake<IUserInfoProvider>.Create(new Dictionary<string, object>
            {
                ["CurrentUser"] = new UserInfo { Login = "owner", Role = UserRole.CustomerAdmin, UserContext = context }
            });
            return Fake<ICommonWebDependencies>.Create(entries);
        }

        /// <summary>The controller as the container builds it: the given objects where they fit, a fake for the rest.</summary>
        public static T Controller<T>(params object[] given)
        {
            var constructor = typeof(T).GetConstructors().Single();
            return (T)constructor.Invoke(constructor.GetParameters().Select(p =>
                given.FirstOrDefault(p.ParameterType.IsInstanceOfType)
                ?? typeof(Fake<>).MakeGenericType(p.ParameterType).GetMethod("Create").Invoke(null, new object[] { null })).ToArray());
        }
    }
}

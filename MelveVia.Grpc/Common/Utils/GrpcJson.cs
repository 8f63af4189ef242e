using System;
using System.Reflection;
using System.Text;
using Grpc.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace MelveVia.Grpc.Common.Utils
{
    /// <summary>
    /// The wire format of the channel: every call is a unary gRPC call whose request is the JSON
    /// array of the method's arguments and whose response is the JSON of its result.
    /// </summary>
    public static class GrpcJson
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Include,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            ContractResolver = new WireContractResolver(),
        };

        /// <summary>
        /// The wire carries the Drive readiness status whole: its ResultsPath is [JsonIgnore] only
        /// so that the browser does not see the server's path, and the portal needs it for Results.
        /// </summary>
        private sealed class WireContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Ignored &= member.DeclaringType != typeof(PoweredBy.MigrationInterface.NServiceBus.DriveReadiness.DriveReadinessScanStatus);
                return property;
            }
        }

        public static readonly Marshaller<string> StringMarshaller = Marshallers.Create(
            value => Encoding.UTF8.GetBytes(value ?? string.Empty),
            bytes => bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes));

        /// <summary>
        /// The descriptor of one operation: service "/{service}/{method}".
        /// </summary>
        public static Method<string, string> CreateMethod(string serviceName, string methodName)
        {
            return new Method<string, string>(MethodType.Unary, serviceName, methodName, StringMarshaller, StringMarshaller);
        }

        public static string SerializeArguments(object[] arguments)
        {
            return JsonConvert.SerializeObject(arguments ?? new object[0], Settings);
        }

        public static object[] DeserializeArguments(string json, Type[] parameterTypes)
        {
            var array = string.IsNullOrEmpty(json) ? new JArray() : JArray.Parse(json);
            var serializer = JsonSerializer.Create(Settings);
            var result = new object[parameterTypes.Length];
            for (int i = 0; i < parameterTypes.Length; i++)
            {
                if (i < array.Count && array[i].Type != JTokenType.Null)
                {
                    result[i] = array[i].ToObject(parameterTypes[i], serializer);
                }
                else
                {
                    result[i] = parameterTypes[i].IsValueType ? Activator.CreateInstance(parameterTypes[i]) : null;
                }
            }

            return result;
        }

        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public static object Deserialize(string json, Type type)
        {
            if (type == null || type == typeof(void) || string.IsNullOrEmpty(json))
            {
                return type != null && type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }

            return JsonConvert.DeserializeObject(json, type, Settings);
        }
    }
}
